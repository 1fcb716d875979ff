using UnityEngine;

/// <summary>
/// A scene object standing on the rails, such as a train spawn point; info is its place on the
/// nearest lane.
/// </summary>
public class ObjectOnRailway : MonoBehaviour
{
    public RailwayLaneController.TransformInfo info = new RailwayLaneController.TransformInfo();

    /// <summary>
    /// Puts info on the lane point nearest to this transform, facing the way the transform faces.
    /// </summary>
    public void FindNearestSpline()
    {
        RailwayLaneController.GiveMeNearestLaneAndPoint(transform, info);
    }
}

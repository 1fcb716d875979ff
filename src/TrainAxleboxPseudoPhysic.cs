/*
 * Moves an axlebox along its lane by delegating to the RailwayLaneController and spins its wheel
 * transforms to match; Reset repositions without the checks or railway events that TryMove can
 * request.
 */
using UnityEngine;

[RequireComponent(typeof(RailwayLaneController))]
public class TrainAxleboxPseudoPhysic : MonoBehaviour {

    private RailwayLaneController _laneController;
    public float wheelRadius;
    public Transform[] wheels;
    public RailwayLaneController Controller {
        get {
            if (_laneController == null) {
                _laneController = GetComponent<RailwayLaneController>();
            }
            return _laneController;
        }
    }

    private void RotateWheels(float deltaPosition) {
        // Rolled distance over radius times 57.32484 gives the turn; e.g. 1 unit at radius 0.5
        // turns each wheel about 114.6 about local Z.
        var DeltaRotationInDegree = 57.32484f * deltaPosition / wheelRadius;
        for (int i = 0; i < wheels.Length; i++) {
            wheels[i].Rotate(Vector3.forward * DeltaRotationInDegree);
        }
    }

    /// <summary>
    /// deltaRotation defaults to 0, so a plain reset moves the axle without turning its wheels.
    /// </summary>
    public void Reset(float deltaPosition, float deltaRotation = 0) {
        RotateWheels(deltaRotation);
        _laneController.SetPosition(_laneController.info.roadPosition + deltaPosition, false, false);
    }

    public bool TryMove(float deltaPosition, float deltaRotation, bool callsRailwayEvents) {
        RotateWheels(deltaRotation);
        // Passes the lane controller's own success flag back to the caller.
        return _laneController.SetPosition(_laneController.info.roadPosition + deltaPosition, true, callsRailwayEvents);
    }
}

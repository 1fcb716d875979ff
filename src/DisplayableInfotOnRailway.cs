/// <summary>
/// One entry in MGAiLane.displayableInfos: a signal or obstacle (parent) placed on the lane at
/// info, facing the travel direction given by info.revertedSplineDirection.
/// </summary>
[System.Serializable]
public class DisplayableInfotOnRailway
{
    public RailwayLaneController.TransformInfo info;
    public DisplayableObjectOnRailway parent;
    public string name;

    /// <summary>
    /// Distance from the probe's start, written by RailwayProbeData.ScanMGAILane on each scan.
    /// </summary>
    public float tempDistance;

    public void Set(DisplayableObjectOnRailway parent, string name, RailwayLaneController.TransformInfo info)
    {
        this.parent = parent;
        this.name = name;
        this.info = info;
    }
}

/// <summary>
/// One lane end at a RailwaySwitchConnection: the lane and which of its ends meets the
/// connection.
/// </summary>
[System.Serializable]
public class RailwaySwitchConnectionPointInfo
{
    public MGAiLane lane;
    /// <summary>
    /// True for the lane's start end, false for its end.
    /// </summary>
    public bool isStart;
    /// <summary>
    /// Index of the lane in MGRoadManager.allAvailableLanes, -1 when the lane is held by
    /// reference only; resolved by RailwaySwitchConnection.IndexesToReferences.
    /// </summary>
    public int laneInt = -1;

    public RailwaySwitchConnectionPointInfo(MGAiLane lane, bool isStart)
    {
        this.lane = lane;
        this.isStart = isStart;
    }
}

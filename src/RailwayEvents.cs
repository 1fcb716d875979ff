/// <summary>
/// Railway events: static events with static raisers, in the pattern of GameEvents, so every
/// subscriber must remove itself.
/// </summary>
public static class RailwayEvents
{
    /// <summary>
    /// Distance along the track to the nearest obstacle ahead, and how far short of it the train
    /// must stop.
    /// </summary>
    public delegate void ObstacleApproachingAction(float distance, float offset);
    public static event ObstacleApproachingAction OnObstacleApproaching;

    public delegate void ObstacleNotApproachingAction();
    public static event ObstacleNotApproachingAction OnObstacleNotApproaching;

    /// <summary>
    /// primarySide is false when the trigger was met by the trailing joint of the train.
    /// </summary>
    public delegate void SemaforPassingAction(SemaforState semaforState, bool primarySide);
    public static event SemaforPassingAction OnSemaforPassing;

    /// <summary>
    /// Turns a finished look-ahead into the obstacle events: the displayables are sorted nearest
    /// first, so the first one holding an obstacle is reported with its stop offset. The switch
    /// sign marks the first switch on the way, or hides when there is none.
    /// </summary>
    public static void ProbeFinished(RailwayProbeData probeData)
    {
        if (RailwaySwitchSign.Instance != null)
        {
            RailwaySwitch next = probeData.switches.Count == 0 ? null
                : MGRoadManager.GetInstance().allRailwaySwitch.Find(item => item.connection == probeData.switches[0]);
            if (next == null)
            {
                RailwaySwitchSign.Instance.HideSwitch();
            }
            else
            {
                RailwaySwitchSign.Instance.ShowSwitch(next.transform);
            }
        }

        DisplayableInfotOnRailway nearest = probeData.displayables.Find(item => item.parent.HasObstacle());
        if (nearest == null)
        {
            if (OnObstacleNotApproaching != null)
            {
                OnObstacleNotApproaching();
            }
        }
        else if (OnObstacleApproaching != null)
        {
            OnObstacleApproaching(nearest.tempDistance, nearest.parent.GetObstacle().GetOffset());
        }
    }

    public static void SemaforPassing(SemaforState semaforState, bool primarySide)
    {
        if (OnSemaforPassing != null)
        {
            OnSemaforPassing(semaforState, primarySide);
        }
    }
}

using UnityEngine;

/// <summary>
/// Something the look-ahead probe can report on the track: a signal (SemaforState) or an
/// obstacle (RailwayObstacle). A plain serializable object, since lanes share one
/// RailwayObstacle.LaneEndingObstacle made with new.
/// </summary>
[System.Serializable]
public abstract class DisplayableObjectOnRailway
{
    public abstract GameObject GetGameObject();

    public abstract string GetText();

    public abstract bool HasSignal();

    public abstract bool HasObstacle();

    public abstract bool TryGetSignal(out SemaforState.Signal outSignal);

    public abstract bool TryGetObstacle(out RailwayObstacle outObstacle);

    public abstract RailwayObstacle GetObstacle();

    public abstract SemaforState.Signal GetSignal();
}

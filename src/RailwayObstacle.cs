/*
 * Describes a railway item that always reports an obstacle and never a signal, with a stop offset
 * that defaults to 50. A shared instance with offset 5 is created on first use and reused
 * afterwards.
 */
using UnityEngine;

[System.Serializable]
public class RailwayObstacle : DisplayableObjectOnRailway
{
    private static RailwayObstacle laneEndingObstacle = null;
    public static RailwayObstacle LaneEndingObstacle
    {
        get
        {
            if (laneEndingObstacle != null)
                return laneEndingObstacle;
            else
            {
                laneEndingObstacle = new RailwayObstacle(5f);
                return laneEndingObstacle;
            }
        }
    }
    public float stopOffset = 50;
    public RailwayObstacle()
    { }

    public RailwayObstacle(float inStopOffset)
    {
        stopOffset = inStopOffset;
    }

    public float GetOffset()
    {
        return stopOffset;
    }
    public override GameObject GetGameObject()
    {
        return null;
    }

    public override string GetText()
    {
        return "Achung Obstacle";
    }

    public override bool HasSignal()
    {
        return false;
    }

    public override bool HasObstacle()
    {
        return true;
    }

    /// <summary>
    /// The out value must be assigned, so Stop is written even though false says no signal exists.
    /// </summary>
    public override bool TryGetSignal(out SemaforState.Signal outSignal)
    {
        outSignal = SemaforState.Signal.Stop;
        return false;
    }

    public override bool TryGetObstacle(out RailwayObstacle outObstacle)
    {
        outObstacle = this;
        return true;
    }

    public override RailwayObstacle GetObstacle()
    {
        return this;
    }

    public override SemaforState.Signal GetSignal()
    {
        return SemaforState.Signal.Stop;
    }
}

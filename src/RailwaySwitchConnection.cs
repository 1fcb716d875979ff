using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node where lane ends meet. The internal side holds the switch's branches, of which
/// internalConnections[currentInternalIndex] is the one the switch is set to; the external side
/// holds the lane ends on the other side (the trunk). A plain joint of two lanes is a connection
/// with one end on each side.
/// </summary>
[System.Serializable]
public class RailwaySwitchConnection
{
    public List<RailwaySwitchConnectionPointInfo> internalConnections = new List<RailwaySwitchConnectionPointInfo>();
    public int currentInternalIndex;
    public List<RailwaySwitchConnectionPointInfo> externalConnections = new List<RailwaySwitchConnectionPointInfo>();

    /// <summary>
    /// The lane a train leaving lane through this connection runs onto, following the switch
    /// setting: from the external side onto the branch the switch is set to, and from that branch
    /// onto the external side. Null for a branch the switch is not set to, or a lane not listed
    /// here. isItStartOrEndOfNewSpline tells whether the new lane is entered at its start;
    /// reversesDirection tells whether the direction along the spline flips. The probe passes
    /// probeData, which collects the switches on its way.
    /// </summary>
    public MGAiLane GetOtherSide(MGAiLane lane, out bool isItStartOrEndOfNewSpline, out bool reversesDirection, RailwayProbeData probeData)
    {
        return FindOtherSide(lane, false, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
    }

    /// <summary>
    /// As GetOtherSide, for AI trains: they ignore the switch setting, take the branch that
    /// continues straightest from the external side, and pass any branch towards the external
    /// side.
    /// </summary>
    public MGAiLane GetOtherSideStraight(MGAiLane lane, out bool isItStartOrEndOfNewSpline, out bool reversesDirection, RailwayProbeData probeData)
    {
        return FindOtherSide(lane, true, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
    }

    /// <summary>
    /// Resolves lane indexes (laneInt) into lane references from MGRoadManager.allAvailableLanes.
    /// </summary>
    public void IndexesToReferences()
    {
        List<MGAiLane> lanes = MGRoadManager.GetInstance().allAvailableLanes;
        foreach (RailwaySwitchConnectionPointInfo point in internalConnections)
        {
            if (point.laneInt > -1)
            {
                point.lane = lanes[point.laneInt];
            }
        }
        foreach (RailwaySwitchConnectionPointInfo point in externalConnections)
        {
            if (point.laneInt > -1)
            {
                point.lane = lanes[point.laneInt];
            }
        }
    }

    MGAiLane FindOtherSide(MGAiLane lane, bool straight, out bool isItStartOrEndOfNewSpline, out bool reversesDirection, RailwayProbeData probeData)
    {
        isItStartOrEndOfNewSpline = false;
        reversesDirection = false;
        if (probeData != null && internalConnections.Count > 1 && !probeData.switches.Contains(this))
        {
            probeData.switches.Add(this);
        }

        RailwaySwitchConnectionPointInfo target = null;
        RailwaySwitchConnectionPointInfo from = Find(externalConnections, lane);
        if (from != null)
        {
            if (straight)
            {
                target = Straightest(from, internalConnections);
            }
            else if (currentInternalIndex >= 0 && currentInternalIndex < internalConnections.Count)
            {
                target = internalConnections[currentInternalIndex];
            }
        }
        else
        {
            from = Find(internalConnections, lane);
            // A branch the switch is not set to leads nowhere, except for AI trains.
            if (from != null && (straight || internalConnections.IndexOf(from) == currentInternalIndex))
            {
                target = Straightest(from, externalConnections);
            }
        }
        if (target == null)
        {
            return null;
        }

        isItStartOrEndOfNewSpline = target.isStart;
        // Leaving by an end and entering at a start (or start to end) keeps the spline direction;
        // end to end or start to start reverses it.
        reversesDirection = from.isStart == target.isStart;
        return target.lane;
    }

    static RailwaySwitchConnectionPointInfo Find(List<RailwaySwitchConnectionPointInfo> points, MGAiLane lane)
    {
        foreach (RailwaySwitchConnectionPointInfo point in points)
        {
            if (point.lane == lane)
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// Of the candidates, the lane end a train leaving through from runs into with the least
    /// turn; null when there are none.
    /// </summary>
    static RailwaySwitchConnectionPointInfo Straightest(RailwaySwitchConnectionPointInfo from, List<RailwaySwitchConnectionPointInfo> candidates)
    {
        if (candidates.Count == 1)
        {
            return candidates[0];
        }
        Vector3 leaving = OutwardDirection(from);
        RailwaySwitchConnectionPointInfo best = null;
        float bestDot = float.MaxValue;
        foreach (RailwaySwitchConnectionPointInfo candidate in candidates)
        {
            // A lane continuing straight on points out of the node opposite to the leaving
            // direction, so the lowest dot product wins.
            float dot = Vector3.Dot(leaving, OutwardDirection(candidate));
            if (dot < bestDot)
            {
                bestDot = dot;
                best = candidate;
            }
        }
        return best;
    }

    /// <summary>
    /// Direction out of the lane at the end that meets this connection.
    /// </summary>
    static Vector3 OutwardDirection(RailwaySwitchConnectionPointInfo point)
    {
        List<MGLinearSpline.ControlPoint> points = point.lane.linearSpline.mControlPoints;
        if (point.isStart)
        {
            return (points[0].position - points[1].position).normalized;
        }
        return (points[points.Count - 1].position - points[points.Count - 2].position).normalized;
    }
}

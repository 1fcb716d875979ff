/*
 * Collects what a probe finds while walking along lanes: the lanes visited, switch connections,
 * displayable items with distances, and the total length walked. Clear resets all of it so one
 * instance can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RailwayProbeData
{
    public List<MGAiLane> lanes;
    public List<RailwaySwitchConnection> switches;
    public List<DisplayableInfotOnRailway> displayables;
    public RailwayStationGate stationGate = null;
    public float wayToThisPoint = 0;

    public static RailwayProbeData currentData;

    //boolean and memory data
    public bool activeHornZoneOnMyWay = false;

    public RailwayProbeData()
    {
        wayToThisPoint = 0;
        lanes = new List<MGAiLane>();
        switches = new List<RailwaySwitchConnection>();
        displayables = new List<DisplayableInfotOnRailway>();
        stationGate = null;
        activeHornZoneOnMyWay = false;
        Clear();
    }

    public void Clear()
    {
        wayToThisPoint = 0;
        lanes.Clear();
        switches.Clear();
        displayables.Clear();
        activeHornZoneOnMyWay = false;
        stationGate = null;
    }

    /// <summary>
    /// The range is put in ascending order and clamped to the spline length. Items within one unit
    /// of the range that face the probe's side are kept. Example: with 50 already walked and a
    /// range from 30 to 10, an item at 20 gets a distance of 50 + |30 − 20| = 60, and the total
    /// becomes 70. Distances are measured from the unclamped StartPosition.
    /// </summary>
    public void ScanMGAILane(RailwayLaneController.TransformInfo info, bool speedSignPlus, float StartPosition, float EndPosition)
    {
        lanes.Add(info.spline);

        //refresh train sides 
        bool side = !(info.revertedSplineDirection == speedSignPlus);

        float start = StartPosition;
        float end = EndPosition;
        if (start > end)
        {
            float temp = start;
            start = end;
            end = temp;
        }
        start = Mathf.Clamp(start, 0, info.spline.linearSpline.Length);
        end = Mathf.Clamp(end, 0, info.spline.linearSpline.Length);

        foreach (DisplayableInfotOnRailway item in info.spline.displayableInfos)
        {
            if ((start - 1f < item.info.splinePosition && item.info.splinePosition < end + 1f) && side != item.info.revertedSplineDirection)
            {
                if (wayToThisPoint == 0)
                    item.tempDistance = Mathf.Abs(StartPosition - item.info.splinePosition);
                else
                    item.tempDistance = wayToThisPoint + Mathf.Abs(StartPosition - item.info.splinePosition);

                displayables.Add(item);
            }
        }
        wayToThisPoint += Mathf.Abs(end - start);
    }
}

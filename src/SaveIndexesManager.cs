using System.Collections.Generic;

/// <summary>
/// Names a lane by indexes that stay the same each time the map is loaded, for saved train
/// positions. A road lane is (-1, road, lane): the road's place in MGRoadManager.GetAiRoads() and
/// the lane's place over that road's roadways in order. A lane inside a railway switcher is
/// (switcher, -1, lane): the crossing's place in MGRoadManager.GetAiCrossroads() and the lane's
/// place in its RailwaySwitcher's internalLanes. A lane found nowhere is (-1, -1, -1).
/// </summary>
public class SaveIndexesManager
{
    static SaveIndexesManager instance;

    public static SaveIndexesManager GetInstance()
    {
        if (instance == null)
        {
            instance = new SaveIndexesManager();
        }
        return instance;
    }

    public static void LaneToIndex(MGAiLane lane, out int switcherIndex, out int roadIndex, out int laneIndex)
    {
        switcherIndex = -1;
        roadIndex = -1;
        laneIndex = -1;
        MGAiRoad[] roads = MGRoadManager.GetInstance().GetAiRoads();
        for (int i = 0; i < roads.Length; i++)
        {
            int index = RoadLanes(roads[i]).IndexOf(lane);
            if (index != -1)
            {
                roadIndex = i;
                laneIndex = index;
                return;
            }
        }
        MGAiCrossing[] crossings = MGRoadManager.GetInstance().GetAiCrossroads();
        for (int i = 0; i < crossings.Length; i++)
        {
            int index = SwitcherLanes(crossings[i]).IndexOf(lane);
            if (index != -1)
            {
                switcherIndex = i;
                laneIndex = index;
                return;
            }
        }
    }

    /// <summary>
    /// The lane named by the indexes, or null when this map has no such lane.
    /// </summary>
    public static MGAiLane IndexToLane(int switcherIndex, int roadIndex, int laneIndex)
    {
        List<MGAiLane> lanes = new List<MGAiLane>();
        if (switcherIndex >= 0)
        {
            MGAiCrossing[] crossings = MGRoadManager.GetInstance().GetAiCrossroads();
            if (switcherIndex < crossings.Length)
            {
                lanes = SwitcherLanes(crossings[switcherIndex]);
            }
        }
        else if (roadIndex >= 0)
        {
            MGAiRoad[] roads = MGRoadManager.GetInstance().GetAiRoads();
            if (roadIndex < roads.Length)
            {
                lanes = RoadLanes(roads[roadIndex]);
            }
        }
        if (laneIndex < 0 || laneIndex >= lanes.Count)
        {
            return null;
        }
        return lanes[laneIndex];
    }

    static List<MGAiLane> RoadLanes(MGAiRoad road)
    {
        List<MGAiLane> lanes = new List<MGAiLane>();
        if (road.roadways != null)
        {
            foreach (MGAIRoadway roadway in road.roadways)
            {
                if (roadway != null && roadway.lanes != null)
                {
                    lanes.AddRange(roadway.lanes);
                }
            }
        }
        return lanes;
    }

    static List<MGAiLane> SwitcherLanes(MGAiCrossing crossing)
    {
        RailwaySwitcher switcher = crossing.GetComponent<RailwaySwitcher>();
        if (switcher == null || switcher.internalLanes == null)
        {
            return new List<MGAiLane>();
        }
        return switcher.internalLanes;
    }
}

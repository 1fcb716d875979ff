using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collider placed by AICarManager on a crossing that has a railway junction, so AI cars' rays
/// stop them there. Holds the junction's switches, by reference and as indexes into
/// MGRoadManager.allRailwaySwitch.
/// </summary>
public class AiCarCrossroadBlocker : MonoBehaviour
{
    public List<RailwaySwitch> switches;
    public List<int> switchesInts;

    /// <summary>
    /// Takes the switches inside and around the junction.
    /// </summary>
    public void gatherConnections(RailwaySwitcher switcher)
    {
        UndoRecorder.Record(this);
        switches = new List<RailwaySwitch>(switcher.switches);
        switches.AddRange(switcher.externalSwitches);
        UndoRecorder.DirtMe(this);
    }

    public void SwitchesToIndexes()
    {
        UndoRecorder.Record(this);
        switchesInts = new List<int>();
        foreach (RailwaySwitch railwaySwitch in switches)
        {
            // -1 for a switch missing from the manager's list.
            switchesInts.Add(MGRoadManager.GetInstance().allRailwaySwitch.IndexOf(railwaySwitch));
        }
        UndoRecorder.DirtMe(this);
    }
}

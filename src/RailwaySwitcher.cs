using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A railway junction (on a crossing): the lanes inside it, the lanes leading into it and its
/// switches.
/// </summary>
public class RailwaySwitcher : MonoBehaviour
{
    public List<MGAiLane> externalLanes;
    public List<MGAiLane> internalLanes;
    public List<RailwaySwitch> externalSwitches;
    public List<RailwaySwitch> switches;
}

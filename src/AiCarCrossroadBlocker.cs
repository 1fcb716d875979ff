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
    /// A train holds the crossing while one of its axles is nearer than this to one of the
    /// switches.
    /// </summary>
    public float holdDistance = 100f;

    private Collider mBlocker;

    void Awake()
    {
        mBlocker = GetComponent<Collider>();
    }

    /// <summary>
    /// The collider, which AI cars' rays stop at, is there only while a train holds the crossing.
    /// </summary>
    void Update()
    {
        mBlocker.enabled = IsHeld();
    }

    public bool IsHeld()
    {
        TrainAxleboxPseudoPhysic[] axles = FindObjectsOfType<TrainAxleboxPseudoPhysic>();
        foreach (RailwaySwitch railwaySwitch in switches)
        {
            foreach (TrainAxleboxPseudoPhysic axle in axles)
            {
                if (railwaySwitch != null && Vector3.Distance(axle.transform.position, railwaySwitch.transform.position) < holdDistance)
                {
                    return true;
                }
            }
        }
        return false;
    }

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

/*
 * Builds connection data for the lanes inside a crossroad piece. UndoRecorder offers Record and
 * DirtMe hooks with empty bodies, so the calls made around each change do nothing here.
 * GetInternals collects every MGAiLane among the children and gives each lane its own start and
 * end RailwaySwitchConnection, all stored in one array. ClearInternals empties the internal and
 * external arrays without touching the lanes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UndoRecorder
{
    public static void Record( Object obj )
    {
    }

    public static void Record(Object obj, string text)
    {
    }

    public static void DirtMe(Object obj)
    {
    }

}

[RequireComponent(typeof(MGCrossRoad))]
public class TurntableSwitcher : MonoBehaviour
{
    public MGCrossRoad crossRoad;

    private MGCrossRoad cross;

    /// <summary>
    /// Fetches the MGCrossRoad, which RequireComponent ensures is on this object, on first use and
    /// caches it.
    /// </summary>
    private MGCrossRoad GetCross
    {
        get
        {
            if (cross == null)
            {
                UndoRecorder.Record(this);
                cross = GetComponent<MGCrossRoad>();
            }
            return cross;
        }
    }

    public MGAiLane[] internalLanes;
    public RailwaySwitchConnection[] internalConnections;

    public RailwaySwitchConnection[] ExternalConnections;

    public void GetInternals()
    {
        UndoRecorder.Record(this);
        internalLanes = GetComponentsInChildren<MGAiLane>();
        // Holds two connections per lane, starts in the first half and ends in the second; with 3
        // lanes, lane 1 gets entries 1 and 4.
        internalConnections = new RailwaySwitchConnection[internalLanes.Length * 2];
        for (int i = 0; i < internalLanes.Length; i++)
        {
            RailwaySwitchConnection startConnection = new RailwaySwitchConnection();
            startConnection.internalConnections = new List<RailwaySwitchConnectionPointInfo>();
            // true is paired with the start connection here and false with the end connection
            // below.
            startConnection.internalConnections.Add(new RailwaySwitchConnectionPointInfo(internalLanes[i], true));
            RailwaySwitchConnection endConnection = new RailwaySwitchConnection();
            endConnection.internalConnections = new List<RailwaySwitchConnectionPointInfo>();
            endConnection.internalConnections.Add(new RailwaySwitchConnectionPointInfo(internalLanes[i], false));
            internalConnections[i] = startConnection;
            internalConnections[internalLanes.Length + i] = endConnection;
            // Writing back to the lanes makes each lane point at the same connection objects
            // stored in the array.
            internalLanes[i].StartConnection = startConnection;
            internalLanes[i].EndConnection = endConnection;
        }
        UndoRecorder.DirtMe(this);
    }

    public void ClearInternals()
    {
        UndoRecorder.Record(this);
        // Only the arrays are replaced; lanes keep the start and end connections assigned by
        // GetInternals.
        internalLanes = new MGAiLane[0];
        internalConnections = new RailwaySwitchConnection[0];
        ExternalConnections = new RailwaySwitchConnection[0];
        UndoRecorder.DirtMe(this);
    }

    /// <summary>
    /// Empty body; calling it does nothing.
    /// </summary>
    public void GetAndConnectExternals()
    {

    }

    public void ClearAndDisconnectExternals()
    {

    }

    public void GetAndConnectInternals()
    {
        // Only delegates to GetInternals; no further connecting happens.
        GetInternals();
    }

    public void ClearAndDisconnectInternals()
    {
        ClearInternals();
    }

    private void OnDrawGizmos()
    {
    }


}

/*
 * Maps signals to speeds and colours, and gives editor tools for preparing railway scenes.
 * RailwayManager keeps two lists of road and crossroad objects, filled from folder children or a
 * scene search. Its clear methods strip generated components, splines and named children from the
 * listed objects. Further methods classify crossing lanes as left or right turns, point every
 * switch at its last connection, and link lanes whose ends meet. Most changes are wrapped in
 * UndoRecorder.Record and UndoRecorder.DirtMe pairs around the objects they modify.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using FluffyUnderware.Curvy;

public static class RailwayClass
{
    /// <summary>
    /// Indexed by the integer value of a signal, so the order here must follow the signal enum
    /// order.
    /// </summary>
    static float[] passengerSpeeds = new float[] { 100f, 45f, 30f, 15f, 0f };
    /// <summary>
    /// The signal's integer value picks an entry, which is divided by 2.237. An enum value of 1
    /// gives 45 / 2.237, about 20.1, and a value of 4 gives 0. Values past index 4 throw.
    /// </summary>
    public static float GetSpeed(SemaforState.Signal signal)
    {
        return (passengerSpeeds[(int)signal]) / 2.237f;
    }

    /// <summary>
    /// Only Clear and ApproachLimited get their own colours; any other signal is red.
    /// </summary>
    public static Color GetColor(SemaforState.Signal signal)
    {
        if (signal == SemaforState.Signal.Clear)
            return Color.green;
        else if (signal == SemaforState.Signal.ApproachLimited)
            return Color.yellow;
        else
            return Color.red;
    }
}

public class RailwayManager : MonoBehaviour
{
    public GameObject roadObjectsFolder;
    public GameObject crossroadObjectsFolder;
    public List<GameObject> roadObjects;
    public List<GameObject> crossroadObjects;

    public static void UnBakeMGAiLane()
    {
    }
    public static void RemoveUselessTerrain()
    {
    }
    public static void RemoveSideobjects()
    {
    }
    public static void BreakPrefabConnections()
    {
    }

    public static void RefreshSplines()
    {
    }

    public static void BakeMGAiLane()
    {
    }

    public static void GetAndConnectExternalMGAilanes()
    {
    }

    /// <summary>
    /// Creates missing lists and strips null entries. The loops repeat because List.Remove deletes
    /// only the first match. Both gather methods call this first so their Contains checks run on
    /// clean lists.
    /// </summary>
    public void PrepareObjectsLists()
    {
        UndoRecorder.Record(this);
        if (roadObjects == null)
        {
            roadObjects = new List<GameObject>();
        }
        if (crossroadObjects == null)
        {
            crossroadObjects = new List<GameObject>();
        }
        while (roadObjects.Contains(null))
        {
            roadObjects.Remove(null);
        }
        while (crossroadObjects.Contains(null))
        {
            crossroadObjects.Remove(null);
        }
        UndoRecorder.DirtMe(this);
    }

    /// <summary>
    /// Adds only the direct children of each folder, skipping objects already listed, so repeated
    /// calls add no duplicates and keep earlier entries.
    /// </summary>
    public void GatherRoadsAndCrossRoads()
    {
        PrepareObjectsLists();
        UndoRecorder.Record(this);
        if (roadObjectsFolder != null)
        {
            for (int i = 0; i < roadObjectsFolder.transform.childCount; i++)
            {
                GameObject go = roadObjectsFolder.transform.GetChild(i).gameObject;
                if (!roadObjects.Contains(go))
                {
                    roadObjects.Add(go);
                }
            }
        }
        if (crossroadObjectsFolder != null)
        {
            for (int i = 0; i < crossroadObjectsFolder.transform.childCount; i++)
            {
                GameObject go = crossroadObjectsFolder.transform.GetChild(i).gameObject;
                if (!crossroadObjects.Contains(go))
                {
                    crossroadObjects.Add(go);
                }
            }
        }
        UndoRecorder.DirtMe(this);
    }
    /// <summary>
    /// Searches the whole loaded scene for MGAiRoad and MGCrossRoad components rather than the
    /// folders, and adds their GameObjects if not yet listed.
    /// </summary>
    public void GatherRoadsAndCrossRoadsromParentFolders()
    {
        PrepareObjectsLists();
        UndoRecorder.Record(this);
        MGAiRoad[] roadwayobjectsroads = GameObject.FindObjectsOfType<MGAiRoad>();
        MGCrossRoad[] roadwayobjectscrossroads = GameObject.FindObjectsOfType<MGCrossRoad>();
        foreach (MGAiRoad item in roadwayobjectsroads)
        {
            if (!roadObjects.Contains(item.gameObject))
            {
                roadObjects.Add(item.gameObject);
            }
        }
        foreach (MGCrossRoad item in roadwayobjectscrossroads)
        {
            if (!crossroadObjects.Contains(item.gameObject))
            {
                crossroadObjects.Add(item.gameObject);
            }
        }
        UndoRecorder.DirtMe(this);
    }


    /// <summary>
    /// Transform.Find matches a direct child name or a slash path and returns the first match, so
    /// one call destroys at most one object. It returns whether one was found.
    /// </summary>
    public static bool RemoveChildObject(GameObject parent, string childPartName)
    {
        var childPart = parent.transform.Find(childPartName);
        if (childPart == null)
        {
            return false;
        }

        DestroyImmediate(childPart.gameObject);

        return true;
    }
    /// <summary>
    /// Repeats the single removal until no match is left. It returns false only when no match
    /// existed at the first try; otherwise it returns true however many were removed.
    /// </summary>
    public static bool RemoveChildObjects(GameObject parent, string childPartName)
    {
        if (!RemoveChildObject(parent, childPartName))
        {
            return false;
        }
        while (RemoveChildObject(parent, childPartName)) ;
        return true;
    }
    /// <summary>
    /// For each listed road, removes the collider, road, renderer and filter components. It then
    /// destroys the GameObjects holding lane splines and roadway main splines found in its
    /// children. Finally it removes the first child with each fixed name. Null entries are skipped.
    /// </summary>
    public void ClearRoads()
    {
        foreach (GameObject gameObject in roadObjects)
        {
            if (gameObject == null)
            {
                continue;
            }
            UndoRecorder.Record(gameObject);
            if (gameObject.GetComponent<MeshCollider>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshCollider>());
            }
            if (gameObject.GetComponent<MGRoad>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MGRoad>());
            }
            if (gameObject.GetComponent<MeshRenderer>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
            }
            if (gameObject.GetComponent<MeshFilter>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshFilter>());
            }
            MGAiLane[] MGLanes = gameObject.GetComponentsInChildren<MGAiLane>();
            MGAIRoadway[] roadways = gameObject.GetComponentsInChildren<MGAIRoadway>();

            foreach (MGAiLane item in MGLanes)
            {
                if (item.spline != null)
                {
                    DestroyImmediate(item.spline.gameObject);
                }
            }

            foreach (MGAIRoadway item in roadways)
            {
                if (item.mainSpline != null)
                {
                    DestroyImmediate(item.mainSpline.gameObject);
                }
            }
            RemoveChildObject(gameObject, "Path");
            RemoveChildObject(gameObject, "MapMesh");
            RemoveChildObject(gameObject, "AiRoad");
            RemoveChildObject(gameObject, "SideObjects");
            RemoveChildObject(gameObject, "RoadTerrain");
            UndoRecorder.DirtMe(gameObject);
        }
    }
    public void ClearCrossroads()
    {
        // Every RailwaySwitcher in the scene gets fresh empty lane and switch lists before any
        // crossroad object is stripped.
        RailwaySwitcher[] switchers = GameObject.FindObjectsOfType<RailwaySwitcher>();

        foreach (RailwaySwitcher switcher in switchers)
        {
            UndoRecorder.Record(switcher);
            switcher.externalLanes = new List<MGAiLane>();
            switcher.internalLanes = new List<MGAiLane>();
            switcher.externalSwitches = new List<RailwaySwitch>();
            switcher.switches = new List<RailwaySwitch>();
            UndoRecorder.DirtMe(switcher);
        }

        foreach (GameObject gameObject in crossroadObjects)
        {
            if (gameObject == null)
            {
                continue;
            }
            UndoRecorder.Record(gameObject);
            if (gameObject.GetComponent<MeshCollider>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshCollider>());
            }
            if (gameObject.GetComponent<MGCrossRoad>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MGCrossRoad>());
            }
            if (gameObject.GetComponent<MeshRenderer>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
            }
            if (gameObject.GetComponent<MeshFilter>() != null)
            {
                DestroyImmediate(gameObject.GetComponent<MeshFilter>());
            }
            MGAiLane[] laneobjectsinchildren = gameObject.GetComponentsInChildren<MGAiLane>();
            foreach (MGAiLane item in laneobjectsinchildren)
            {
                // When the spline sits on a separate object that whole object is destroyed. When
                // it sits on the lane's own object, only the spline component goes, so the lane
                // object stays.
                if (item.spline != null)
                {
                    if (item.spline.gameObject != item.gameObject)
                    {
                        if (item.spline.gameObject != null)
                        {
                            DestroyImmediate(item.spline.gameObject);
                        }
                    }
                    else
                    {
                        DestroyImmediate(item.spline);
                    }
                }
            }

            // Every CurvySplineSegment found under the crossroad has its whole GameObject
            // destroyed.
            CurvySplineSegment[] CurvySegments = gameObject.GetComponentsInChildren<CurvySplineSegment>();
            foreach (CurvySplineSegment item in CurvySegments)
            {
                DestroyImmediate(item.gameObject);
            }
            RemoveChildObject(gameObject, "props");
            // Several Dummy children may exist, so all of them are removed, whereas only the first
            // props child is.
            RemoveChildObjects(gameObject, "Dummy");
            UndoRecorder.DirtMe(gameObject);
        }
    }
    /// <summary>
    /// Resets every known lane to straight, then reclassifies lanes under each crossing. A lane
    /// with fewer than three control points stays straight.
    /// </summary>
    public void BakeCrossroadLanesDirections()
    {
        foreach (MGAiLane lane in MGRoadManager.GetInstance().allAvailableLanes)
        {
            lane.SetCrossroadDirection(MGAiLane.CrossroadDirection.straight);
        }

        MGAiCrossing[] crossroads = GameObject.FindObjectsOfType<MGAiCrossing>();

        foreach (MGAiCrossing cr in crossroads)
        {
            MGAiLane[] lanes = cr.GetComponentsInChildren<MGAiLane>();
            foreach (MGAiLane lane in lanes)
            {
                if (lane.linearSpline.mControlPoints.Count < 3)
                {
                    lane.SetCrossroadDirection(MGAiLane.CrossroadDirection.straight);
                    continue;
                }
                Vector3 firstVec = lane.linearSpline.mControlPoints[1].position - lane.linearSpline.mControlPoints[0].position;
                Vector3 secondVec = lane.linearSpline.mControlPoints[2].position - lane.linearSpline.mControlPoints[1].position;

                // Both segments are flattened onto the ground plane so height changes do not
                // affect the left or right choice.
                firstVec = new Vector3(firstVec.x, 0, firstVec.z).normalized;
                secondVec = new Vector3(secondVec.x, 0, secondVec.z).normalized;

                // Turning the first direction 90 degrees about up gives its right-hand side. For a
                // first segment along (0,0,1), this is (1,0,0); a second segment along (1,0,0)
                // gives a dot of 1 and is classed right. An exactly straight continuation gives 0
                // and is classed left, because the test is strictly greater than zero.
                Vector3 rotation = Quaternion.AngleAxis(90, Vector3.up) * firstVec;

                float dotProduct = Vector3.Dot(rotation, secondVec);

                bool right = dotProduct > 0;

                lane.SetCrossroadDirection(right ? MGAiLane.CrossroadDirection.right : MGAiLane.CrossroadDirection.left);
                // Debug lines stay visible for 20 seconds: red for the first segment, and green or
                // yellow for the right-hand vector depending on the result.
                Debug.DrawLine(lane.linearSpline.mControlPoints[0].position, lane.linearSpline.mControlPoints[0].position + firstVec, Color.red, 20);
                Debug.DrawLine(lane.linearSpline.mControlPoints[0].position, lane.linearSpline.mControlPoints[0].position + rotation, right ? Color.green : Color.yellow, 20);
            }
        }
    }
    /// <summary>
    /// Calls ClearDispayable on every MGAiLane in the scene.
    /// </summary>
    public static void ClearDispayableData()
    {
        MGAiLane[] lanes = GameObject.FindObjectsOfType<MGAiLane>();
        foreach (MGAiLane item in lanes)
        {
            item.ClearDispayable();
        }
    }
    /// <summary>
    /// Sets each switch to its last internal connection; with two connections the index becomes 1.
    /// An empty connection list gives -1.
    /// </summary>
    public void AllSwitchesToRight()
    {
        RailwaySwitch[] switches = GameObject.FindObjectsOfType<RailwaySwitch>();
        foreach (RailwaySwitch item in switches)
        {
            UndoRecorder.Record(item);
            item.connection.currentInternalIndex = item.connection.internalConnections.Count - 1;
            UndoRecorder.DirtMe(item);
        }
    }
    /// <summary>
    /// Compares every pair of lanes, so work grows with the square of the lane count. A lane is
    /// linked to another when its last control point lies within 1 unit of the other's first. Lanes
    /// whose spline length is zero or less are neither linked nor link targets.
    /// </summary>
    public void ConnectConnectedLanes()
    {
        List<MGAiLane> allLanes = new List<MGAiLane>(GameObject.FindObjectsOfType<MGAiLane>());

        int count = 0;
        int connectedCount = 0;

        foreach (MGAiLane item in allLanes)
        {
            UndoRecorder.Record(item);
            item.connectedLanes = new List<MGAiLane>();
            foreach (MGAiLane other in allLanes)
            {
                count++;
                if (item == other)
                    continue;

                if (item.linearSpline.Length <= 0)
                    continue;

                if (other.linearSpline.Length <= 0)
                    continue;

                if (Vector3.Distance(item.linearSpline.mControlPoints[item.linearSpline.mControlPoints.Count - 1].position, other.linearSpline.mControlPoints[0].position) < 1f)
                {
                    connectedCount++;
                    item.connectedLanes.Add(other);
                    Debug.DrawLine(other.linearSpline.mControlPoints[0].position, other.linearSpline.mControlPoints[0].position + Vector3.up * 60f);
                }
            }
            // Stores the links again as indices into the road manager's lane list. A lane missing
            // from that list is stored as -1.
            item.connectedLanesInts = new List<int>();
            foreach (MGAiLane connectedLane in item.connectedLanes)
            {
                item.connectedLanesInts.Add(MGRoadManager.GetInstance().allAvailableLanes.IndexOf(connectedLane));
            }
            UndoRecorder.DirtMe(item);

        }

    }



}

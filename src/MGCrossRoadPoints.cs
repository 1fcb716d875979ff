/*
 * Collects where AI lanes begin and end near a crossroad and stores them as in and out points.
 * Bake scans every lane under the parent object, sorts nearby spline control points into two
 * lists, drops near duplicates and replaces both arrays; the gizmo then draws lines from each in
 * point to its end points.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

public class MGCrossRoadPoints : MonoBehaviour
{
    public enum ArrowType
    {
        FORWARD,
        LEFT,
        RIGHT,
        FORWARD_LEFT,
        FORWARD_RIGHT,
        FORWARD_RIGHT2,
        FORWARD_LEFT2
    }

    public bool reversDoubleArrow = false;
    public Transform connectedDummy;

    public MGCrossRoadPoint[] inPoints;

    public MGCrossRoadPoint[] outPoints;
    public MGCrossRoadPointDirection[] arrowTypes;
    public bool isEdgePoint = true;
    public string cityDirection = string.Empty;
    public int angleSearchIntLimit = -1;

    public float laneSearchDist = 25.0f;
    public float roadwaySeparation = 13.0f;

    public void OnValidate()
    {
    }

    /// <summary>
    /// Lines are drawn 5 units above the stored points; an in point with no end points draws
    /// nothing, which holds for every point Bake creates.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (inPoints != null)
        {
            foreach (var point in inPoints)
            {
                foreach (var endPoint in point.endPoints)
                {
                    Gizmos.DrawLine(point.startPoint + Vector3.up * 5, endPoint.position + Vector3.up * 5);
                }
            }
        }
    }

    /// <summary>
    /// Searches all MGAiLane components below the parent, not only this object's children. A first
    /// control point within laneSearchDist becomes an in point; any other control point in range,
    /// not only a lane's last one, becomes an out point.
    /// </summary>
    public void Bake()
    {
        var aiLanes = transform.parent.GetComponentsInChildren<MGAiLane>();
        var tmpInPoints = new List<MGCrossRoadPoint>();
        var tmpOutPoints = new List<MGCrossRoadPoint>();
        foreach (var lane in aiLanes)
        {
            var segments = lane.GetComponentsInChildren<CurvySplineSegment>();
            for (var j = 0; j < segments.Length; j++)
            {
                var segment = segments[j];
                if (Vector3.Distance(segment.transform.position, transform.position) < laneSearchDist)
                {
                    var point = new MGCrossRoadPoint();
                    if (segment.IsFirstControlPoint)
                    {
                        // Duplicates are judged on x and z only, within 1 unit each: an existing
                        // point at (10, 0, 3) rejects a segment at (10.5, 2, 3.4).
                        if (!tmpInPoints.Exists(n => Mathf.Abs(n.startPoint.x - segment.transform.position.x) < 1.0f && Mathf.Abs(n.startPoint.z - segment.transform.position.z) < 1.0f))
                        {
                            point.startPoint = segment.transform.position;
                            point.dummyPoint = transform.position;
                            tmpInPoints.Add(point);
                        }
                    }
                    else
                    {
                        if (!tmpOutPoints.Exists(n => Mathf.Abs(n.startPoint.x - segment.transform.position.x) < 1.0f && Mathf.Abs(n.startPoint.z - segment.transform.position.z) < 1.0f))
                        {
                            point.startPoint = segment.transform.position;
                            point.dummyPoint = transform.position;
                            tmpOutPoints.Add(point);
                        }
                    }
                }
            }
        }

        inPoints = tmpInPoints.ToArray();
        outPoints = tmpOutPoints.ToArray();
    }
}

/*
 * Serializable data for crossroads: arrow types grouped per direction, and crossroad points, each
 * with a start and dummy position plus end points that carry an arrow type and a street position.
 */
using System;
using UnityEngine;

[Serializable]
public class MGCrossRoadPointDirection
{
    public MGCrossRoadPoints.ArrowType[] arrowTypes;
}

[Serializable]
public class MGCrossRoadPoint
{
    public Vector3 startPoint;
    public Vector3 dummyPoint;

    public System.Collections.Generic.List<MGCrossRoadEndPoint> endPoints = new System.Collections.Generic.List<MGCrossRoadEndPoint>();
}

[Serializable]
public class MGCrossRoadEndPoint
{
    public Vector3 position;
    public Vector3 dummyPoint;
    public MGCrossRoadPoints.ArrowType arrowType;

    public Vector3 streetPosition;
}

/*
 * Links a road object to crossroad point sets, with a start flag.
 */
using System;
using UnityEngine;

[Serializable]
public class MGRoadSign
{
    public MGRoadObject road;
    public MGCrossRoadPoints crossRoadPoints;
    public MGCrossRoadPoints parentCrossRoadPoints;
    public bool isStartPoint = true;
}

using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

/// <summary>
/// One carriageway of an MGAiRoad: its lanes side by side, lanes[i].laneIndex == i. On a railway
/// road each roadway is one track.
/// </summary>
public class MGAIRoadway : MonoBehaviour
{
    public MGAiRoad parentRoad;
    /// <summary>
    /// Spline the lanes were baked from (design time only).
    /// </summary>
    public CurvySpline mainSpline;
    public List<MGAiLane> lanes = new List<MGAiLane>();
    /// <summary>
    /// True when the lanes run in opposite directions (no overtaking lane).
    /// </summary>
    public bool bidirectional;
    /// <summary>
    /// Distance between neighbouring lane centres.
    /// </summary>
    public float laneSeparation;

    public int laneCount
    {
        get { return lanes.Count; }
    }

    /// <summary>
    /// Moves car onto the lane on its left or right, at the point level with it.
    /// </summary>
    public void ChangeLane(MGAiCar car, bool left)
    {
        MGAiLane newLane = left ? car.CurrentLane.LeftLane : car.CurrentLane.RightLane;
        float distance = newLane.linearSpline.GetProjectionLaneDistance(car.GetPosition(), 1f);
        car.CurrentLane.LogOutCar(car);
        car.CurrentLane = newLane;
        car.CurrentLaneDistance = distance;
        car.PreviousLaneDist = distance;
    }
}

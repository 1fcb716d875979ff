// Trackside objects of the start's map for the look-ahead: an obstacle standing on the main line
// near its far end, and the marker that shows the next switch ahead of the player's train.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds the trackside objects to the built "PreGame" scene (under MovableObjects). Run it from
/// MapScene.Build once the lanes are active.
/// </summary>
public static class MapTrackside
{
    /// <summary>Track z of the obstacle on the main line (past the last terminal's switch).</summary>
    public const float ObstacleZ = 6400f;

    public static void Build()
    {
        Transform world = GameObject.Find("MovableObjects").transform;
        BuildObstacle(world);

        // The switch marker; it hides itself until the probe finds a switch ahead.
        GameObject sign = new GameObject("RailwaySwitchSign");
        sign.transform.SetParent(world, false);
        sign.AddComponent<RailwaySwitchSign>();
    }

    /// <summary>
    /// An obstacle (stop offset 50) on the main line lane, registered for both directions of
    /// travel as the editor bakes it (ObstacleTrigger.ConnectWithRailRoads).
    /// </summary>
    static void BuildObstacle(Transform world)
    {
        GameObject go = new GameObject("Obstacle");
        go.SetActive(false);
        go.transform.SetParent(world, false);
        go.transform.position = new Vector3(0f, 0f, ObstacleZ);

        // The last main line lane runs from the last terminal's switch to the far dead end.
        MGAiLane lane = MapScene.Lane(MapScene.MainLaneName(MapScene.YardSwitchZ.Length));
        RailwayLaneController.TransformInfo info = new RailwayLaneController.TransformInfo();
        info.spline = lane;
        info.splineIndex = MGRoadManager.GetInstance().allAvailableLanes.IndexOf(lane);
        info.splinePosition = ObstacleZ - lane.linearSpline.FirstControlPoint.position.z;
        info.roadPosition = info.splinePosition;
        info.position = lane.linearSpline.InterpolateByDistance(info.splinePosition);
        info.rotation = Quaternion.identity;
        RailwayLaneController.TransformInfo reverted = new RailwayLaneController.TransformInfo(info);
        reverted.revertedSplineDirection = true;

        ObstacleTrigger trigger = go.AddComponent<ObstacleTrigger>();
        trigger.obstacle = new RailwayObstacle();
        trigger.infos = new List<RailwayLaneController.TransformInfo> { info, reverted };
        go.SetActive(true);
    }
}

using System.Collections.Generic;
using Jalnovio;
using UnityEngine;

/// <summary>
/// The freight terminals of the map and their sidings. A siding (a TrainSpawnPoint with a
/// TrainStartMissionPoint and a TrainEndMissionPoint) is free while neither holds a mission.
/// </summary>
public class TracksManager : Singleton<TracksManager>
{
    public List<MapMissionPoint> freightMissionPoints = new List<MapMissionPoint>();

    /// <summary>
    /// Binds a saved mission to its sidings again after the map is loaded: an empty train is
    /// expected at the source siding, a loaded one at the destination siding.
    /// </summary>
    public void SetTracks(MissionSlot mission)
    {
        TrainSpawnPoint source = GetTrack(mission.missionPoint, mission.sourceTrackNo);
        TrainSpawnPoint destination = GetTrack(mission.destination, mission.destinationTrackNo);
        if (mission.missionState == MissionSlot.MissionState.TrainEmpty)
        {
            source.GetComponent<TrainStartMissionPoint>().SetSlot(mission);
            destination.GetComponent<TrainEndMissionPoint>().SetInactiveEndMissionSlot(mission);
        }
        else if (mission.missionState == MissionSlot.MissionState.TrainLoaded)
        {
            destination.GetComponent<TrainEndMissionPoint>().SetSlot(mission);
        }
    }

    /// <summary>
    /// The siding's object (the GPS target), or null when the point or siding does not exist.
    /// </summary>
    public GameObject GetTrackAtPoint(MissionPointObject point, int trackNo)
    {
        TrainSpawnPoint track = GetTrack(point, trackNo);
        return track == null ? null : track.gameObject;
    }

    /// <summary>
    /// The first free siding at the point and its number, or null with trackNo -1 when all are
    /// taken.
    /// </summary>
    public TrainSpawnPoint GetFreeTrack(MissionPointObject point, out int trackNo)
    {
        MapMissionPoint mapPoint = GetMapMissionPoint(point);
        if (mapPoint != null)
        {
            for (int i = 0; i < mapPoint.tracks.Count; i++)
            {
                TrainSpawnPoint track = mapPoint.tracks[i];
                if (track.GetComponent<TrainStartMissionPoint>().missionSlot == null && track.GetComponent<TrainEndMissionPoint>().missionSlot == null)
                {
                    trackNo = i;
                    return track;
                }
            }
        }
        trackNo = -1;
        return null;
    }

    /// <summary>
    /// Index in GameController.missionPointList of the terminal nearest to position (scene
    /// space; the player's train is near the origin).
    /// </summary>
    public int GetNearestFreightMissionPointIndex(Vector3 position)
    {
        MapMissionPoint nearest = Nearest(freightMissionPoints, position);
        if (nearest == null)
        {
            return -1;
        }
        return Singleton<GameController>.Instance.missionPointList.IndexOf(nearest.missionPoint);
    }

    /// <summary>
    /// The point nearest to position, or null for an empty list; the station manager uses it too.
    /// </summary>
    public static T Nearest<T>(List<T> points, Vector3 position) where T : Component
    {
        T nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (T point in points)
        {
            float distance = Vector3.Distance(point.transform.position, position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = point;
            }
        }
        return nearest;
    }

    MapMissionPoint GetMapMissionPoint(MissionPointObject point)
    {
        foreach (MapMissionPoint mapPoint in freightMissionPoints)
        {
            if (mapPoint.missionPoint == point)
            {
                return mapPoint;
            }
        }
        return null;
    }

    TrainSpawnPoint GetTrack(MissionPointObject point, int trackNo)
    {
        MapMissionPoint mapPoint = GetMapMissionPoint(point);
        if (mapPoint == null || trackNo < 0 || trackNo >= mapPoint.tracks.Count)
        {
            return null;
        }
        return mapPoint.tracks[trackNo];
    }
}

using System.Collections.Generic;
using Jalnovio;
using UnityEngine;

/// <summary>
/// Runs the passenger mission of the profile: the stations of the map (children of this object,
/// each a PasMapMissionPoint named "Station..." with a PassengerStationActivator below it), the
/// mission clock, arrival at the selected platform (station mode), and the doors.
/// </summary>
public class TrainStationPassengersManager : Singleton<TrainStationPassengersManager>
{
    public List<PasMapMissionPoint> pasMapMissionPoints = new List<PasMapMissionPoint>();

    /// <summary>
    /// Passengers still getting off; the dashboard waits for 0 before it offers to close the
    /// doors. No passenger figures are modelled, so it stays 0 unless something sets it.
    /// </summary>
    public int leavingPassengersCounter;

    private bool trainAtPlatform;
    private float secondsCounter;

    void OnEnable()
    {
        TrainEvents.OnLocoStopMoving += TrainStopMoving;
        GameEvents.OnCancelPasMission += CancelPasMission;
    }

    void OnDisable()
    {
        TrainEvents.OnLocoStopMoving -= TrainStopMoving;
        GameEvents.OnCancelPasMission -= CancelPasMission;
    }

    /// <summary>
    /// A job cancelled during a stop ends station mode, as closing the doors would.
    /// </summary>
    void CancelPasMission(PasMission mission)
    {
        if (trainAtPlatform)
        {
            trainAtPlatform = false;
            Singleton<TrainEvents>.Instance.StationModeDisable();
        }
    }

    /// <summary>
    /// Arms the platform of the current stop when the train comes near it, and counts the mission
    /// time in game seconds from the departure from the first station.
    /// </summary>
    void Update()
    {
        PasMission mission = GetCurrentPasMission();
        if (mission == null)
        {
            return;
        }
        mission.PlatformActivator();
        // A train already standing at the armed platform (the first station of a job picked
        // there) arrives as one that stops at it.
        TrainPseudoPhysic train = Singleton<GameController>.Instance.CurrentTrainPP;
        if (train != null && train.Speed == 0f)
        {
            TrainStopMoving();
        }
        if (!mission.IsFirstStation())
        {
            secondsCounter += Time.deltaTime;
            while (secondsCounter >= 1f)
            {
                secondsCounter -= 1f;
                mission.timeFromBegin++;
            }
        }
    }

    /// <summary>
    /// Makes mission the profile's current passenger mission and selects the platform of its
    /// current stop. A new mission (picked on the board) also takes the squad's passenger wagons
    /// and is saved; otherwise it is one restored with the profile.
    /// </summary>
    public void SelectPasMission(PasMission mission, bool isNewMission)
    {
        Singleton<GameController>.Instance.currentProfile.currentPasMission = mission;
        trainAtPlatform = false;
        secondsCounter = 0f;
        // The platform of a restored mission is armed again by PlatformActivator.
        if (mission.currentMissionElement != null)
        {
            mission.currentMissionElement.locoTriggersSet = false;
        }
        mission.SelectPlatform();
        if (isNewMission)
        {
            foreach (PlayerRailVehicle vehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles)
            {
                PlayerWagon wagon = vehicle as PlayerWagon;
                if (wagon != null && wagon.IsPasWagon())
                {
                    wagon.pasMission = mission;
                }
            }
            Singleton<GameEvents>.Instance.PasMissionElementChange(mission);
            Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
        }
    }

    /// <summary>
    /// Offers one mission per route of GameController.pasRoutesList; the list is kept until a
    /// mission ends or is cancelled (which empties it).
    /// </summary>
    public void CreatePasMissions()
    {
        if (Singleton<GameController>.Instance.currentProfile.pasMissions != null)
        {
            return;
        }
        List<PasMission> missions = new List<PasMission>();
        foreach (PasRouteObject route in Singleton<GameController>.Instance.pasRoutesList)
        {
            PasMission mission = new PasMission(route);
            mission.Init();
            missions.Add(mission);
        }
        Singleton<GameController>.Instance.currentProfile.pasMissions = missions;
    }

    /// <summary>
    /// The scene object of the station, or null when the map has no such station.
    /// </summary>
    public GameObject GetStationGO(PasMissionPointObject station)
    {
        foreach (PasMapMissionPoint mapPoint in pasMapMissionPoints)
        {
            if (mapPoint.pasMissionPoint == station)
            {
                return mapPoint.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Index in GameController.pasMissionPointList of the station nearest to position (scene
    /// space; the player's train is near the origin).
    /// </summary>
    public int GetNearestPasMissionPointIndex(Vector3 position)
    {
        PasMapMissionPoint nearest = TracksManager.Nearest(pasMapMissionPoints, position);
        if (nearest == null)
        {
            return -1;
        }
        return Singleton<GameController>.Instance.pasMissionPointList.IndexOf(nearest.pasMissionPoint);
    }

    /// <summary>
    /// Called by the dashboard once the train stands at the platform in station mode.
    /// </summary>
    public void OpenDoors()
    {
        Singleton<TrainEvents>.Instance.DoorOpen(true, true);
    }

    /// <summary>
    /// Ends the stop: the doors close, station mode ends and the mission moves on to its next
    /// stop, or finishes after the last one.
    /// </summary>
    public void CloseDoors()
    {
        trainAtPlatform = false;
        Singleton<TrainEvents>.Instance.DoorClose(true, true);
        Singleton<TrainEvents>.Instance.StationModeDisable();
        GetCurrentPasMission().NextMissionElement();
    }

    /// <summary>
    /// A stop at the armed platform of the current station is an arrival: the arrival time is
    /// recorded and station mode begins (the dashboard then offers the doors).
    /// </summary>
    void TrainStopMoving()
    {
        PasMission mission = GetCurrentPasMission();
        if (mission == null || mission.currentMissionElement == null || trainAtPlatform)
        {
            return;
        }
        PassengerStationActivator activator = mission.currentMissionElement.GetStationGO().GetComponentInChildren<PassengerStationActivator>();
        if (activator.IsTrainAtPlatform(Singleton<GameController>.Instance.CurrentTrainSquad))
        {
            trainAtPlatform = true;
            mission.TrainArrived();
            Singleton<TrainEvents>.Instance.StationModeEnable();
        }
    }

    PasMission GetCurrentPasMission()
    {
        GameController gameController = Singleton<GameController>.Instance;
        if (gameController == null || gameController.currentProfile == null)
        {
            return null;
        }
        return gameController.currentProfile.currentPasMission;
    }
}

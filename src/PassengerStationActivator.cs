using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The platforms of one station (a child of the station's PasMapMissionPoint). A passenger
/// mission selects the platform serving the way the train comes from or goes to, and arms it
/// (the "loco triggers") once the train is near; the train then has to stop at it.
/// </summary>
public class PassengerStationActivator : MonoBehaviour
{
    [System.Serializable]
    public class Platform
    {
        /// <summary>
        /// Where the train stops along the platform; also the GPS target.
        /// </summary>
        public GameObject stopPoint;
        /// <summary>
        /// Optional; shown while the platform is selected.
        /// </summary>
        public GameObject marker;
        /// <summary>
        /// Neighbouring stations whose trains use this platform.
        /// </summary>
        public List<PasMissionPointObject> directions = new List<PasMissionPointObject>();
    }

    public List<Platform> platforms = new List<Platform>();
    /// <summary>
    /// The train stands at the platform when one of its axles is this close to the stop point.
    /// </summary>
    public float stopDistance = 50f;

    private Platform activePlatform;
    private bool locoTriggersSet;

    /// <summary>
    /// Selects the platform for a train coming from previous and going on to next (either may be
    /// null at the ends of the route).
    /// </summary>
    public void SelectPlatform(PasMissionPointObject previous, PasMissionPointObject next)
    {
        DeselectPlatform();
        activePlatform = FindPlatform(previous, next);
        if (activePlatform != null && activePlatform.marker != null)
        {
            activePlatform.marker.SetActive(true);
        }
    }

    public void DeselectPlatform()
    {
        if (activePlatform != null && activePlatform.marker != null)
        {
            activePlatform.marker.SetActive(false);
        }
        activePlatform = null;
        locoTriggersSet = false;
    }

    /// <summary>
    /// The stop point of the selected platform, or null when none is selected.
    /// </summary>
    public GameObject GetActivePlatform()
    {
        return activePlatform == null ? null : activePlatform.stopPoint;
    }

    /// <summary>
    /// Selects the platform and arms it, once the train has come near the station.
    /// </summary>
    public void ActivateRightPlatform(PasMissionPointObject previous, PasMissionPointObject next)
    {
        SelectPlatform(previous, next);
        ReconfigureLocoTriggers();
    }

    /// <summary>
    /// Arms the selected platform again, after the train has left the station's range and come
    /// back.
    /// </summary>
    public void ReconfigureLocoTriggers()
    {
        locoTriggersSet = activePlatform != null;
    }

    /// <summary>
    /// True when the platform is armed and an axle of squad stands within stopDistance of its stop
    /// point.
    /// </summary>
    public bool IsTrainAtPlatform(TrainSquad squad)
    {
        if (!locoTriggersSet)
        {
            return false;
        }
        Vector3 stopPosition = activePlatform.stopPoint.transform.position;
        foreach (RailVehicle vehicle in squad.vechicles)
        {
            if (Vector3.Distance(vehicle.AxleFront.transform.position, stopPosition) <= stopDistance || Vector3.Distance(vehicle.AxleBack.transform.position, stopPosition) <= stopDistance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The platform serving next, else the one serving previous, else the first one.
    /// </summary>
    Platform FindPlatform(PasMissionPointObject previous, PasMissionPointObject next)
    {
        if (platforms.Count == 0)
        {
            return null;
        }
        foreach (Platform platform in platforms)
        {
            if (next != null && platform.directions.Contains(next))
            {
                return platform;
            }
        }
        foreach (Platform platform in platforms)
        {
            if (previous != null && platform.directions.Contains(previous))
            {
                return platform;
            }
        }
        return platforms[0];
    }
}

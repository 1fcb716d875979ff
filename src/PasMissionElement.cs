/*
 * Represents one stop of a passenger mission: the station, its scheduled and actual arrival times,
 * cumulative and live distances, and flags for platform progress. It caches the station's scene
 * object and the PassengerStationActivator beneath it. Platform selection, activation and trigger
 * reconfiguration are forwarded to that activator, with the neighbouring stations passed in, or
 * null at the route ends.
 */
using Jalnovio;
using UnityEngine;

public class PasMissionElement
{
	public PasMissionElement()
	{
	}

	public PasMissionElement(PasMissionPointObject station)
	{
		this.station = station;
	}

	public string GetFormattedRelativeDistance()
	{
		// A live distance of 0 shows a dash placeholder instead of a value.
		if (this.relativeDistance == 0f)
		{
			return "  -  ";
		}
		if (GameSettings.GetInstance().GetMetrics() == 0)
		{
			return (int)this.relativeDistance + " km";
		}
		return UnitsUtils.Km_to_Miles((int)this.relativeDistance) + " mi.";
	}

	public string GetFormattedRelativeTime()
	{
		if (this.relativeDistance == 0f)
		{
			return "  -  ";
		}
		// The remaining time is the scheduled time minus the mission clock: 300 - 120 passes 180
		// to the formatter.
		return TimeUtils.FormatTime(this.scheludedTime - Singleton<GameController>.Instance.currentProfile.currentPasMission.timeFromBegin);
	}

	public GameObject GetStationGO()
	{
		if (this.stationGO == null)
		{
			Debug.LogError("GetStationGO(): stationGO = null!");
		}
		return this.stationGO;
	}

	public void SetStationGO(GameObject StationGO)
	{
		this.stationGO = StationGO;
		// The activator is found once here; every later platform call goes through this cached
		// reference.
		this.passengerStationActivator = StationGO.GetComponentInChildren<PassengerStationActivator>();
		if (this.passengerStationActivator == null)
		{
			Debug.LogError("passengerStationActivator = null!");
		}
	}

	public void SelectPlatform(PasMissionElement missionElementBefore, PasMissionElement missionElmentAfter)
	{
		if (this.passengerStationActivator != null)
		{
			this.passengerStationActivator.SelectPlatform((missionElementBefore == null) ? null : missionElementBefore.station, (missionElmentAfter == null) ? null : missionElmentAfter.station);
		}
	}

	internal void DeselectPlatform()
	{
		this.passengerStationActivator.DeselectPlatform();
	}

	public GameObject GetActivePlatform()
	{
		return this.passengerStationActivator.GetActivePlatform();
	}

	public void ActivatePlatform(PasMissionElement missionElementBefore, PasMissionElement missionElmentAfter)
	{
		this.passengerStationActivator.ActivateRightPlatform((missionElementBefore == null) ? null : missionElementBefore.station, (missionElmentAfter == null) ? null : missionElmentAfter.station);
		// All three flags are set, so PlatformActivator will not activate this platform again.
		this.passengerSpawned = true;
		this.platformActivated = true;
		this.locoTriggersSet = true;
		Singleton<TrainEvents>.Instance.ActivatePlatform();
	}

	public void ReconfigureLocoTriggers()
	{
		this.passengerStationActivator.ReconfigureLocoTriggers();
		// Marks the triggers as set until the train leaves the activation range.
		this.locoTriggersSet = true;
	}

	public override string ToString()
	{
		string description = "PasMissionElement: " + this.station.stationName;
		if (this.stationGO == null)
		{
			description += "stationGO = null";
		}
		else
		{
			description = description + "stationGO = " + this.stationGO.name;
		}
		return description + "distance: " + this.distance;
	}

	public PasMissionPointObject station;

	public int scheludedTime;

	public int arrivedTime;

	public float distance;

	public float relativeDistance;

	private PassengerStationActivator passengerStationActivator;

	private GameObject stationGO;

	public bool done;

	public bool passengerSpawned;

	public bool platformActivated;

	public bool locoTriggersSet;
}

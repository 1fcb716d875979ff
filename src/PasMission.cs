/*
 * Runs a passenger route mission. Init builds one element per route station, binds each to its
 * scene station, sets cumulative scheduled times and distances, and makes the first element
 * current. PlatformActivator, called repeatedly, activates the current element's platform within
 * range. NextMissionElement advances the current element and its index together, and at the last
 * station it calls Finish instead. Profit scales with route distance, passenger wagon count and
 * station count, and a penalty applies once the first station is left. CancelMission and Finish
 * clear the profile's passenger mission and the wagons' links, disable GPS and autosave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovio;
using UnityEngine;

public class PasMission : IMission
{
	public int GetProfit()
	{
		// Uses the squad's current passenger wagon count.
		return this.GetProfitForWagonsCount(Singleton<GameController>.Instance.currentProfile.playerSquad.GetPasWagonCount());
	}

	/// <summary>
	/// Example: 4 wagons give a multiplier of 0.8 and 3 stations give 1.2, so 100 km yields
	/// miles(100) * 5 * 0.8 * 1.2. Ten or more wagons are capped at 2, the same as 10 * 0.2.
	/// </summary>
	public int GetProfitForWagonsCount(int wagonsCount)
	{
		float wagonsMultiplier;
		float stationsMultiplier = (this.GetStationsCount() > 2) ? 1.2f : 1f;
		if (wagonsCount >= 10)
		{
			wagonsMultiplier = 2f;
		}
		else
		{
			wagonsMultiplier = wagonsCount * 0.2f;
		}
		return (int)(UnitsUtils.Km_to_Miles(this.GetTotalMissionDistance()) * 5f * wagonsMultiplier * stationsMultiplier);
	}

	public float GetPerkBonusFactor()
	{
		return Singleton<PerksManager>.Instance.GetPassengerBonusFactor();
	}

	public int GetPerkBonusPercent()
	{
		return Mathf.CeilToInt(this.GetPerkBonusFactor() * 100f);
	}

	public int GetPerkAdditionalProfit()
	{
		return (int)((this.GetPerkBonusFactor() - 1f) * this.GetProfit());
	}

	public int GetPerkAdditionalProfitForWagonsCount(int wagonsCount)
	{
		return (int)((this.GetPerkBonusFactor() - 1f) * this.GetProfitForWagonsCount(wagonsCount));
	}

	public int GetPenalty()
	{
		// Leaving the first station makes the penalty 20% of profit; before that it is 0.
		if (this.IsFirstStation())
		{
			return 0;
		}
		return (int)(this.GetProfit() * 0.2f);
	}

	public void Init()
	{
		// Guards a second call: the flag is set on the first.
		if (this.initiated)
		{
			Debug.LogError("Already Initiated!");
			return;
		}
		this.initiated = true;
		this.missionElements = new List<PasMissionElement>();
		// Elements follow the route's station order, so element indices match station indices.
		for (int i = 0; i < this.route.stations.Count; i++)
		{
			PasMissionElement item = new PasMissionElement(this.route.stations[i]);
			this.missionElements.Add(item);
		}
		// These steps need missionElements filled first, and the next line needs at least one
		// station.
		this.SetStationsGO();
		this.SetTimeTable();
		this.SetDistances();
		this.currentMissionElement = this.missionElements[0];
		// Replaces the -100 default with the squad's best passenger comfort.
		this.comfort = Singleton<GameController>.Instance.currentProfile.playerSquad.GetMaxPasSquadComfort();
	}

	public PasMission()
	{
		if (this.id == 0)
		{
			this.id = Singleton<GameController>.Instance.GenerateId();
		}
	}

	public PasMission(PasRouteObject route)
	{
		this.route = route;
		if (this.id == 0)
		{
			this.id = Singleton<GameController>.Instance.GenerateId();
		}
	}

	public void SetStationsGO()
	{
		if (this.missionElements == null || this.missionElements.Count == 0)
		{
			Debug.LogError("Brak missionElementsów");
		}
		foreach (PasMissionElement pasMissionElement in this.missionElements)
		{
			// Each element gets its station object from the passengers manager, which also caches
			// that station's activator.
			pasMissionElement.SetStationGO(TrainStationPassengersManager.Instance.GetStationGO(pasMissionElement.station));
		}
	}

	public void PlatformActivator()
	{
		foreach (PasMissionElement pasMissionElement in this.missionElements)
		{
			// Only the element that is the current element of the profile's current passenger
			// mission is handled; all others are skipped.
			if (!(Singleton<GameController>.Instance.currentProfile.currentPasMission.currentMissionElement != pasMissionElement))
			{
				// Horizontal distance from the world origin to the station, with the height
				// dropped.
				float stationDistance = Vector3.Distance(Vector3.zero, new Vector3(pasMissionElement.GetStationGO().transform.position.x, 0f, pasMissionElement.GetStationGO().transform.position.z));
				// Leaving the range marks the triggers as unset, so coming back into range
				// reconfigures them.
				if (pasMissionElement.locoTriggersSet && stationDistance > this.platformActivateDistance)
				{
					pasMissionElement.locoTriggersSet = false;
				}
				if (stationDistance <= this.platformActivateDistance && !pasMissionElement.locoTriggersSet && pasMissionElement.platformActivated)
				{
					pasMissionElement.ReconfigureLocoTriggers();
				}
				// First activation happens once per element, because ActivatePlatform sets
				// passengerSpawned and platformActivated.
				if (!pasMissionElement.done && !pasMissionElement.platformActivated && !pasMissionElement.passengerSpawned)
				{
					if (stationDistance <= this.platformActivateDistance)
					{
						pasMissionElement.ActivatePlatform(this.GetPrevPasMissionElement(), this.GetNextPasMissionElement());
					}
				}
			}
		}
	}

	public void NextMissionElement()
	{
		Debug.Log("Next mission element!");
		this.currentMissionElement.done = true;
		// The loop stops at Count - 1 so that i + 1 stays valid. If the current element is the
		// last one, nothing matches and Finish runs.
		for (int i = 0; i < this.missionElements.Count - 1; i++)
		{
			if (this.missionElements[i] == this.currentMissionElement)
			{
				this.currentMissionElement.DeselectPlatform();
				this.currentMissionElement = this.missionElements[i + 1];
				this.currentMissionElementIndex = i + 1;
				this.SelectPlatform();
				Singleton<GameEvents>.Instance.PasMissionElementChange(this);
				// Progress is autosaved after each station change.
				Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
				return;
			}
		}
		this.Finish();
	}

	public void SelectPlatform()
	{
		if (this.currentMissionElement != null)
		{
			this.currentMissionElement.SelectPlatform(this.GetPrevPasMissionElement(), this.GetNextPasMissionElement());
		}
	}

	public PasMissionElement GetNextPasMissionElement()
	{
		// At the route ends there is no neighbour, and null is returned.
		if (this.IsLastStation())
		{
			return null;
		}
		return this.missionElements[this.currentMissionElementIndex + 1];
	}

	public PasMissionElement GetPrevPasMissionElement()
	{
		if (this.IsFirstStation())
		{
			return null;
		}
		return this.missionElements[this.currentMissionElementIndex - 1];
	}

	public void TrainArrived()
	{
		// Stamps the arrival with the mission clock, which GetTotalMissionLate compares with the
		// schedule.
		this.currentMissionElement.arrivedTime = this.timeFromBegin;
	}

	private void SetTimeTable()
	{
		if (this.route.timeTable == null || this.route.timeTable.Length == 0)
		{
			// A route without a timetable keeps the leading 0 alone: no scheduled legs.
			this.timeTable = new int[] { 0 };
			return;
		}
		// A leading 0 is added so that the first station is scheduled at 0: a route timetable of
		// {10, 15} becomes {0, 10, 15}, giving scheduled times 0, 10 and 25.
		this.timeTable = Enumerable.ToArray<int>(new int[]
		{
			0
		}.Concat(this.route.timeTable));
		int scheduledTime = 0;
		int timeTableIndex = 0;
		foreach (PasMissionElement pasMissionElement in this.missionElements)
		{
			// If there are more elements than timetable entries, the extra elements keep a
			// scheduled time of 0.
			if (timeTableIndex == this.timeTable.Length)
			{
				break;
			}
			scheduledTime += this.timeTable[timeTableIndex++];
			pasMissionElement.scheludedTime = scheduledTime;
		}
	}

	private void SetDistances()
	{
		float distance = 0f;
		// Element 0 keeps 0 and later ones get running sums: legs {5, 7} give 0, 5, 12. The loop
		// stops early if the route lists fewer legs.
		for (int i = 1; i < this.missionElements.Count; i++)
		{
			if (i - 1 == this.route.distances.Length)
			{
				break;
			}
			distance += this.route.distances[i - 1];
			this.missionElements[i].distance = distance;
		}
	}

	public void SetRelativeDistances()
	{
		float relativeDistance = 0f;
		// Elements before the current one get 0, the current one gets the live distance, and later
		// ones add their legs: a live 3 km and a next leg of 4 give 3 and 7. If the live distance
		// is exactly 0, the later elements also stay 0.
		for (int i = 0; i < this.missionElements.Count; i++)
		{
			if (this.missionElements[i] == this.currentMissionElement)
			{
				relativeDistance = MGNavigation.GetPlayerDistanceToTarget() / 1000f / Singleton<GameController>.Instance.environmentConfiguration.realUnitsRatio;
			}
			else if (relativeDistance > 0f)
			{
				relativeDistance += this.route.distances[i - 1];
			}
			this.missionElements[i].relativeDistance = relativeDistance;
			Debug.Log("Relative distance to: " + this.missionElements[i].station.stationName + " -> " + relativeDistance);
		}
	}

	public int GetTotalMissionTime()
	{
		int totalTime = 0;
		// Starts at index 1 to skip the leading 0 slot added by SetTimeTable.
		int i = 1;
		while (i < Enumerable.Count<int>(this.timeTable))
		{
			totalTime += this.timeTable[i];
			i++;
		}
		return totalTime;
	}

	public float GetDistanceProgress()
	{
		if (this.IsFirstStation())
		{
			return 0f;
		}
		float remainingDistance = 0f;
		// Legs before the current element are added and then overwritten when the current element
		// is reached. Example: legs {10, 20, 30} with element 2 current and 5 km live: 10, then 5,
		// then 35, so progress is 1 - 35/60 ≈ 0.417.
		for (int i = 1; i < this.route.stations.Count; i++)
		{
			if (this.currentMissionElement == this.missionElements[i])
			{
				remainingDistance = this.GetDistanceToPasStation();
			}
			else
			{
				remainingDistance += this.route.distances[i - 1];
			}
		}
		return 1f - remainingDistance / this.GetTotalMissionDistance();
	}

	public float GetTotalMissionDistance()
	{
		float totalDistance = 0f;
		foreach (float legDistance in this.route.distances)
		{
			totalDistance += legDistance;
		}
		return totalDistance;
	}

	public string GetFormattedTotalNissionDistance()
	{
		if (GameSettings.GetInstance().GetMetrics() == 0)
		{
			return (int)this.GetTotalMissionDistance() + " km";
		}
		return (int)UnitsUtils.Km_to_Miles(this.GetTotalMissionDistance()) + " mi.";
	}

	public string GetFormattedDistanceToPasStationInKM()
	{
		return (int)this.GetDistanceToPasStation() + " km";
	}

	public string GetFormattedDistanceToPasStationInMI()
	{
		return (int)UnitsUtils.Km_to_Miles(this.GetDistanceToPasStation()) + " mi.";
	}

	public float GetDistanceToPasStation()
	{
		// Caches the ratio per instance, unlike the shared cache in MissionSlot.
		if (this.realUnitsRatio == -1f)
		{
			this.realUnitsRatio = Singleton<GameController>.Instance.environmentConfiguration.realUnitsRatio;
		}
		return MGNavigation.GetPlayerDistanceToTarget() / 1000f / this.realUnitsRatio;
	}

	public string GetFormattedRouteName()
	{
		string routeName = string.Empty;
		int stationIndex = 0;
		int stationsCount = this.GetStationsCount();
		// Joins the station names with dashes, as in A-B-C.
		while (stationIndex < stationsCount)
		{
			routeName += this.missionElements[stationIndex].station.stationName;
			if (stationIndex < stationsCount - 1)
			{
				routeName += "-";
			}
			stationIndex++;
		}
		return routeName;
	}

	public int GetTotalMissionLate()
	{
		int totalLate = 0;
		using (List<PasMissionElement>.Enumerator enumerator = this.missionElements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PasMissionElement pasMissionElement = enumerator.Current;
				// Only late arrivals count; an early arrival does not offset lateness at another
				// station.
				if (pasMissionElement.arrivedTime > pasMissionElement.scheludedTime)
				{
					totalLate = totalLate + pasMissionElement.arrivedTime - pasMissionElement.scheludedTime;
				}
			}
		}
		return totalLate;
	}

	public int GetDelay()
	{
		int totalMissionLate = this.GetTotalMissionLate();
		if (totalMissionLate <= 0)
		{
			return 0;
		}
		return -totalMissionLate;
	}

	public void CancelMission()
	{
		// Every player wagon loses its passenger mission link, not only this mission's wagons.
		foreach (PlayerWagon playerWagon in Singleton<GameController>.Instance.currentProfile.playerWagons)
		{
			playerWagon.pasMission = null;
		}
		Singleton<GameController>.Instance.currentProfile.currentPasMission = null;
		Singleton<GameController>.Instance.currentProfile.pasMissions = null;
		Singleton<GameEvents>.Instance.PasMissionElementChange(null);
		// No penalty is taken before the first station is left.
		if (!this.IsFirstStation())
		{
			MGPaymentSystem.GetInstance().AddCoins(-this.GetPenalty(), ref Singleton<GameController>.Instance.currentProfile.profileData.coins);
		}
		Singleton<GameEvents>.Instance.CancelPasMission(this);
		// The same PlayerPrefs step from 2 to 3 also happens in Finish.
		if (PlayerPrefs.GetInt("FirstPasMission") == 2)
		{
			PlayerPrefs.SetInt("FirstPasMission", 3);
			Debug.Log("PlayerPrefs.SetInt FirstPasMission->3");
		}
		this.DeselectPlatform();
		Singleton<GameEvents>.Instance.DisableGPS();
		Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	public void DeselectPlatform()
	{
		if (this.currentMissionElement != null)
		{
			this.currentMissionElement.DeselectPlatform();
		}
	}

	private void Finish()
	{
		Singleton<GameEvents>.Instance.PasMissionCompleted(this);
		this.DeselectPlatform();
		Dictionary<string, object> panelParams = new Dictionary<string, object>(2);
		panelParams.Add("misjaTowarowa", null);
		panelParams.Add("misjaPasazerska", this);
		PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("MissionCompleted"), panelParams);
		// Each wagon is cast to PlayerWagon to read its mission link.
		IEnumerable<PlayerRailVehicle> missionWagons = from w in Singleton<GameController>.Instance.currentProfile.playerWagons
		where ((PlayerWagon)w).pasMission == this
		select w;
		foreach (PlayerWagon playerWagon in missionWagons)
		{
			playerWagon.pasMission = null;
		}
		Singleton<GameController>.Instance.currentProfile.currentPasMission = null;
		Singleton<GameController>.Instance.currentProfile.pasMissions = null;
		Singleton<GameEvents>.Instance.PasMissionElementChange(null);
		if (PlayerPrefs.GetInt("FirstPasMission") == 2)
		{
			PlayerPrefs.SetInt("FirstPasMission", 3);
			Debug.Log("PlayerPrefs.SetInt FirstPasMission->3");
		}
		Singleton<GameEvents>.Instance.DisableGPS();
		Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	public int GetStationsCount()
	{
		return this.missionElements.Count;
	}

	public bool IsFirstStation()
	{
		// Also true before Init, while no element is current.
		return this.currentMissionElement == null || this.currentMissionElement == this.missionElements[0];
	}

	public bool IsLastStation()
	{
		return this.currentMissionElement == this.missionElements[this.missionElements.Count - 1];
	}

	public PasMissionElement GetLastMissionElement()
	{
		return this.missionElements[this.missionElements.Count - 1];
	}

	public bool DoesPlayerHaveWagons()
	{
		int wagonCount = 0;
		using (List<PlayerRailVehicle>.Enumerator enumerator = Singleton<GameController>.Instance.currentProfile.playerWagons.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (!enumerator.Current.IsFreightWagon())
				{
					wagonCount++;
				}
			}
		}
		return wagonCount >= 1;
	}

	public PasMissionPointObject GetFirstMissionPointSO()
	{
		return this.missionElements[0].station;
	}

	public string GetFirstSationName()
	{
		return this.missionElements[0].station.stationName;
	}

	public string GetLastSationName()
	{
		return this.missionElements[this.missionElements.Count - 1].station.stationName;
	}

	public override string ToString()
	{
		string description = "Mission route: " + this.route.routeName;
		description = description + "Mission elements count: " + this.missionElements.Count;
		description = description + "currentMissionElement: " + this.currentMissionElement.station.stationName;
		description = description + "timeTable count: " + Enumerable.Count<int>(this.timeTable);
		return description + "platformActivateDistance: " + this.platformActivateDistance;
	}

	public List<IMissionPointObject> GetPasStationObjects()
	{
		List<IMissionPointObject> stations = new List<IMissionPointObject>();
		using (List<PasMissionElement>.Enumerator enumerator = this.missionElements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				IMissionPointObject item = enumerator.Current.station;
				stations.Add(item);
			}
		}
		return stations;
	}

	public int id;

	public PasRouteObject route;

	public List<PasMissionElement> missionElements;

	public PasMissionElement currentMissionElement;

	public int currentMissionElementIndex;

	public int[] timeTable;

	public int timeFromBegin;

	public bool speedLimitExcedeed;

	/// <summary>
	/// Stays at -100 until Init sets the squad comfort.
	/// </summary>
	public float comfort = -100f;

	/// <summary>
	/// Range for PlatformActivator's horizontal distance check.
	/// </summary>
	private float platformActivateDistance = 800f;

	/// <summary>
	/// Set by Init so that a second Init call is refused.
	/// </summary>
	private bool initiated;

	private float realUnitsRatio = -1f;
}

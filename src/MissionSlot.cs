/*
 * Holds one freight delivery job: product, cargo, source and destination points, distance, time
 * and loading state. SetTotalTimeAndDistance fills in distance and time from measured route data.
 * Money values come from distance, product price and cargo mass, and a penalty applies only once
 * the train is loaded. CancelMission and Finish both take the job off the current profile's
 * mission list, show the next remaining job, clear missionNow if it was this job, and autosave or
 * respawn. The ratio that converts scene units to kilometres is read lazily and shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using Jalnovio;
using UnityEngine;

public class MissionSlot : IMission
{
	/// <summary>
	/// Profit is miles times the per-ton price scaled by 30/1600, times cargo mass, times a factor.
	/// Example: 100 km, minuteTonPrice 16, cargoMass 20, factor 1 gives miles(100) * 0.3 * 20. For
	/// a one-part load, the factor is the first matching wagon type's capacity divided by product
	/// mass. That path reads element 0, so the product needs at least one wagon type.
	/// </summary>
	public int GetProfit()
	{
		float factor = 1f;
		if (this.onePart)
		{
			factor = this.product.FindWagonsForProduct()[0].capacity / this.product.mass;
		}
		return (int)(UnitsUtils.Km_to_Miles(this.distance) * (this.product.minuteTonPrice * 30f / 1600f) * this.cargoMass * factor);
	}

	public float GetPerkBonusFactor()
	{
		return Singleton<PerksManager>.Instance.GetProductBonusFactor(this.product);
	}

	public int GetPerkBonusPercent()
	{
		return Mathf.CeilToInt(this.GetPerkBonusFactor() * 100f);
	}

	public int GetPerkAdditionalProfit()
	{
		// Only the part of the bonus above 1 is added: a factor of 1.25 on a profit of 400 gives
		// 100.
		return (int)((this.GetPerkBonusFactor() - 1f) * this.GetProfit());
	}

	public int GetPenalty()
	{
		// The penalty is 20% of profit and applies only to a loaded train; a profit of 500 gives
		// 100.
		if (this.missionState == MissionSlot.MissionState.TrainLoaded)
		{
			return (int)(this.GetProfit() * 0.2f);
		}
		return 0;
	}

	public int GetDelay()
	{
		// A negative missionTimeLeft means the job is late, and its size is the delay: -45 gives
		// 45.
		if (this.missionTimeLeft >= 0)
		{
			return 0;
		}
		return -this.missionTimeLeft;
	}

	public float GetDistanceProgress()
	{
		if (this.missionState != MissionSlot.MissionState.TrainLoaded)
		{
			return 0f;
		}
		if (this.distance == 0f)
		{
			Debug.LogError("Freight mission distance = 0");
			return 0f;
		}
		float distanceToFreightStation = this.GetDistanceToFreightStation();
		if (distanceToFreightStation == 0f)
		{
			Debug.LogError("Freight mission distance to station = 0 ?");
			return 1f;
		}
		// Progress is the covered share of the route: 30 km left of 120 gives 0.75.
		return 1f - distanceToFreightStation / this.distance;
	}

	public bool DoesPlayerHaveWagonsForMission(bool onlyFreeWagons)
	{
		float totalCapacity = 0f;
		int wagonCount = 0;
		// With onlyFreeWagons set, only free wagons count toward capacity and count.
		foreach (WagonObject wagonObject in this.product.FindWagonsForProduct())
		{
			if (onlyFreeWagons)
			{
				totalCapacity += wagonObject.GetFreeWagonCount() * wagonObject.capacity;
				wagonCount += wagonObject.GetFreeWagonCount();
			}
			else
			{
				totalCapacity += wagonObject.GetWagonCount() * wagonObject.capacity;
				wagonCount += wagonObject.GetWagonCount();
			}
		}
		// One-part jobs are checked by wagon count against cargoCount; the others by summed
		// capacity against cargoMass.
		if (this.onePart)
		{
			return wagonCount >= this.cargoCount;
		}
		return totalCapacity >= this.cargoMass;
	}

	public void CancelMission()
	{
		if (this.missionState == MissionSlot.MissionState.TrainLoaded)
		{
			// The penalty is taken as a negative coin amount, and only when the train is loaded.
			MGPaymentSystem.GetInstance().AddCoins(-this.GetPenalty(), ref Singleton<GameController>.Instance.currentProfile.profileData.coins);
		}
		Singleton<GameEvents>.Instance.CancelFreightMission(this);
		Singleton<GameEvents>.Instance.DisableGPS();
		// The display is cleared first, then pointed at the first remaining job if there is one.
		Singleton<GameEvents>.Instance.DisplayFreightMission(null);
		foreach (PlayerRailVehicle playerRailVehicle in Singleton<GameController>.Instance.currentProfile.playerWagons)
		{
			if (playerRailVehicle.IsFreightWagon())
			{
				((PlayerWagon)playerRailVehicle).CancelMission(this);
			}
		}
		if (Singleton<GameController>.Instance.currentProfile.missionNow == this)
		{
			Singleton<GameController>.Instance.currentProfile.missionNow = null;
		}
		Singleton<GameController>.Instance.currentProfile.CurrentMissions.Remove(this);
		if (Singleton<GameController>.Instance.currentProfile.CurrentMissions.Count > 0)
		{
			Singleton<GameEvents>.Instance.DisplayFreightMission(Singleton<GameController>.Instance.currentProfile.CurrentMissions[0]);
		}
		Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	public int GetMissionWagonsCount()
	{
		int count = 0;
		// Counts the player's freight wagons that are bound to this job.
		using (List<PlayerRailVehicle>.Enumerator enumerator = Singleton<GameController>.Instance.currentProfile.playerWagons.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.IsFreightWagon() && ((PlayerWagon)enumerator.Current).mission == this)
				{
					count++;
				}
			}
		}
		return count;
	}

	public string GetSourceStationName()
	{
		return this.missionPoint.pointName;
	}

	public string GetDestinationStationName()
	{
		return this.destination.pointName;
	}

	public string GetFormattedTotalDistance()
	{
		// A metrics setting of 0 selects kilometres; any other value selects miles.
		if (GameSettings.GetInstance().GetMetrics() == 0)
		{
			return (int)this.distance + " km";
		}
		return UnitsUtils.Km_to_Miles((int)this.distance) + " mi.";
	}

	public string GetFormattedDistanceToFreightStationInKM()
	{
		return (int)this.GetDistanceToFreightStation() + " km";
	}

	public string GetFormattedDistanceToFreightStationInMI()
	{
		return (int)UnitsUtils.Km_to_Miles(this.GetDistanceToFreightStation()) + " mi.";
	}

	public float GetDistanceToFreightStation()
	{
		// The value -1 marks the shared ratio as not yet read from the environment configuration.
		if (MissionSlot.realUnitsRatio == -1f)
		{
			MissionSlot.realUnitsRatio = Singleton<GameController>.Instance.environmentConfiguration.realUnitsRatio;
		}
		// The navigation distance is divided by 1000 and then by the ratio to give kilometres.
		return MGNavigation.GetPlayerDistanceToTarget() / 1000f / MissionSlot.realUnitsRatio;
	}

	public string GetFormattedMissionInfo()
	{
		return this.GetSourceStationName() + " - " + this.GetDestinationStationName() + " - " + this.product.productName;
	}

	public void Finish()
	{
		PlayerSquad playerSquad = Singleton<GameController>.Instance.currentProfile.playerSquad;
		// Walking backwards means a removal never shifts an index that has not been visited yet.
		for (int i = playerSquad.playerRailVehicles.Count - 1; i >= 0; i--)
		{
			if (playerSquad.playerRailVehicles[i].IsFreightWagon() && ((PlayerWagon)playerSquad.playerRailVehicles[i]).mission == this)
			{
				// Each of this job's wagons has its scene object link cleared before it leaves the
				// squad.
				playerSquad.playerRailVehicles[i].InstantiatedRailVehicleGO = null;
				playerSquad.playerRailVehicles.Remove(playerSquad.playerRailVehicles[i]);
			}
		}
		Singleton<GameController>.Instance.LockWagonsAfterFreigtMission(this, true);
		Singleton<GameEvents>.Instance.FreightMissionCompleted(this);
		Singleton<GameController>.Instance.currentProfile.CurrentMissions.Remove(this);
		if (Singleton<GameController>.Instance.currentProfile.CurrentMissions.Count > 0)
		{
			Singleton<GameEvents>.Instance.DisplayFreightMission(Singleton<GameController>.Instance.currentProfile.CurrentMissions[0]);
		}
		else
		{
			Singleton<GameEvents>.Instance.DisplayFreightMission(null);
		}
		if (Singleton<GameController>.Instance.currentProfile.missionNow == this)
		{
			Singleton<GameController>.Instance.currentProfile.missionNow = null;
		}
		if (Singleton<GameController>.Instance.CurrentTrainSquad != null)
		{
			// The current train is destroyed before the squad, now without this job's wagons, is
			// spawned again.
			UnityEngine.Object.Destroy(Singleton<GameController>.Instance.CurrentTrainSquad.gameObject);
		}
		Singleton<GameController>.Instance.SpawnTrain(Singleton<GameController>.Instance.currentProfile.playerSquad, null, true, null);
	}

	public void SetTotalTimeAndDistance()
	{
		if (this.missionPoint == null || this.destination == null)
		{
			Debug.LogError("Freight mission SetTotalTimeAndDistance error, mission point null");
			return;
		}
		MeasurementData.MeasurementDataCell measurementDataCell;
		if (!MeasurementData.Instance.GetData(this.missionPoint, this.destination, out measurementDataCell))
		{
			Debug.LogError("Calculate freight mission distance / time error!");
			return;
		}
		if (MissionSlot.realUnitsRatio == -1f)
		{
			MissionSlot.realUnitsRatio = Singleton<GameController>.Instance.environmentConfiguration.realUnitsRatio;
		}
		Debug.Log(string.Concat(new object[]
		{
			"Distance in unity meters from ",
			this.missionPoint.pointName,
			" to ",
			this.destination.pointName,
			" - ",
			measurementDataCell.totalLength,
			". RealUnitsRatio: ",
			MissionSlot.realUnitsRatio
		}));
		// Example: a totalLength of 50000 with a ratio of 2 gives 25 km.
		this.distance = measurementDataCell.totalLength / 1000f / MissionSlot.realUnitsRatio;
		this.missionTime = (int)measurementDataCell.timeFromSwitcherSpeedLimits;
		// The countdown restarts at the full measured time.
		this.missionTimeLeft = this.missionTime;
	}

	public MissionSlot()
	{
		// At construction id is still its default 0, so a new id is drawn. missionTimeLeft copies
		// missionTime, which stays 0 until SetTotalTimeAndDistance runs.
		if (this.id == 0)
		{
			this.id = Singleton<GameController>.Instance.GenerateId();
			this.missionTimeLeft = this.missionTime;
		}
	}

	/// <summary>
	/// Shared by every instance; -1 means not yet read.
	/// </summary>
	private static float realUnitsRatio = -1f;

	public int id;

	public ProductObject product;

	public bool onePart;

	public float cargoMass;

	public int cargoCount;

	public int deliveryAt;

	public float distance;

	public int missionTime;

	/// <summary>
	/// GetDelay reads a negative value here as lateness.
	/// </summary>
	public int missionTimeLeft;

	public MissionPointObject destination;

	public MissionPointObject missionPoint;

	public MissionSlot.MissionState missionState;

	public int sourceTrackNo;

	public int destinationTrackNo;

	public int trafficFines;

	/// <summary>
	/// Only TrainLoaded changes behaviour here: it enables the penalty and distance progress.
	/// </summary>
	public enum MissionState
	{
		Unselected,
		TrainEmpty,
		TrainLoaded
	}
}

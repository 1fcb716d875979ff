/*
 * Base record of a rail vehicle the player owns: its definition asset, its spawned object, and its
 * brake wear. Virtual members give loco and wagon defaults that subclasses override: zero prices,
 * full engine state, and logged errors for load and fuel calls. Squad queries read the current
 * profile from the GameController singleton. Connected means in the active playerSquad, and
 * abandoned means in any of the playerSquads.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalnovio;
using System.Linq;

[System.Serializable]
public abstract class PlayerRailVehicle
{
	public RailVehicleObject railVehicleSO;
	public GameObject InstantiatedRailVehicleGO;
	private float BrakesBurnProgress;
	private float BrakesBurnSpeed = 0.02f;



	public virtual float GetTotalMass ()
	{
		return railVehicleSO.mass;
	}

	public virtual bool IsLoco ()
	{
		return false;
	}

	public virtual bool IsFreightWagon ()
	{
		return false;
	}

	public virtual bool IsPasWagon ()
	{
		return false;
	}

	/// <summary>
	/// Loading and unloading by default log an error, move nothing and return 0.
	/// </summary>
	public virtual float LoadProduct (ProductObject product, float amount, MissionSlot mission)
	{
		Debug.LogError ("Nie zaladowano");
		return 0;
	}

	public virtual float UnloadProduct (ProductObject product, float amount, MissionSlot mission)
	{
		Debug.LogError ("Nie rozladowano");
		return 0;
	}

	public virtual int LoadOnePartProduct (ProductObject product, int count, MissionSlot mission)
	{
		Debug.LogError ("Nie zaladowano");
		return 0;
	}

	public virtual int UnloadOnePartProduct (ProductObject product, int count, MissionSlot mission)
	{
		Debug.LogError ("Nie zaladowano");
		return 0;
	}

	public bool IsConnected ()
	{
		return Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Contains (this);
	}

	/// <summary>
	/// Checks playerSquads, a collection separate from the active playerSquad, and returns true at
	/// the first squad that holds this vehicle.
	/// </summary>
	public bool IsAbandoned ()
	{
		foreach (var squad in Singleton<GameController>.Instance.currentProfile.playerSquads) {
			if (squad.playerRailVehicles.Contains (this)) {
				return true;
			}
		}
		return false;
	}

	//loco

	public virtual void ConsumeFuel (float fuelAmount)
	{
		Debug.LogError ("Blad, metoda nie pokyta");
	}

	public virtual float GetCurrentFuelAmount ()
	{
		Debug.LogError ("Blad, metoda nie pokyta");

		return -1;
	}

	public virtual void Refuel ()
	{
		Debug.LogError ("Blad, metoda nie pokyta");
	}

	public virtual int GetRefuelPrice (Inapp refuelInapp)
	{
		return 0;
	}

	//tabor Brakes

	public float GetBrakesBurnProgress {
		get {
			return BrakesBurnProgress;
		}
	}

	public float SetBrakesBurnProgress {
		set {
			BrakesBurnProgress = Mathf.Clamp (value, 0f, 1f);
		}
	}

	/// <summary>
	/// Wear grows by 0.02 per second of fixed time, times the efficiency and the perk damage
	/// factor. With fixedDeltaTime 0.02 and both factors at 1, each call adds 0.0004, so 2500 calls
	/// (50 s) wear out the brakes. It returns false once wear is at 1 and raises no event.
	/// </summary>
	public virtual bool BurnBrakes (float BurnEfficiency = 1f)
	{
		if (BrakesBurnProgress >= 1) {
			return false;
		}
		BrakesBurnProgress += BrakesBurnSpeed * BurnEfficiency * Time.fixedDeltaTime * Singleton<PerksManager>.Instance.GetDamageFactor ();
		if (BrakesBurnProgress >= 1) {
			BrakesBurnProgress = 1;
		}
		return true;
	}

	public void FixBrakes ()
	{
		BrakesBurnProgress = 0;
		Singleton<TrainEvents>.Instance.BrakesTotalDamageChanged (0);
	}

	public int GetFixBrakePrice (Inapp fixBrakesInapp)
	{
		// Price of the worn percents a fix buys (100 minus the shown state), e.g. wear 0.255 at 3
		// coins: 26 percents, 78 coins.
		return (100 - GetFormattedBrakeState ()) * fixBrakesInapp.coinPrice;
	}

	public bool IsBrakeOk ()
	{

		return (BrakesBurnProgress == 0f);
	}

	/// <summary>
	/// This is the truncated percent left, so wear of 0.255 gives 74.
	/// </summary>
	public int GetFormattedBrakeState ()
	{
		return ((int)(100 - BrakesBurnProgress * 100));
	}
	//loco Engine
	public virtual bool IsEngineOk ()
	{
		return true;
	}

	public virtual int GetFormattedEngineState ()
	{
		return (100);
	}

	public virtual int GetFixEnginePrice (Inapp fixEngineInapp)
	{
		return 0;
	}

	public virtual int GetFixEnginePercentQuantity ()
	{
		return 0;
	}

	//loco Fuel
	public virtual bool IsFuelOk ()
	{
		return true;
	}

	/// <summary>
	/// Picks the loco or wagon list by IsLoco, then keeps the entries that share this definition
	/// asset and are not in the active squad. This vehicle itself is included when it is
	/// disconnected.
	/// </summary>
	public List<PlayerRailVehicle> GetDisconectedPlayerRailVehiclesOfThisType ()
	{
		List<PlayerRailVehicle> result = new List<PlayerRailVehicle> ();
		if (this.IsLoco ()) {
			result.AddRange (Singleton<GameController>.Instance.currentProfile.playerLocos.Where (l => l.railVehicleSO == this.railVehicleSO && !l.IsConnected ()).ToList ());
		} else {
			result.AddRange (Singleton<GameController>.Instance.currentProfile.playerWagons.Where (w => w.railVehicleSO == this.railVehicleSO && !w.IsConnected ()).ToList ());
		}
		return result;
	}

	public int GetDisconectedPlayerRailVehiclesCountOfThisType ()
	{
		if (this.IsLoco ()) {
			return Singleton<GameController>.Instance.currentProfile.playerLocos.Where (l => l.railVehicleSO == this.railVehicleSO && !l.IsConnected ()).Count ();
		} else {
			return Singleton<GameController>.Instance.currentProfile.playerWagons.Where (w => w.railVehicleSO == this.railVehicleSO && !w.IsConnected ()).Count ();
		}
	}

	/// <summary>
	/// Uses the same filter but counts the entries that are in the active squad.
	/// </summary>
	public int GetConectedPlayerRailVehiclesCountOfThisType ()
	{
		if (IsLoco ()) {
			return Singleton<GameController>.Instance.currentProfile.playerLocos.Where (l => l.railVehicleSO == this.railVehicleSO && l.IsConnected ()).Count ();
		} else {
			return Singleton<GameController>.Instance.currentProfile.playerWagons.Where (w => w.railVehicleSO == this.railVehicleSO && w.IsConnected ()).Count ();
		}
	}
}

/*
 * Holds a diesel locomotive's fuel level and engine wear, and prices refuelling and engine repair
 * in coins from them. PlayerLoco supplies the loco defaults, and its fuel methods log an error
 * unless a subclass overrides them.
 */
using UnityEngine;
using Jalnovio;

public class PlayerDieselLoco: PlayerLoco
{
	float currentFuel;

	private float EngineBurnProgress;
	private float EngineBurnSpeed = 0.02f;

	public PlayerDieselLoco ()
	{
	}

	public PlayerDieselLoco (DieselLocoObject dieselLocoSO)
	{
		railVehicleSO = dieselLocoSO;
	}

	public PlayerDieselLoco (LocoObject locoSO)
	{
		this.railVehicleSO = locoSO;
	}


	/// <summary>
	/// Requires railVehicleSO to be a DieselLocoObject; the cast throws otherwise, including for a
	/// loco built from a plain LocoObject.
	/// </summary>
	public float maxFuel{ get { return ((DieselLocoObject)railVehicleSO).maxFuel; } }

	public override bool IsLoco ()
	{
		return true;
	}

	public override void ConsumeFuel (float fuelAmount)
	{
		currentFuel -= fuelAmount;
		if (currentFuel <= 0) {
			currentFuel = 0;
		}
	}

	public override float GetCurrentFuelAmount ()
	{
		return currentFuel;
	}

	public void SetCurrentFuelAmount (float fuel)
	{
		currentFuel = fuel;
	}

	public override void Refuel ()
	{
		Debug.Log ("Refuel, maxfuel: " + maxFuel);
		currentFuel = maxFuel;
	}

	public float GetEngineBurnProgress {
		get {
			return EngineBurnProgress;
		}
	}

	public float SetEngineBurnProgress {
		set {
			EngineBurnProgress = Mathf.Clamp (value, 0f, 1f);
		}
	}

	/// <summary>
	/// Each call adds 0.02 per second times the perk damage factor, so at factor 1 a new engine
	/// wears out after 50 s of calls. It returns false once fully worn, and raises the max-damage
	/// event only on the call that reaches 1.
	/// </summary>
	public bool BurnEngine ()
	{
		if (EngineBurnProgress >= 1) {
			return false;
		}

		EngineBurnProgress += EngineBurnSpeed * Time.deltaTime * Singleton<PerksManager>.Instance.GetDamageFactor ();
		if (EngineBurnProgress >= 1) {
			Singleton<TrainEvents>.Instance.EngineTotalMaxDamageReached ();
			EngineBurnProgress = 1;
		}
		return true;
	}

	public void FixEngine ()
	{
		EngineBurnProgress = 0;
		Singleton<TrainEvents>.Instance.EngineTotalDamageChanged (0);
	}

	public override bool IsEngineOk ()
	{
		return (EngineBurnProgress == 0f);
	}

	public override int GetFormattedEngineState ()
	{
		// Truncates the value, so wear of 0.374 gives 62.
		return ((int)(100 - EngineBurnProgress * 100));
	}

	public override int GetFixEnginePrice (Inapp fixEngineInapp)
	{
		// Price of the worn percents a fix buys, e.g. 0.374 wear at 2 coins: 38 percents, 76 coins.
		return GetFixEnginePercentQuantity () * fixEngineInapp.coinPrice;
	}

	public override int GetFixEnginePercentQuantity ()
	{
		// 100 minus the shown state, the percents the workshop charges for.
		return 100 - GetFormattedEngineState ();
	}

	public override int GetRefuelPrice (Inapp refuelInapp)
	{
		return GetRefuelQuantity () * refuelInapp.coinPrice;
	}

	public int GetRefuelQuantity ()
	{
		// Fuel is sold in units of 10, rounded up: max 100 with current 35 gives 7 units.
		return Mathf.CeilToInt ((maxFuel - currentFuel) / 10);
	}

	public override bool IsFuelOk ()
	{
		// This is an exact match, so it is true only when fuel equals maxFuel, as it does after
		// Refuel.
		return (currentFuel == maxFuel);
	}
}

[System.Serializable]
public abstract class PlayerLoco: PlayerRailVehicle
{
	public override bool IsLoco ()
	{
		return true;
	}

	public override void ConsumeFuel (float fuelAmount)
	{
		Debug.LogError ("Blad, metoda nie pokyta");
	}

	public override float GetCurrentFuelAmount ()
	{
		Debug.LogError ("Blad, metoda nie pokyta");

		return -1;
	}

	public override void Refuel ()
	{
		Debug.LogError ("Blad, metoda nie pokyta");
	}
}

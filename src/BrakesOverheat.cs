/*
 * Tracks a brake heat level from 0 to 1 that rises with brake lever position and train speed,
 * cools in any step that adds no heat, and is published through TrainEvents. While heat is at or
 * above 0.99, each physics step burns the brakes of every player vehicle in the squad and
 * publishes their average burn as total damage. That damage then slows further heat gain. A
 * brake-fix event resets heat and damage and repairs each player vehicle, while a player train
 * spawn only re-averages existing burn.
 */
using UnityEngine;

public class BrakesOverheat : MonoBehaviour {

	private TrainEngine _engine;
	private TrainSquad _squad;

	/// <summary>
	/// Last value received from the service brake change event; heat gain scales directly with it.
	/// </summary>
	public float brakeState;
	
	public float brakesOverheatSpeed = 0.005f;
	public float brakesCoolingSpeed = 0.05f;
	
	public float heatIncreese;
	
	
	/// <summary>
	/// Heat level, clamped to at most 1 when heating; cooling subtracts without a lower clamp, so
	/// it can dip just below zero.
	/// </summary>
	public float brakesOverheatProgress;

	public float totalDamage = 0;

	private bool isPartialDamageChanged = false;
	
	// Use this for initialization
	void Start () {
		if(_engine == null)
		{
			_engine = gameObject.GetComponent<TrainEngine>();
		}
		
		if(_squad == null)
		{
			_squad = gameObject.GetComponent<TrainSquad>();
		}
		
		// Zeroes brakeState and runs one recalculation so a starting temperature is published,
		// provided the engine was found.
		BrakeChangeValue(0f);
	}
	
	void OnEnable()
	{
		HUDEvents.OnBrakeServiceValueChange += BrakeChangeValue;
		
		TrainEvents.OnBrakesFix += FixBrakes;
		TrainEvents.OnPlayerTrainSpawn += RecalculateTotalDamage;
	}
	
	void OnDisable()
	{
		HUDEvents.OnBrakeServiceValueChange -= BrakeChangeValue;
		
		TrainEvents.OnBrakesFix -= FixBrakes;
		TrainEvents.OnPlayerTrainSpawn -= RecalculateTotalDamage;
	}
	
	void FixedUpdate()
	{
		// Once heat reaches zero or below, stepping stops; only a new brake value through
		// BrakeChangeValue restarts it, and only if that single recalculation adds heat.
		if(brakesOverheatProgress <= 0)
		{
			return;
		}
		
		RecalculateBrakesOverheatProgress();

		if(brakesOverheatProgress >= 0.99f)
		{
			RecalculateTotalDamage();
		}
	}
	
	void RecalculateBrakesOverheatProgress()
	{
		if(_engine == null)
		{
			return;
		}
		
		// Example: brakeState 1, speed 20, no damage and a 0.02 s step give 1*0.005*1*20*0.02 =
		// 0.002 per step; full damage cuts the gain to 30%.
		heatIncreese = brakeState * brakesOverheatSpeed * (1 - totalDamage * 0.7f) * Mathf.Abs(_engine.currentSpeed) * Time.fixedDeltaTime;
		
		if(heatIncreese > 0)
		{
			brakesOverheatProgress = Mathf.Clamp((brakesOverheatProgress + heatIncreese), 0f, 1f);
		}
		else
		{
			// A released brake or a standing train cools at brakesCoolingSpeed per second, which
			// is 0.001 per 0.02 s step at the default.
			brakesOverheatProgress = brakesOverheatProgress - (brakesCoolingSpeed * Time.fixedDeltaTime);
		}
		Jalnovio.Singleton<TrainEvents>.Instance.BrakesTemperatureChanged(brakesOverheatProgress);
	}
	
	void RecalculateTotalDamage()
	{
		float tempTotalDamageValue = 0;
		int tempVechiclesCount = 0;
		float tempLocoMultiplier = 1f;

		if(_engine.currentDynamicBrakeForce > 0)
		{
			// Locos are burned only for their service share of braking: service force 30 and
			// dynamic force 10 give 30/40 = 0.75.
			tempLocoMultiplier = _engine.currentLocosServiceBrakeForce/(_engine.currentLocosServiceBrakeForce + _engine.currentDynamicBrakeForce);
		}

		for (int i = 0; i < _squad.onlyLocomotives.Count; i++) 
		{
			if(_squad.onlyLocomotives[i].GetPlayerVehicle != null)
			{
				tempVechiclesCount++;
				_squad.onlyLocomotives[i].GetPlayerVehicle.BurnBrakes(tempLocoMultiplier);
				tempTotalDamageValue += _squad.onlyLocomotives[i].GetPlayerVehicle.GetBrakesBurnProgress;
			}
		}

		for (int i = 0; i < _squad.onlyWaggons.Count; i++) 
		{
			if(_squad.onlyWaggons[i].GetPlayerVehicle != null)
			{
				tempVechiclesCount++;
				_squad.onlyWaggons[i].GetPlayerVehicle.BurnBrakes(1f);
				tempTotalDamageValue += _squad.onlyWaggons[i].GetPlayerVehicle.GetBrakesBurnProgress;
			}
		}

		// Plain mean over counted vehicles: burns of 0.2 and 0.6 give 0.4.
		totalDamage = tempTotalDamageValue / tempVechiclesCount;
			
		Jalnovio.Singleton<TrainEvents>.Instance.BrakesTotalDamageChanged(totalDamage);
	}

	/// <summary>
	/// Spawn handler that averages the burn already on the given squad's vehicles without burning
	/// them further.
	/// </summary>
	void RecalculateTotalDamage(TrainSquad squad)
	{
		float tempTotalDamageValue = 0;
		int tempVechiclesCount = 0;
		
		for(int i = 0; i < squad.vechicles.Count; i++)
		{
			if(squad.vechicles[i].GetPlayerVehicle != null)
			{
				tempVechiclesCount++;
				tempTotalDamageValue += squad.vechicles[i].GetPlayerVehicle.GetBrakesBurnProgress;
			}
		}
		
		totalDamage = tempTotalDamageValue / tempVechiclesCount;
		
		Jalnovio.Singleton<TrainEvents>.Instance.BrakesTotalDamageChanged(totalDamage);
	}
	
	void BrakeChangeValue(float value)
	{
		brakeState = value;
		
		RecalculateBrakesOverheatProgress();
	}
	void StopChangeValue()
	{
		RecalculateBrakesOverheatProgress();
	}
	
	/// <summary>
	/// Reaguje na wyzwolenie eventu TrainEvents.OnBrakesFix / przywraca do pełnej sprawności hamulce
	/// </summary>
	void FixBrakes()
	{
		// Both zeroes are published below so listeners drop their stale values.
		brakesOverheatProgress = 0;
		totalDamage = 0;
			
		for(int i = 0; i < _squad.vechicles.Count; i++)
		{
			if(_squad.vechicles[i].GetPlayerVehicle != null)
			{
				_squad.vechicles[i].GetPlayerVehicle.FixBrakes();
			}
		}
		
		Jalnovio.Singleton<TrainEvents>.Instance.BrakesTemperatureChanged(brakesOverheatProgress);
		Jalnovio.Singleton<TrainEvents>.Instance.BrakesTotalDamageChanged(totalDamage);
	}
	
}

/*
 * Tracks an engine heat level from 0 to 1 that grows each physics step while the train runs faster
 * than the squad's maxSpeed and falls while it runs slower, and publishes it through TrainEvents.
 * While heat is at or above 0.99, every step burns each player diesel loco's engine and publishes
 * their average burn as total damage. An engine-fix event resets heat and damage and repairs those
 * locos, while a player train spawn only re-averages existing burn.
 */
using UnityEngine;

public class EngineOverheat : MonoBehaviour {

	private TrainEngine _engine;
	private TrainSquad _squad;

	public float enginesOverheatSpeed = 1f;
	public float enginesCoolingSpeed = 0.00005f;
	
	public float deltaSpeed;
	public float enginesOverheatProgress;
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
	}
	
	void OnEnable()
	{
		TrainEvents.OnEngineFix += FixEngine;
		TrainEvents.OnPlayerTrainSpawn += RecalculateTotalDamage;
	}
	
	void OnDisable()
	{
		TrainEvents.OnEngineFix -= FixEngine;
		TrainEvents.OnPlayerTrainSpawn -= RecalculateTotalDamage;
	}
	
	void FixedUpdate()
	{
		RecalculateEnginesOverheatProgress();

		if(enginesOverheatProgress >= 0.99f)
		{
			RecalculateTotalDamage();
		}
	}
	
	void RecalculateEnginesOverheatProgress()
	{
		// Positive means over the limit and negative under it; direction of travel is ignored
		// because of the absolute speed.
		deltaSpeed = Mathf.Abs(_engine.currentSpeed) - _squad.maxSpeed;
		
		if(deltaSpeed > 0)
		{
			// Example: maxSpeed 40, speed 50 and a 0.02 s step give 10*0.02*(1/40) = 0.005 per
			// step.
			enginesOverheatProgress = Mathf.Clamp((enginesOverheatProgress + deltaSpeed * Time.fixedDeltaTime * (enginesOverheatSpeed / _squad.maxSpeed)), 0f, 1f);
		}
		else
		{
			// Cooling scales with how far below the limit the train runs: speed 30 with maxSpeed
			// 40 gives -10*0.02*(0.00005*40) = -0.0004 per step, and running exactly at the limit
			// changes nothing.
			enginesOverheatProgress = Mathf.Clamp(enginesOverheatProgress + deltaSpeed * Time.fixedDeltaTime * (enginesCoolingSpeed * _squad.maxSpeed), 0f, 1f);
		}

		Jalnovio.Singleton<TrainEvents>.Instance.EngineTemperatureChanged(enginesOverheatProgress);
	}

	void RecalculateTotalDamage()
	{
		float tempTotalDamageValue = 0;
		int tempVechiclesCount = 0;
		
		for (int i = 0; i < _squad.onlyLocomotives.Count; i++) 
		{
			if(_squad.onlyLocomotives[i].GetPlayerDieselLoco != null)
			{
				tempVechiclesCount++;
				_squad.onlyLocomotives[i].GetPlayerDieselLoco.BurnEngine();
				tempTotalDamageValue += _squad.onlyLocomotives[i].GetPlayerDieselLoco.GetEngineBurnProgress;
			}
		}
		
		// Average over diesel locos only; a squad without one has no damage.
		totalDamage = tempVechiclesCount > 0 ? tempTotalDamageValue / tempVechiclesCount : 0;
		
		Jalnovio.Singleton<TrainEvents>.Instance.EngineTotalDamageChanged(totalDamage);
	}
	
	void RecalculateTotalDamage(TrainSquad squad)
	{
		float tempTotalDamageValue = 0;
		int tempVechiclesCount = 0;
		
		for(int i = 0; i < squad.onlyLocomotives.Count; i++)
		{
			if(squad.onlyLocomotives[i].GetPlayerDieselLoco != null)
			{
				tempVechiclesCount++;
				tempTotalDamageValue += squad.onlyLocomotives[i].GetPlayerDieselLoco.GetEngineBurnProgress;
			}
		}
		
		totalDamage = tempVechiclesCount > 0 ? tempTotalDamageValue / tempVechiclesCount : 0;
		
		Jalnovio.Singleton<TrainEvents>.Instance.EngineTotalDamageChanged(totalDamage);
	}
	
	/// <summary>
	/// Handles the engine-fix event and publishes the zeroed values so listeners update.
	/// </summary>
	void FixEngine()
	{
		enginesOverheatProgress = 0;
		totalDamage = 0;

		for(int i = 0; i < _squad.onlyLocomotives.Count; i++)
		{
			if(_squad.onlyLocomotives[i].GetPlayerDieselLoco != null)
			{
				_squad.onlyLocomotives[i].GetPlayerDieselLoco.FixEngine();
			}
		}

		Jalnovio.Singleton<TrainEvents>.Instance.EngineTemperatureChanged(enginesOverheatProgress);
		Jalnovio.Singleton<TrainEvents>.Instance.EngineTotalDamageChanged(totalDamage);
	}
	
}

/*
 * Drives diesel exhaust particles from throttle changes. The shown throttle chases the requested
 * value at 0.2 per second upward and 0.08 downward, and the gap between them becomes an effort
 * value that thickens and darkens the first particle system's smoke. Running out of fuel stops
 * emission and updates until a refuel event restores them.
 */
using UnityEngine;
using System.Collections.Generic;


public class LocoDieselSmoke : MonoBehaviour 
{
	public List<ParticleSystem> smokeParticles;
	
	private float currentThrottleValue = 0;
	private float newThrottleValue = 0;
	public TrainEngine engine = null;
	
	/// <summary>
	/// A Unity module struct whose setters forward to the first particle system, so setting
	/// yMultiplier later changes that system.
	/// </summary>
	private ParticleSystem.VelocityOverLifetimeModule velocityModule;	
	
	private float smokeEmssionRate = 6f;
	private float smokeStartSpeed = 6f;
	private float smokeAlpha = 0.05f;

	public float velocityMul = 0.5f;

	bool canEmmit = true;

	private void Awake() 
	{
		for(int i = 0; i < smokeParticles.Count; i++)
		{
			smokeParticles[i].enableEmission = true;
		}

		engine = GetComponentInParent<TrainEngine>();
		
		if(smokeParticles != null && smokeParticles.Count > 0 && smokeParticles[0] != null)
		{
			velocityModule = smokeParticles[0].velocityOverLifetime;
			velocityModule.enabled = true;
		}
	}

	private void OnEnable()
	{
		HUDEvents.OnThrottleValueChange += ThrottleChange;
		TrainEvents.OnFuelEnd += FuelEnd;
		TrainEvents.OnRefuelTrain += RefuelTrain;
	}
	
	private void OnDisable()
	{
		HUDEvents.OnThrottleValueChange -= ThrottleChange;
		TrainEvents.OnFuelEnd -= FuelEnd;
		TrainEvents.OnRefuelTrain -= RefuelTrain;
	}

	private void FuelEnd()
	{
		canEmmit = false;
		for(int i = 0; i < smokeParticles.Count; i++)
		{
			smokeParticles[i].enableEmission = canEmmit;
		}
	}

	private void RefuelTrain()
	{
		canEmmit = true;
		for(int i = 0; i < smokeParticles.Count; i++)
		{
			smokeParticles[i].enableEmission = canEmmit;
		}
	}

	private void ThrottleChange(float value)
	{
		newThrottleValue = value;
	}	
	
	void Update()
	{
		if(!canEmmit)
		{
			return;
		}

		if(newThrottleValue > currentThrottleValue)
		{
	    	currentThrottleValue += 0.2f * Time.deltaTime;
	    
			if(currentThrottleValue > newThrottleValue)
			{
				currentThrottleValue = newThrottleValue;
			}
		}
		else if(newThrottleValue < currentThrottleValue)
		{
			currentThrottleValue -= 0.08f * Time.deltaTime;

			if(currentThrottleValue < newThrottleValue)
			{
				currentThrottleValue = newThrottleValue;
			}

		}
		
		// Example: requested 0.5 and current 0.4 give effort 0.8, emission 6+12*0.8 = 15.6, start
		// speed 8.4 and alpha 0.85; lowering the throttle gives effort -0.01, which hides the
		// smoke with alpha 0.
		float engineEffort = Mathf.Clamp((newThrottleValue - currentThrottleValue) * 8f, -0.01f, 1f);

	 	if(engineEffort >= 0 )
	 	{
		 	smokeAlpha = engineEffort + 0.05f;
	 	}
		else
		{
			smokeAlpha = 0;
		}
		
		if(smokeParticles != null && smokeParticles.Count > 0 && smokeParticles[0] != null)
		{
			smokeParticles[0].emissionRate = smokeEmssionRate + (12f * engineEffort);
			smokeParticles[0].startSpeed = smokeStartSpeed + (3f * engineEffort);
			smokeParticles[0].startColor = new Color(0, 0, 0, smokeAlpha);

			if(engine != null)
			{
				// Smoke drifts along Y in proportion to the signed train speed.
				velocityModule.yMultiplier = engine.currentSpeed * velocityMul;
			}
		}
	}
	

}

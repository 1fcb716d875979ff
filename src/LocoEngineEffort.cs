/*
 * Keeps a throttle value that chases the HUD's requested throttle at 0.2 per second upward and
 * 0.08 per second downward. It exposes engineEffort as eight times the remaining gap, clamped to
 * -0.01..1, so effort peaks just after the throttle opens and drops to zero once the value catches
 * up.
 */
using UnityEngine;

public class LocoEngineEffort : MonoBehaviour 
{

	
	public float currentThrottleValue = 0;
	public float newThrottleValue = 0;
	
	public float engineEffort = 0;

	private void OnEnable()
	{
	    HUDEvents.OnThrottleValueChange += ThrottleChange;
	}
	
	private void OnDisable()
	{
		HUDEvents.OnThrottleValueChange -= ThrottleChange;
	}
	
	private void ThrottleChange(float value)
	{
		newThrottleValue = value;
	}

	void Update()
	{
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
		
		engineEffort = Mathf.Clamp((newThrottleValue - currentThrottleValue) * 8f, -0.01f, 1f);
	}



}

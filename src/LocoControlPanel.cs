/*
 * Mirrors HUD lever and switch events onto a locomotive's 3D cab switches and turns its speed
 * needle to match the current train's speed. A panel with a compound brake listens only to the
 * compound lever; otherwise it listens to the service lever and, when present, the dynamic lever.
 * The engine that drives the needle is looked up lazily from the GameController's current squad.
 */
using UnityEngine;

public class LocoControlPanel : MonoBehaviour 
{
	public LocoSwitch throttle;
	public LocoSwitch direction;
	
	[Header("Brake")]
	public LocoSwitch trainBrake;
	public LocoSwitch locoBrake;
	public LocoSwitch dynamicBrake;
	public LocoSwitch compoundBrake;
	
	[Header("-----")]
	public GameObject locoControlPanelGameObject;
	public GameObject speedNeedle;

	public float speedNedleMPHToAngle;

	private TrainEngine engine;

	private void OnEnable()
	{
		HUDEvents.OnThrottleLeverMove += TrottleChange;
		HUDEvents.OnBrakeLocoLeverMove += LocoBrakeChange;
		
		if(direction != null)
		{
			HUDEvents.OnReverseSwitchClick += DirectionChange;
		}

		if(compoundBrake != null)
		{
			HUDEvents.OnCompoundBrakeLeverMove += CompoundBrakeChange;
		}
		else
		{
			HUDEvents.OnBrakeServiceLeverMove += TrainBrakeChange;
			if(dynamicBrake != null)
			{
				HUDEvents.OnBrakeDynamicLeverMove += DynamicBrakeChange;
			}
		}


	}
	
	private void OnDisable()
	{
		HUDEvents.OnThrottleLeverMove -= TrottleChange;
		HUDEvents.OnBrakeLocoLeverMove -= LocoBrakeChange;
		
		
		if(direction != null)
		{
			HUDEvents.OnReverseSwitchClick -= DirectionChange;
		}

		// This branch must match the one in OnEnable exactly so every handler added there is
		// removed.
		if(compoundBrake != null)
		{
			HUDEvents.OnCompoundBrakeLeverMove -= CompoundBrakeChange;
		}
		else
		{
			HUDEvents.OnBrakeServiceLeverMove  -= TrainBrakeChange;
			if(dynamicBrake != null)
			{
				HUDEvents.OnBrakeDynamicLeverMove -= DynamicBrakeChange;
			}
		}

		
	}
	
	private void TrottleChange(float value)
	{
		if(throttle != null)
		{
			throttle.MoveSwitch(value);
		}
	}
	
	private void TrainBrakeChange(float value)
	{
		if(trainBrake != null)
		{
			trainBrake.MoveSwitch(value);
		}	
	}
	
	private void LocoBrakeChange(float value)
	{
		if(locoBrake != null)
		{
			locoBrake.MoveSwitch(value);
		}			
	}
	
	private void DynamicBrakeChange(float value)
	{
		if(dynamicBrake != null)
		{
			dynamicBrake.MoveSwitch(value);
		}		
	}	
	
	private void CompoundBrakeChange(float value)
	{
		if(compoundBrake != null)
		{
			compoundBrake.MoveSwitch(value);
		}
	}

	/// <summary>
	/// Forward moves the switch to 1 and reverse moves it to 0.
	/// </summary>
	private void DirectionChange(bool forward)
	{
		if(direction == null)
		{
			return;
		}

		if(forward)
		{
			direction.MoveSwitch(1);
		}
		else
		{
			direction.MoveSwitch(0);
		}
	}
	
	
	void Update () 
	{
		if(speedNeedle == null)
			return;

		if(engine != null)
		{
			// Only the Z angle changes: 30 mph with speedNedleMPHToAngle 4 gives 120 degrees, and
			// reverse gives the same angle because of Abs.
			speedNeedle.transform.localEulerAngles = new Vector3(speedNeedle.transform.localEulerAngles.x, speedNeedle.transform.localEulerAngles.y, Mathf.Abs(engine.currentFloatSpeedMPH) * speedNedleMPHToAngle);
		}
		else
		{
			// The needle stays still on any frame without an engine, including the frame in which
			// the engine is found.
			if (Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad != null)
			{
				engine = Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetComponent<TrainEngine>();
			}
		}

	}
}

using UnityEngine;
using Jalnovio;

/// <summary>
/// The component class for the main train. More can be added later as necessary
/// </summary>
public class MGVehicleNavigator : MonoBehaviour, IRoadVehicle
{
	public static Vector3 vehiclePosition;
	public static Vector3 vehicleForward;
	public static Vector3 vehicleVelocity;
	public MGAiLane currentLane;

	private Rigidbody mRigidbody;
	public bool gameLoaded;
	
	public Transform debugDestination;
	private TrainLocomotivePseudoPhysic pseudoPhysic;
	private TrainEngine trainEngine;
	
	/// <summary>
	/// Static so the last GPS destination outlives this component and is re-applied on OnEnable,
	/// GameLoaded and RefreshGPS.
	/// </summary>
	static private GameObject dst = null;
	
	#region MonoBehaviour functions
	
	void Awake()
	{
		mRigidbody = GetComponent<Rigidbody>();
		vehiclePosition = transform.position;
		SetUpForward();
		if (mRigidbody != null)
		{
			vehicleVelocity = mRigidbody.velocity;
		}
	}

	#region GPS setup

	void OnEnable()
	{
		GameEvents.OnGPSToDestination += GPSToMissionDestination;
		GameEvents.OnGPSToPasMissionDestination += PasMissionChange;
		GameEvents.OnGPSToFreightMissionDestination += FreightMissionChange;
		GameEvents.OnDisplayFreightMission += FreightMissionChange;
		GameEvents.OnPasMissionElementChange += PasMissionChange;
		GameEvents.OnGameSceneLoaded += GameLoaded;
		GameEvents.OnDisableGPS += DisableGPS;

		// Restores guidance after re-enable, since events fired while disabled were missed.
		if(dst != null)
		{
			GPSToMissionDestination(dst);
		}
	}

	void OnDisable()
	{
		GameEvents.OnGPSToDestination -= GPSToMissionDestination;
		GameEvents.OnGPSToPasMissionDestination -= PasMissionChange;
		GameEvents.OnGPSToFreightMissionDestination -= FreightMissionChange;
		GameEvents.OnDisplayFreightMission -= FreightMissionChange;
		GameEvents.OnPasMissionElementChange -= PasMissionChange;
		GameEvents.OnGameSceneLoaded -= GameLoaded;
		GameEvents.OnDisableGPS -= DisableGPS;
	}

	/// <summary>
	/// calls select station gps every time the passenger mission changes.
	/// </summary>
	/// <param name="mission">Mission.</param>
	void PasMissionChange(PasMission mission)
	{
		if(mission != null && mission.currentMissionElement != null && mission.currentMissionElement.GetStationGO() != null)
		{
			// Prefers the active platform and falls back to the station object when there is none.
			dst = mission.currentMissionElement.GetActivePlatform();
			if(dst == null)
				dst = mission.currentMissionElement.GetStationGO();
			
			GPSToMissionDestination(dst);
		}else
		{
			DisableGPS();
		}
	}

	/// <summary>
	/// calls select station gps when the game loads (from quick trip or freight). 
	/// Used mainly to re-enable station gps after Explore Now Button has been clicked from Freight Play Mode trip.
	/// </summary>
	void GameLoaded()
	{
		if(dst != null)
		{
			GPSToMissionDestination(dst);
		}
	}

	/// <summary>
	/// calls select station gps every time the freight mission changes.
	/// </summary>
	/// <param name="mission">Mission.</param>
	void FreightMissionChange(MissionSlot mission)
	{
		if(mission != null)
		{
			switch(mission.missionState)
			{
			case MissionSlot.MissionState.Unselected:
				break;
				
			case  MissionSlot.MissionState.TrainEmpty:
				// An empty train is guided to its pickup track; a loaded one to its destination
				// track. Unselected keeps whatever dst already held.
				dst = TracksManager.Instance.GetTrackAtPoint(mission.missionPoint, mission.sourceTrackNo);
				break;
				
			case  MissionSlot.MissionState.TrainLoaded:
				dst = TracksManager.Instance.GetTrackAtPoint(mission.destination, mission.destinationTrackNo);
				break;
			}

			if(dst != null)
			{
				GPSToMissionDestination(dst);
				return;
			}
		}
		
		DisableGPS();
	}

	/// <summary>
	/// Refreshs the GPS destination if its active.
	/// </summary>
	public void RefreshGPS()
	{
		if(dst != null)
		{
			GPSToMissionDestination(dst);
		}
	}

	/// <summary>
	/// Sets the destination location for the mission's GPS
	/// </summary>
	/// <param name="destination"></param>
	private void GPSToMissionDestination (GameObject destination)
	{
		// The destination is stored even when streaming is not initialised yet, so a later refresh
		// can draw it.
		dst = destination;

		if(MGStreamManager.GetInstance().initState)
		{
			if(destination != null)
			{
				var navModeType = MGNavigation.GetCurrentDrawMode();
				// In map draw mode the start is shifted by the stream offset like the destination;
				// otherwise only the destination gets it.
				Vector3 mapOffset = navModeType == MGNavigation.NavigationDrawMode.MAP ? MGStreamManager.positionOffset : Vector3.zero;
				MGNavigation.FindAndDrawPath(transform.position + mapOffset, destination.transform.position + MGStreamManager.positionOffset, 150, navModeType, this);
			}else
			{
				DisableGPS();
			}
		}
	}

	private void DisableGPS()
	{
		dst = null;
		MGNavigation.Disable();
	}

	#endregion
	
	void Update ()
	{
		SetUpForward();
		MGNavigation.NavigationUpdate(this);
		// Position comes from the stream offset, not the transform; the transform is only used for
		// map visuals.
		vehiclePosition = MGStreamManager.positionOffset; //POSITION IS UPDATED FROM DEDICATED UPDATER .. SETTING ONTO THE TRANSFORM CAN CREATE BLUR EFFECT (use transforms only to visualize on the map) 
		if (mRigidbody != null)
		{
			vehicleVelocity = mRigidbody.velocity;
		}
		
		CheckDirections();

		// point the truck arrow indicator
		Shader.SetGlobalVector("_Truck_Dir", new Vector4(vehicleForward.x, vehicleForward.y, vehicleForward.z, 1.0f));
		// Truck position is always sent to the shader as the origin.
		Vector3 truckPos = Vector3.zero;
		Shader.SetGlobalVector("_Truck_Pos", new Vector4(truckPos.x, truckPos.y, truckPos.z, 1.0f));
	}

	void SetUpForward ()
	{
		if(pseudoPhysic == null)
		{
			pseudoPhysic = GetComponentInParent<TrainLocomotivePseudoPhysic>();
			
			if(pseudoPhysic == null)
			{
				pseudoPhysic = GetComponentInChildren<TrainLocomotivePseudoPhysic>();
			}
		}
		
		if(trainEngine == null)
		{
			trainEngine = GetComponentInParent<TrainEngine>();
			
			if(trainEngine == null)
			{
				trainEngine = GetComponentInChildren<TrainEngine>();
			}
		}

		if(pseudoPhysic != null && pseudoPhysic.AxleFront != null && pseudoPhysic.AxleBack != null && trainEngine != null)
		{
			// Forward is the back-to-front axle direction, flipped when the reverse switch is off,
			// so it follows the travel direction. Until both axles and the engine are found it
			// keeps its old value.
			vehicleForward = ((pseudoPhysic.AxleFront.transform.position - pseudoPhysic.AxleBack.transform.position).normalized) * (trainEngine.ReverseSwitchState ? 1 : -1); 
		}
	}

	private void CancelJob (bool withPenalty = false)
	{
		DisableNavigation();
	}
	
	private void DisableNavigation()
	{
		MGNavigation.Disable();
	}
	
	#endregion

	private void OnTrailerConnected()
	{
		MGNavigation.FindAndDrawPath(transform.position, 10);
	}

	#region IRoadVehicle implementation

	public float GetMaxSpeed()
	{
		// Fixed value; the train's real speed comes from GetSpeed.
		return 10;
	}
	
	public float GetSpeed()
	{
		if(trainEngine != null)
		{
			return trainEngine.currentSpeed;
		}

		// Falls back to rigidbody speed when no TrainEngine is found.
		return vehicleVelocity.magnitude;
	}

	public float GetSteer()
	{
		return 0;
	}
	
	public bool IsWaiting()
	{
		return false;
	}

	public void RequestLaneChange()
	{
		
	}

	public Vector3 GetPosition()
	{
		return vehiclePosition;
	}

	public Vector3 GetForward()
	{
		return vehicleForward;
	}

	public Vector3 GetVelocity()
	{
		return vehicleVelocity;
	}

	public bool IsOvertakingVehicle()
	{
		return false;
	}

	public MGAiLane GetCurrentLane()
	{
		return currentLane;
	}

	public bool GetIsActive()
	{
		return true;
	}

	public bool IsPlayer()
	{
		return true;
	}

	#endregion

	/// <summary>
	/// Check if the vehicle is moving towards or away from next GPS waypoint,
	/// to determine if they are going in wrong direction
	/// </summary>
	private void CheckDirections()
	{
		if(MGNavigation.IsActive())
		{
			Vector3 vectorToTarget = MGNavigation.GetDirectionToNextPoint();
			
			// A zero forward cannot be normalised, so no wrong-direction warning is raised then.
			if(vehicleForward.sqrMagnitude > 0)
			{
				// A negative dot product means the next waypoint lies more than 90 degrees from
				// the heading.
				GameEvents.Instance.WrongDirection(Vector3.Dot(vehicleForward.normalized, vectorToTarget) < 0);
			}
			else
			{
				GameEvents.Instance.WrongDirection(false);
			}
		}
		else
		{
			GameEvents.Instance.WrongDirection(false);
		}
	}
}

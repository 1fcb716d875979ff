/*
 * Lane of the AI road and rail network, driven along its linearSpline. Links to other lanes are
 * stored as int indices and turned into references by IndexesToReferences through MGRoadManager's
 * lists. SetNextPoint is the per-car step: it moves the car's waypoint ahead, sets AccessLength
 * (the TF up to which cars may drive), stops cars short of it and hands them to a connected lane
 * at the end. Cars inside the minTfToBlock–minTfToUnlock section are listed on mVehOnCrossroad,
 * which stops cars on lanes that list this one in primaryLanes. ManagedUpdate prunes that list and
 * breaks waiting cycles between lanes.
 */
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;

public class MGAiLane : MonoBehaviour {
    // Overrides the lane's speed limit over a range of the lane spline
	[System.Serializable]
	public class SpeedLimitOverride {
		public float startTF;
		public float endTF;
		public float speedLimit;

		public SpeedLimitOverride (float startTF, float endTF, float speedLimit) {
			this.startTF = startTF;		// Start of the speedLimit override as a T coordinate
			this.endTF = endTF;			// End of the speedLimit override as a T coordinate
			this.speedLimit = speedLimit;
		}
	}

	public enum CrossroadDirection {straight, left, right};

	public List<SpeedLimitOverride>				speedLimitOverrides;

	public List<MGAiLane>						connectedLanes;
	public List<MGAiLane> 						navigationConnections;
    public List<int>                            navigationConnectionsInts; // Int version of the navigationConnections list used for serialization

    public CrossroadDirection					crossroadDirection;
    public List<int>                            connectedLanesInts; // Int version of the connectedLanes list used for serialization

    // USEFUL FOR TRAINS / RAILWAY
    public RailwaySwitchConnection StartConnection; // If exist, assigned in IndexesToReferences in order to have a reference on RailwaySwitchConnection connections
    public RailwaySwitchConnection EndConnection; // If exist, assigned in IndexesToReferences in order to have a reference on RailwaySwitchConnection connections
    /// <summary>
    /// -1 means no switch connection; IndexesToReferences then leaves the reference alone, and
    /// AddRailwayLaneEndingsObstacles adds an ending obstacle at that end if the reference is also
    /// null.
    /// </summary>
    public int StartConnectionInt = -1;
    public int EndConnectionInt = -1;

    public bool isRailway = true;
	public List<DisplayableInfotOnRailway> displayableInfos;

    public float speedLimit;
	public int laneIndex;
	public float navigationCostOffset;

	public CurvySpline spline;
	public MGLinearSpline linearSpline;
	/// <summary>
	/// TF along linearSpline up to which cars may drive; 1 means the whole lane. The setter also
	/// registers the lane with MGAiScheduler.
	/// </summary>
	private float				mAccessLength;

	public bool					isAiEnabled								= true;
	public bool					isNavigationEnabled						= true;
	public bool					slowDownBeforeCrossroad					= true;

	public MGAIRoadway			parentRoadway;
	/// <summary>
	/// Vehicles in the blocking section. Add and Remove change it under a lock, and ManagedUpdate
	/// prunes it under Monitor.TryEnter.
	/// </summary>
	public List<IRoadVehicle>	mVehOnCrossroad							= new List<IRoadVehicle>();
	private bool				mIsStateDetermined;
	private bool				mIsLeft;
	/// <summary>
	/// A single value per lane, set by whichever car last looked ahead past the lane's end and used
	/// when a car changes lane; -1 means none chosen.
	/// </summary>
	private int					nextLaneIndex							= -1;

	private MGAiLane			mLeftLane;
	private MGAiLane			mRightLane;

	/// <summary>
	/// While any of these lanes has a car in its blocking section and isn't locked by lights,
	/// SetNextPoint caps this lane's AccessLength at stoppingPointTf.
	/// </summary>
	public List<MGAiLane>		primaryLanes;
	public List<int>			primaryLanesInts;
	[Range(0f,1f)]
	public float				stoppingPointTf;
	public bool					hasThroughputLimit;
	[Range(0f,1f)]
	public float minTfToBlock		= 0.25f;			// At which point does a car start locking the lane
	[Range(0f,1f)]
	public float minTfToUnlock		= 0.75f;			// At which point does a car no longer lock the lane
	public float minTimeBetweenCars	= 8f;
	/// <summary>
	/// Scheduler time at which the last car entered this throughput-limited lane; starting at
	/// float.MinValue lets the first car through.
	/// </summary>
	private float				mTimeStamp = float.MinValue;
	/// <summary>
	/// mBypassLock is set by CheckAndResolveDeadlock; the next car allowed in takes it over as
	/// mBypassingCar and ignores AccessLength until it passes minTfToUnlock or leaves the lane.
	/// </summary>
	private MGAiCar				mBypassingCar;
	private bool				mBypassLock;
	private float				mDeadlockTimer;
	private List<MGAiCar>		mCarsOnLane								= new List<MGAiCar>();

	public MGAiLane GetRandomConnectedLane () {
		if (connectedLanes == null || connectedLanes.Count == 0) {
			return null;
		}
		int laneIndex = Random.Range(0, connectedLanes.Count);
		// Only one step is taken. With 3 lanes, a roll of 2 landing on a left turn becomes (2+1)%3
		// = 0.
		if (connectedLanes[laneIndex].crossroadDirection == CrossroadDirection.left) {
			laneIndex = (laneIndex + 1) % connectedLanes.Count; // If the lane is a left turn, then select the next lane
		}
		return connectedLanes[laneIndex];
	}

	public void SetCrossroadDirection(CrossroadDirection sourceCrossroadDirection)
	{
		UndoRecorder.Record(this);
		crossroadDirection = sourceCrossroadDirection;
		UndoRecorder.DirtMe(this);
	}

    public void SetIsRailway(bool value)
    {
        UndoRecorder.Record(this);
        isRailway = value;
        UndoRecorder.DirtMe(this);
    }

    public void AddDisplayable(DisplayableInfotOnRailway dispInfo)
    {
        // Equal entries are skipped. displayableInfos must already be non-null here;
        // ClearDispayable creates it.
        if (!displayableInfos.Contains(dispInfo))
        {
            UndoRecorder.Record(this);
            displayableInfos.Add(dispInfo);
            UndoRecorder.DirtMe(this);
        }
    }

    public void ClearDispayable()
    {
        UndoRecorder.Record(this);
        if (displayableInfos == null)
        {
            displayableInfos = new List<DisplayableInfotOnRailway>();
        }
        else
        {
            displayableInfos.Clear();
        }
        UndoRecorder.DirtMe(this);
    }



    public void IndexesToReferences()
    {
        // Nothing is resolved unless both lists in MGRoadManager exist.
        if (MGRoadManager.GetInstance().allAvailableLanes == null || MGRoadManager.GetInstance().allRailwaySwitchConnections == null)
            return;

        UndoRecorder.Record(this);
        if (connectedLanes == null)
        {
            connectedLanes = new List<MGAiLane>();
        }
        connectedLanes.Clear();
        for (int it = 0; it < connectedLanesInts.Count; it++)
        {
            // Indices are not range-checked here, unlike navigationConnectionsInts below, so a
            // stale index throws.
            connectedLanes.Add(MGRoadManager.GetInstance().allAvailableLanes[connectedLanesInts[it]]);
        }

        if(primaryLanes==null)
            primaryLanes = new List<MGAiLane>();
        // With no primaryLanesInts, the existing primaryLanes entries are kept.
        if (primaryLanesInts != null)
        {
            primaryLanes.Clear();
            for (int it = 0; it < primaryLanesInts.Count; it++)
            {
                primaryLanes.Add(MGRoadManager.GetInstance().allAvailableLanes[primaryLanesInts[it]]);
            }
        }

        if (StartConnectionInt > -1)
        {
            StartConnection = MGRoadManager.GetInstance().allRailwaySwitchConnections[StartConnectionInt];
        }
        if (EndConnectionInt > -1)
        {
            EndConnection = MGRoadManager.GetInstance().allRailwaySwitchConnections[EndConnectionInt];
        }

        // navigationConnections must be non-null; out-of-range indices are dropped without notice.
        navigationConnections.Clear();
        for (int it = 0; it < navigationConnectionsInts.Count; it++)
        {
            if (navigationConnectionsInts[it] >= 0 && navigationConnectionsInts[it] < MGRoadManager.GetInstance().allAvailableLanes.Count)
            {
                navigationConnections.Add(MGRoadManager.GetInstance().allAvailableLanes[navigationConnectionsInts[it]]);
            }
        }
        UndoRecorder.DirtMe(this);
    }

    void AddRailwayLaneEndingsObstacles()
    {
        // A lane end with neither a switch index nor a reference gets a LaneEndingObstacle. For a
        // lane 120 long, the start obstacle has splinePosition 0, roadPosition 120 and a reverted
        // direction; the end obstacle has splinePosition 120 and roadPosition 0.
        if(StartConnectionInt == -1 && StartConnection == null)
        {
            DisplayableInfotOnRailway startEnding = new DisplayableInfotOnRailway();
            startEnding.info = new RailwayLaneController.TransformInfo();
            startEnding.info.splinePosition = 0.0f;
            startEnding.info.roadPosition = linearSpline.Length;
            startEnding.info.revertedSplineDirection = true;
            startEnding.parent = RailwayObstacle.LaneEndingObstacle;
            AddDisplayable(startEnding);
        }

        if (EndConnectionInt == -1 && EndConnection == null)
        {
            DisplayableInfotOnRailway endEnding = new DisplayableInfotOnRailway();
            endEnding.info = new RailwayLaneController.TransformInfo();
            endEnding.info.splinePosition = linearSpline.Length;
            endEnding.info.roadPosition = 0.0f;
            endEnding.info.revertedSplineDirection = false;
            endEnding.parent = RailwayObstacle.LaneEndingObstacle;
            AddDisplayable(endEnding);
        }
    }

    public void Awake()
    {
        isNavigationEnabled = true;

        AddRailwayLaneEndingsObstacles();

    }

	#region baked Accessors
	public float AccessLength {
		get {
			return mAccessLength;
		}
		// Values below 1 register the lane with MGAiScheduler. Otherwise it is unregistered only
		// when IsCarOnCrossroad is false, matching AddVehicleToCrossroad and
		// RemoveVehicleFromCrossroad.
		set {
			mAccessLength = value;
			if (AccessLength < 1f) {
				MGAiScheduler.LogAiLane(this);
			}
			else if (!IsCarOnCrossroad) {
				MGAiScheduler.LogOutAiLane(this);
			}

		}
	}
	
	#endregion

	public bool IsCarOnCrossroad {
		get {
			// Vehicles on a lane locked by lights don't count, so they stop no lane that lists
			// this one as primary.
			return mVehOnCrossroad.Count > 0 && !LockedByLights;
		}
	}

	public Vector3 Center {
		get {
			// Uses linearSpline when it has control points, taking its result as is; otherwise the
			// Curvy spline's local point goes through TransformPoint. With neither spline this
			// gives Vector3.zero. Beginning and End follow the same order.
			if (linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
				return linearSpline.InterpolateByDistance(linearSpline.Length * 0.5f);
			else
				return spline == null ? Vector3.zero : spline.transform.TransformPoint(spline.InterpolateByDistance(spline.Length * 0.5f));
		}
	}

	public Vector3 Beginning {
		get {
			if (linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
				return linearSpline.Interpolate(0f);
			else
				return spline == null ? Vector3.zero : spline.transform.TransformPoint(spline.Interpolate(0f));
		}
	}

	public Vector3 End {
		get {
			if (linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
				return linearSpline.Interpolate(1f);
			else
				return spline == null ? Vector3.zero : spline.transform.TransformPoint(spline.Interpolate(1f));
		}
	}

	public bool IsLeft {
		get {
			if (!mIsStateDetermined) {
				DetermineState();
			}
			return mIsLeft;
		}
	}

	public MGAiLane LeftLane {
		get {
			if (!mIsStateDetermined) {
				DetermineState();
			}
			return mLeftLane;
		}
	}

	public MGAiLane RightLane {
		get {
			if (!mIsStateDetermined) {
				DetermineState();
			}
			return mRightLane;
		}
	}

	public bool HasValidConnections {
		get {
			for (int i = 0; i < connectedLanes.Count; i++) {
				if (connectedLanes[i] != null && connectedLanes[i].isAiEnabled) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Computes IsLeft, LeftLane and RightLane once and caches them. laneRight is the mid-lane
	/// tangent turned 90° about up, and its dot product with the offset to each other lane's
	/// midpoint is the signed sideways distance, negative meaning left. Offsets of -3.5 and -7 make
	/// the -3.5 lane LeftLane. IsLeft stays true only when no lane lies on the left. An offset of
	/// exactly 0 counts as right. Lanes are looked up by position in parentRoadway.lanes, skipping
	/// the one equal to laneIndex.
	/// </summary>
	void DetermineState () {
		// A single-lane or unowned lane is never IsLeft and keeps null neighbours.
		if (parentRoadway == null || parentRoadway.laneCount < 2) {
			mIsLeft = false;
			mIsStateDetermined = true;
			return;
		}
		Vector3 laneRight = Quaternion.AngleAxis(90f, Vector3.up) * linearSpline.GetTangent(0.5f);
		Vector3 fromPoint = linearSpline.Interpolate(0.5f);

		mIsLeft = true;
		float nearestPos = float.MaxValue;
		float nearestNeg = float.MinValue;
		for (int i = 0; i < parentRoadway.laneCount; i++) {
			if (i == laneIndex) {
				continue;
			}

			// Compare against the center of the other lane
			Vector3 targetPos = parentRoadway.lanes[i].linearSpline.Interpolate(0.5f);
			float relativeAngle = Vector3.Dot(laneRight, targetPos - fromPoint);

			if (relativeAngle < 0f) {
				mIsLeft = false;
				if (relativeAngle > nearestNeg) {
					nearestNeg = relativeAngle;
					mLeftLane = parentRoadway.lanes[i];
				}
			} else if (relativeAngle < nearestPos) {
				nearestPos = relativeAngle;
				mRightLane = parentRoadway.lanes[i];
			}
		}
		mIsStateDetermined = true;
	}

	public float SpeedLimit (float distance) {
		return SpeedLimitByTF(linearSpline.DistanceToTF(distance));
	}

	public float SpeedLimitByTF (float tf) {
		// The first override whose range holds tf wins. Both bounds are strict, so tf exactly at
		// startTF or endTF uses the base limit. For example, 50 becomes about 13.9.
		for (int i = 0; i < speedLimitOverrides.Count; i++) {
			SpeedLimitOverride ov = speedLimitOverrides[i];
			if (tf < ov.endTF && tf > ov.startTF) {
				return ov.speedLimit * 0.2777778f;	// convert kph to m/s
			}
		}
		return speedLimit * 0.2777778f;				// convert kph to m/s
	}

	public bool LockedByLights {
		get;
		set;
	}

	public List<MGAiCar> CarsOnLane {
		get {
			return mCarsOnLane;
		}
	}


	public void AddVehicleToCrossroad(IRoadVehicle veh) {
		// Duplicates are ignored. Each new vehicle registers the lane with MGAiScheduler so its
		// ManagedUpdate can prune the list.
		lock (mVehOnCrossroad) {
			if (!mVehOnCrossroad.Contains(veh)) {
				mVehOnCrossroad.Add(veh);
				MGAiScheduler.LogAiLane(this);
			}
		}
	}

	public void RemoveVehicleFromCrossroad(IRoadVehicle veh) {
		lock (mVehOnCrossroad) {
			mVehOnCrossroad.Remove(veh);
		}
		// The lane unregisters only when no counted vehicle remains, or when it is locked by
		// lights.
		if (!IsCarOnCrossroad) {
			MGAiScheduler.LogOutAiLane(this);
		}
	}

	public virtual void SetNextPoint(MGAiCar aiCar, float deltaTime) {
		if (linearSpline == null) {
			return;
		}
		float thisLaneDist = aiCar.CurrentLaneDistance;

		// Lookahead distance, never below minWaypointDistance. At speed 20, an overtaking car gets
		// max(30, 14) = 30 and any other car gets 10.
		float distanceDelta = Mathf.Max(aiCar.minWaypointDistance, aiCar.IsOvertaking || aiCar.IsEndingOvertake ? Mathf.Max(1.5f * aiCar.GetSpeed(), 14f) : aiCar.Speed * 0.5f);
		float previousDist = thisLaneDist;

		// Kinematic cars not overtaking move their target a fixed 4 per call; others move by the
		// lookahead. The result is stored back as CurrentLaneDistance, so the car's target
		// distance moves forward each call.
		thisLaneDist += aiCar.IsKinematic && !aiCar.IsOvertaking && !aiCar.IsEndingOvertake ? 4f : Mathf.Max(distanceDelta, aiCar.minWaypointDistance);

		float splineTF = linearSpline.DistanceToTF(thisLaneDist);

		aiCar.CurrentSpeedLimit = SpeedLimit(thisLaneDist);
		
		// Membership is decided from the target point, so a car enters the blocking section before
		// its body does.
		if (splineTF > minTfToBlock && splineTF < minTfToUnlock) {
			AddVehicleToCrossroad(aiCar);
		}
		else {
			RemoveVehicleFromCrossroad(aiCar);

			if (splineTF > minTfToUnlock) {
				if (mBypassingCar == aiCar) {
					mBypassingCar = null;
				}
			}
		}

		// AccessLength is rebuilt on every call: 1 when any connected lane is usable, otherwise
		// the TF 20 before the end (on a 100-long lane, DistanceToTF(80)). Then lights and busy
		// primary lanes can lower it to stoppingPointTf.
		AccessLength = HasValidConnections ? 1f : linearSpline.DistanceToTF(linearSpline.Length - 20f);
		if (LockedByLights) {
			AccessLength = stoppingPointTf;
		}

		if (primaryLanes != null && primaryLanes.Count > 0) {
			for (int i = 0; i < primaryLanes.Count; i++) {
				if (primaryLanes[i] != null && primaryLanes[i].IsCarOnCrossroad && !primaryLanes[i].LockedByLights) {
					AccessLength = stoppingPointTf;
					break;
				}
			}
		}


		Vector3 prevDest			= linearSpline.Interpolate(AccessLength);				// the first part of the next path to tell how fast we should go
		// Signed distance of the car past the stop point along its own forward axis; positive
		// means it has already gone beyond it.
		float pastStopDistance			= Vector3.Dot(aiCar.GetPosition() - prevDest, aiCar.GetForward());

		if (thisLaneDist < linearSpline.Length) {

			// A car may go on if its target is within access, if it is already more than
			// minWaypointDistance past the stop point (so it isn't pulled back), or if it holds
			// the bypass.
			if (splineTF <= AccessLength || pastStopDistance > aiCar.minWaypointDistance || mBypassLock || aiCar == mBypassingCar) {

				// The first car to get through after a deadlock check takes over the bypass.
				if (mBypassLock) {
					mBypassingCar = aiCar;
					mBypassLock = false;
				}

				Vector3 destPoint			= aiCar.CurrentLane.linearSpline.InterpolateByDistance(thisLaneDist);
				Vector3 nextPoint;
				bool nextPointValid			= true;
				float nextDistance			= thisLaneDist + distanceDelta;
				if (nextDistance < aiCar.CurrentLane.linearSpline.Length) {
					nextPoint				= aiCar.CurrentLane.linearSpline.InterpolateByDistance(thisLaneDist + distanceDelta);
				} 
				else if (aiCar.CurrentLane.connectedLanes.Count > 0) {
					// The search starts at the integer scheduler time modulo the count (time 37.4
					// with 3 lanes gives 1). It steps forward, wrapping, past lanes that are null,
					// disabled or lacking usable connections, lanes that are busy under their
					// throughput limit, and for trailer cars lanes without a roadway or with a
					// bidirectional one. After 10 steps the current candidate is kept even if it
					// fails these tests. The choice is kept in nextLaneIndex for the later lane
					// change.
					nextLaneIndex			= (int)MGAiScheduler.GetTime() % connectedLanes.Count;
					int count				= 0;
					MGAiLane connectedLane	= connectedLanes[nextLaneIndex];
					while ((connectedLane == null || !connectedLane.isAiEnabled || !connectedLane.HasValidConnections || (aiCar.HasTrailer && (connectedLane.parentRoadway == null || connectedLane.parentRoadway.bidirectional)) || (connectedLane.hasThroughputLimit && ((MGAiScheduler.GetTime() - connectedLane.mTimeStamp) < minTimeBetweenCars))) && count < 10) {
						nextLaneIndex++;
						if (nextLaneIndex > connectedLanes.Count - 1) {
							nextLaneIndex = 0;
						}
						connectedLane = connectedLanes[nextLaneIndex];
						count++;
					}
					if (connectedLane != null) {
						MGLinearSpline connectedSpline		= connectedLane.linearSpline;

						if (connectedSpline == null) {
							nextPoint			= Vector3.zero;
							nextPointValid		= false;
						}
						else {
							// The part of the lookahead that runs past this lane's end is measured
							// from the start of the connected lane.
							float toNextDistance	= nextDistance - aiCar.CurrentLane.linearSpline.Length;
							float connectedTF		= connectedSpline.DistanceToTF(toNextDistance);
							nextPoint				= connectedSpline.InterpolateByDistance(toNextDistance);
							// The car is listed on this lane, not the connected one, when its next
							// point falls in the connected lane's blocking section.
							if (connectedTF > connectedLane.minTfToBlock && connectedTF < connectedLane.minTfToUnlock) {
								AddVehicleToCrossroad(aiCar);
							}
						}
					} else {
						nextPoint	= Vector3.zero;
						nextPointValid = false;
					}
				} else {
					nextPoint					= Vector3.zero;
					nextPointValid				= false;
				}

				// Both points move laneSeparation sideways. The lane with no lane to its left
				// (IsLeft) overtakes to the right, using a +90° turn about the car's up axis;
				// other lanes overtake to the left.
				if (aiCar.IsOvertaking) {
					if (parentRoadway != null) {
						Vector3 laneTangent		= linearSpline.GetTangent(splineTF);
						float side				= IsLeft ? 1 : -1;
						Quaternion offset		= Quaternion.AngleAxis(side * 90f, aiCar.GetUp());
						destPoint				+= offset * laneTangent * parentRoadway.laneSeparation;

						laneTangent				= linearSpline.GetTangentByDistance(thisLaneDist + distanceDelta);
						nextPoint				+= offset * laneTangent * parentRoadway.laneSeparation;
					}
					else {
						aiCar.IsOvertaking		= false;
						// No parent roadway - just drive on it
					}
				}

				aiCar.SetWaypoint(destPoint, nextPoint, nextPointValid);
				aiCar.LaneAccessDenied			= false;
			} else {
				// Access denied: a car more than 1.5 from the stop point is steered there with no
				// next point; a closer one is flagged LaneAccessDenied. Either way its stored
				// distance is clamped to the stop point.
				Vector3 prevCross			= linearSpline.Interpolate(AccessLength);
				if (Vector3.Distance(prevCross, aiCar.GetPosition()) > 1.5f) {
					thisLaneDist			= linearSpline.TFToDistance(AccessLength);
					aiCar.SetWaypoint(prevCross, Vector3.zero, false);
				}
				else {
					aiCar.LaneAccessDenied	= true;
					thisLaneDist			= linearSpline.TFToDistance(AccessLength);
				}
			}
			if (!mCarsOnLane.Contains(aiCar)) {
				mCarsOnLane.Add(aiCar);
			}
		}
		else {
			// Distance beyond the end, carried onto the next lane so the car keeps moving forward.
			float newNextDist				= thisLaneDist - linearSpline.Length;
			aiCar.CurrentLane.RemoveVehicleFromCrossroad(aiCar);
			if (connectedLanes.Count > 0) {
				// A lane picked during lookahead is used and cleared; otherwise the same search
				// runs here.
				if (nextLaneIndex > -1) {
					if (nextLaneIndex < connectedLanes.Count) {
						aiCar.CurrentLane		= connectedLanes[nextLaneIndex];
					} else {
						thisLaneDist			= previousDist;
					}
					nextLaneIndex				= -1;
				} else {
					int count					= 0;
					int nextIndex				= (int)MGAiScheduler.GetTime() % connectedLanes.Count;
					if (nextIndex < connectedLanes.Count) {
						MGAiLane connectedLane	= connectedLanes[nextIndex];
						while ((connectedLane == null || !connectedLane.isAiEnabled || !connectedLane.HasValidConnections || (aiCar.hasTrailer && (connectedLane.parentRoadway == null || connectedLane.parentRoadway.bidirectional)) || (connectedLane.hasThroughputLimit && ((MGAiScheduler.GetTime() - connectedLane.mTimeStamp) < minTimeBetweenCars))) && count < 10) {
							nextIndex++;
							if (nextIndex > connectedLanes.Count - 1) {
								nextIndex			= 0;
							}
							connectedLane			= connectedLanes[nextIndex];
							count++;
						}
						aiCar.CurrentLane			= connectedLane;
					}
					else {
						thisLaneDist				= previousDist;
					}
				}

				// Only an actual lane change stamps the throughput time, ends this lane's bypass
				// for the car and carries the overshoot over. Without one, the distance stays past
				// this lane's end.
				if (aiCar.CurrentLane != null && aiCar.CurrentLane != this) {
					if (aiCar.CurrentLane.hasThroughputLimit) {
						aiCar.CurrentLane.mTimeStamp = MGAiScheduler.GetTime();
					}
					if (mBypassingCar == aiCar) {
						mBypassingCar			= null;
					}
					thisLaneDist				= newNextDist;
				}
				mCarsOnLane.Remove(aiCar);
			}
		}
		aiCar.PreviousLaneDist					= previousDist;
		aiCar.CurrentLaneDistance				= thisLaneDist;
	}

	public void LogOutCar(MGAiCar aiCar) {
		mCarsOnLane.Remove(aiCar);
	}

	/// <summary>
	/// Resets the deadlock timer and follows blocked primary lanes, up to depth 8, looking for the
	/// lane that started the check. If A lists B and B lists A, A.Check(A) calls B.Check(A, 1),
	/// which finds A and sets B.mBypassLock, so B's next car drives through. Nothing happens while
	/// a bypass is pending or the lane is locked by lights.
	/// </summary>
	void CheckAndResolveDeadlock (MGAiLane callingLane, int recurrencyDepth = 0) {
		mDeadlockTimer = 0;
		if (recurrencyDepth > 8) {
			return;
		}
		if (!mBypassLock && AccessLength < 1 && !LockedByLights) {
			for (int j = 0; j < primaryLanes.Count; j++) {
				MGAiLane primaryLane	= primaryLanes[j];
				if (primaryLane != null) {
					if (primaryLane == callingLane) {
						mBypassLock	= true;
						return;
					} else if (primaryLane.AccessLength < 1) {
						primaryLane.CheckAndResolveDeadlock(callingLane, recurrencyDepth + 1);
					}
				}
			}
		}
	}

	void Start() {
		// Setting AccessLength through the property also unregisters an idle lane from
		// MGAiScheduler. linearSpline must be assigned here.
		AccessLength						= 1;
		if (linearSpline.mControlPoints.Count > 0) {
			if (isAiEnabled && HasValidConnections && !hasThroughputLimit) {
				// Only lanes longer than 10 on a roadway, or longer than 45, can spawn cars; short
				// connector pieces don't.
				if ((linearSpline.Length > 10 && parentRoadway != null) || linearSpline.Length > 45) {
					MGAiSpawnZone.LogLane(this);
				}
			}
			if (isNavigationEnabled) {
				MGNavigation.LogLane(this);
			}
		}
	}

	public void ManagedUpdate (float deltaTime) {
		if (AccessLength < 1) {
			// A lane held shut for more than 6 seconds of accumulated deltaTime triggers a
			// deadlock check, which resets the timer.
			mDeadlockTimer							+= deltaTime;
			if (mDeadlockTimer > 6f) {
				CheckAndResolveDeadlock(this);
			}
		}
		else {
			mDeadlockTimer							= 0;
		}
		// TryEnter skips the pruning for this frame, rather than waiting, when the list is already
		// locked.
		if (System.Threading.Monitor.TryEnter(mVehOnCrossroad)) {
			try {
				// Going backwards keeps RemoveAt from skipping items. Vehicles that are null,
				// inactive or now on another lane are dropped.
				for (int i = mVehOnCrossroad.Count - 1; i > -1; i--) {
					IRoadVehicle veh					= mVehOnCrossroad[i];
					if (veh == null || veh.GetCurrentLane() != this || !veh.GetIsActive()) {
						mVehOnCrossroad.RemoveAt(i);
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(mVehOnCrossroad);
			}
		}
	}

	/// <summary>
	/// Returns whichever end of this lane is closest to either end of the given lane. On ties
	/// Beginning wins. If End-to-Beginning is 0.2 and all other distances are larger, the result is
	/// End.
	/// </summary>
	public Vector3 GetConnectedEnd (MGAiLane lane) {
		float beginToBegin = Vector3.Distance(Beginning, lane.Beginning);
		float beginToEnd = Vector3.Distance(Beginning, lane.End);
		float endToBegin = Vector3.Distance(End, lane.Beginning);
		float endToEnd = Vector3.Distance(End, lane.End);
		float nearest = Mathf.Min(beginToBegin, beginToEnd, endToBegin, endToEnd);
		if (nearest == beginToBegin || nearest == beginToEnd) {
			return Beginning;
		}
		else {
			return End;
		}
	}
}

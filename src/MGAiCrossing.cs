/*
 * Cycles an intersection's traffic-light groups on timers and checks whether the vehicle tracked
 * by MGVehicleNavigator drives through on red. Start initialises every light, passing true only
 * for lights of the first group, and registers the crossing with MGAiScheduler, as OnEnable also
 * does; OnDisable unregisters it. While that vehicle is 1000 or more away, ManagedUpdate only
 * hides the lights. Closer in, it advances the light timer, notes the state of the light the
 * vehicle faces when it enters the size rectangle, and reports RED_LIGHT to MGPoliceCar when it
 * leaves after entering on red.
 */
using System.Collections.Generic;
using UnityEngine;

public class MGAiCrossing : MonoBehaviour {
	[System.Serializable]
	public class TrafficLightGroup {
		public MGLights[]		lights;
		public float			lightChangeTime;
	}

	public bool						changeLines;
	public List<MGAiRoad>			connectedRoads;
	public List<MGAiCrossing>		connectedCrossroads;
	public bool						useTrafficLights;
	public TrafficLightGroup[] trafficLightQueue;
	public Vector2					size;
	public Transform				debugStart;
	public Transform				debugEnd;
	public int						iterations	= 20;
	public float					bakeAngle	= 5f;
	public float					laneConnectionRadius = 1f;
	public float speedLimit = 20;

	private int						mCurrentLightIndex;
	private float					mCurrentLightChangeTime;
	private float					mCurrentLightChangeTimer;
	private GameObject				mLightParentObject;
	private bool					mContainsTruck;
	private bool					mEnteredOnRed;
	private Vector3					lightForward;

	void Start () {
		if (useTrafficLights) {
			for (int i = 0; i < trafficLightQueue.Length; i++) {
				for (int j = 0; j < trafficLightQueue[i].lights.Length; j++) {
					if (trafficLightQueue[i].lights[j] != null) {
						// The lights hang under one object, shown only while the player is within 1000.
						mLightParentObject = trafficLightQueue[i].lights[j].transform.parent.gameObject;
						trafficLightQueue[i].lights[j].Init(i == 0);
					}
				}
			}
			MGAiScheduler.LogAiCrossroad(this);
		}
	}

	/// <summary>
	/// Gives each light of the outgoing group one ChangeLight call, advances the index with
	/// wrap-around (with 3 groups, index 2 becomes 0), then gives each light of the incoming group
	/// one call and restarts the timer.
	/// </summary>
	void ChangeTrafficLights () {
		if (trafficLightQueue.Length == 0) {
			return;
		}
		for (int i = 0; i < trafficLightQueue[mCurrentLightIndex].lights.Length; i++) {
			if (trafficLightQueue[mCurrentLightIndex].lights[i] != null) {
				trafficLightQueue[mCurrentLightIndex].lights[i].ChangeLight();
			}
		}

		mCurrentLightIndex++;
		if (mCurrentLightIndex == trafficLightQueue.Length) {
			mCurrentLightIndex = 0;
		}

		mCurrentLightChangeTime = trafficLightQueue[mCurrentLightIndex].lightChangeTime;
		mCurrentLightChangeTimer = 0;

		for (int i = 0; i < trafficLightQueue[mCurrentLightIndex].lights.Length; i++) {
			if (trafficLightQueue[mCurrentLightIndex].lights[i] != null) {
				trafficLightQueue[mCurrentLightIndex].lights[i].ChangeLight();
			}
		}
	}

	public void ManagedUpdate () {
		if (useTrafficLights) {
			Vector2 relVec = VectorUtils.xz(transform.InverseTransformPoint(MGVehicleNavigator.vehiclePosition));
			if (relVec.magnitude < 1000) {
				if (!mLightParentObject.activeSelf) {
						mLightParentObject.SetActive(true);
				}
				// The timer only runs while the vehicle is within range, so crossings far away
				// keep their current phase.
				mCurrentLightChangeTimer += Time.deltaTime;
				if (mCurrentLightChangeTimer > trafficLightQueue[mCurrentLightIndex].lightChangeTime) {
					ChangeTrafficLights();
				}
				Vector2 halfSize =  size * 0.5f;
				// The inside test uses the crossing's local x/z plane, against a rectangle of the
				// given size centred on the transform.
				bool isinside = relVec.x > -halfSize.x && relVec.x < halfSize.x && relVec.y > -halfSize.y && relVec.y < halfSize.y;

				// mContainsTruck makes the light lookup happen once per entry, and the angle check
				// at most once per exit.
				if (!mContainsTruck) {
					if (isinside) {
						mContainsTruck = true;
						// The smallest dot product picks the light
						// that faces most directly against the player's heading, meaning the one
						// the player drives toward.
						float minDot = float.MaxValue;
						MGLights lightToReference = null;
						for (int i = 0; i < trafficLightQueue.Length; i++) {
							TrafficLightGroup group = trafficLightQueue[i];
							for (int k = 0; k < group.lights.Length; k++) {
								if (group.lights[k] == null) {
									continue;
								}
								float dot = Vector3.Dot(group.lights[k].transform.forward, MGVehicleNavigator.vehicleForward);
								if (dot < minDot) {
									minDot = dot;
									lightToReference = group.lights[k];
									lightForward = lightToReference.transform.forward;
								}
							}
						}
						if (!lightToReference.isGreen) {
							mEnteredOnRed = true;
						}
						else{
							mEnteredOnRed = false;
						}

					}
				}
				else if (!isinside) {
					mContainsTruck = false;
					if (mEnteredOnRed) {
						// Example: a light facing (0,0,-1) toward a vehicle heading +z. Driving
						// straight on gives angle 180 and is reported; turning to -x gives cross.y
						// -1 and is reported; turning to +x gives cross.y +1 and angle 90, so it
						// is not.
						float cross = Vector3.Cross(MGVehicleNavigator.vehicleForward, lightForward).y;
						float angle = Vector3.Angle(MGVehicleNavigator.vehicleForward, lightForward);
						if (angle > 165 || cross < 0) {
							MGPoliceCar.ReportViolation(null, MGPoliceCar.ViolationType.RED_LIGHT);
						}
						
					}
				}
			}
			else {
				if (mLightParentObject.activeSelf) {
					mLightParentObject.SetActive(false);
				}
			}
		}
	}

	void OnEnable () {
		if(useTrafficLights) {
		    MGAiScheduler.LogAiCrossroad(this);
		}
	}

	void OnDisable () {
		if(useTrafficLights) {
		    MGAiScheduler.LogOutAiCrossroad(this);
		}
	}
}

/*
 * Drives an AI road vehicle along lane waypoints. Steering uses proportional, integral and
 * derivative terms on the sideways offset of the waypoint. Throttle and brake are gated by speed
 * caps, obstacle raycasts, a predicted crossing with the player and on-track collisions, and the
 * car overtakes and changes lanes on one-way multi-lane roadways. MainThreadUpdate and
 * MainThreadFixedUpdate copy the rigidbody pose into cached fields, run raycasts, swap between
 * rigidbody physics and the kinematic controller by camera distance, and set mIsDataUpdated.
 * AiUpdate consumes that flag, rebuilds local coordinates, computes inputs and lane decisions, and
 * pushes the inputs to the kinematic controller. SetActive(true) must run first, because it
 * fetches the rigidbody and controller and creates the audio source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MGAiCar : MonoBehaviour, IRoadVehicle {
    /// <summary>
    /// Running sum of the steering error (angleSin) times the elapsed time. SetActive clears it on
    /// activation.
    /// </summary>
    private float mErrorIntegral = 0f;
    /// <summary>
    /// Weight on mErrorIntegral. With the default 0, steering uses only the proportional and
    /// derivative terms.
    /// </summary>
    public float integralWeight = 0;
    /// <summary>
    /// Full width, in degrees, of the cone ahead within which the next waypoint must lie for the
    /// car to get throttle. SetSteeringValues recomputes it from speed each step.
    /// </summary>
    public float mFrontAngle = 0f;
    private float mBackAngle = 0f;
    /// <summary>
    /// Throttle and brake are set to 0 or 1, and throttle may also be scaled down near a final
    /// waypoint. Steer moves gradually toward its target. ApplyInput forwards all three to the
    /// kinematic controller.
    /// </summary>
    private float mThrottleInput = 0f;
    private float mBrakeInput = 0f;
    private float mSteerInput = 0f;
    /// <summary>
    /// Refreshed in MainThreadUpdate from the rigidbody velocity magnitude in physics mode, or from
    /// the kinematic controller otherwise.
    /// </summary>
    public float mSpeed;
    [Header("Steering")]
    public float minWaypointDistance = 3.75f;
    /// <summary>
    /// The front cone runs from maxFrontAngle at or below minTurnSpeed down to minFrontAngle at or
    /// above maxTurnSpeed.
    /// </summary>
    public float minFrontAngle = 20f;
    public float maxFrontAngle = 260f;
    public float minBackAngle = 60f;
    public float maxTurnSpeed = 7f;
    public float minTurnSpeed = 2f;
    /// <summary>
    /// Steer changes by at most deltaTime / maxSteerChangeTime * 2 per step. With the default 0.75,
    /// a swing from 0 to 1 therefore takes 0.375 s.
    /// </summary>
    public float maxSteerChangeTime = 0.75f;
    /// <summary>
    /// Both factors multiply GetMaxSpeed() to give the distances, in units, at which the car eases
    /// off and then stops before a final waypoint.
    /// </summary>
    public float slowDownDistanceFactor = 1f;
    public float stopDistanceFactor = 0.5f;
    public float maxReverseDistance = 50f;

    [Header("Steering Sensitivity")]
    public float minSteerDecayFactor = 0.5f;
    public float maxSteerDecayFactor = 2f;
    public float minSteerSensitivitySpeed = 5f;
    public float maxSteerSensitivitySpeed = 15f;
    /// <summary>
    /// Weights of the three steering terms. The steer target is proportional * angleSin + integral
    /// * mErrorIntegral + derivative * error rate.
    /// </summary>
    public float proportionalWeight = 1f;
    public float derivativeWeight;

    /// <summary>
    /// Current and following waypoint, set by SetWaypoint.
    /// </summary>
    private Vector3 mWaypointPosition;
    private Vector3 mNextWaypointPosition;
    private bool mHasNextWaypoint;

    private float mTargetSpeed = 5f;
    /// <summary>
    /// While true, SetSteeringValues brakes to a stop. Only SetWaypoint clears it.
    /// </summary>
    private bool mIsWaypointReached = true;
    private float mPrevError = 0f;
    private int mSampleCount = 0;

    [HideInInspector]
    public bool isProtected;
    public bool cityOnly = false;
    /// <summary>
    /// The ray fan widens from minRaycastAngle to maxRaycastAngle as |steer| rises, and turns
    /// sideways by maxRaycastOffset * steer degrees.
    /// </summary>
    [Range(0f, 180f)]
    public float maxRaycastAngle = 102;
    [Range(0f, 180f)]
    public float minRaycastAngle = 50;
    /// <summary>
    /// Ray length rises quadratically with speed, from minRaycastDistance at minRaycastSpeed to
    /// maxRaycastDistance at maxRaycastSpeed.
    /// </summary>
    public float maxRaycastDistance = 8;
    public float minRaycastDistance = 3;
    public float minRaycastSpeed = 4;
    public float maxRaycastSpeed = 20;
    [Range(0f, 180f)]
    public float maxRaycastOffset = 46;
    public int raycastCount = 5;
    [Header("Raycast")]
    public LayerMask raycastLayerMask = 0;

	/// <summary>
	/// Arc centre in the car's local axes (x right, y up, z forward). Each ray starts
	/// raycastArcRadius along its own direction from this centre.
	/// </summary>
	public Vector3 raycastArcCenter;
	public float raycastArcRadius;
    [System.Serializable]
    public class RaycastPoint {
        public Vector3 position = new Vector3();
        public Vector3 direction = new Vector3();
    };
    public RaycastPoint revRaycast;
    public RaycastPoint[] overtakeRaycastPoints;

    private float mRaycastAngle;
    private float mRaycastOffset;
    private float mRaycastDistance;

    [Header("Sound")]
    public AudioSource audioSourcePrefab = null;
    /// <summary>
    /// Instantiated once, on the first activation, and parented to the car.
    /// </summary>
    private AudioSource mAudioSource = null;

    [Header("Overtaking")]
    public float minLaneDistanceToOvertake = 50f;
    public float minTimeToOvertake = 5f;
    public float minDistanceToReturnFactor = 8f;
    /// <summary>
    /// Free gap required ahead of and behind the car in a target lane. It is also the half-length
    /// of the window in which a player alongside blocks a lane change.
    /// </summary>
    public float minSpaceToOvertake = 20f;

    [Header("Speed")]
    public float highestMaxSpeed = 20;
    public float lowestMaxSpeed = 6;
    public float audioActivationDistance = 40f;

    [Header("Trailers")]
    public bool hasTrailer = true;
    public MGAiTrailer[] availableTrailers;
    private MGAiTrailer mCurrentTrailer = null;
    public Transform trailerConnectionPoint;
    /// <summary>
    /// Created on the first activation that gets a trailer, then reused. Destroyed on an activation
    /// without one.
    /// </summary>
    private HingeJoint mTrailerJoint = null;

    public MGAiLane CurrentLane = null;

    /// <summary>
    /// Distance travelled along CurrentLane's spline. ApplyInput samples the spline tangent at this
    /// distance.
    /// </summary>
    public float PreviousLaneDist { get; set; }
    public float CurrentLaneDistance { get; set; }

    public GameObject leftIndicators = null;
    public GameObject rightIndicators = null;
    /// <summary>
    /// Chooses the side of the next lane-change indicator when IsEndingOvertake turns on: true
    /// means left.
    /// </summary>
    protected bool mRevertIndicator = false;
    protected bool mLaneChangeIndicator = false;

    private GameObject currentIndicators = null;
    /// <summary>
    /// mIndicatorTimer counts up to indicatorPeriod for each blink toggle. mTotalIndicatorTimer
    /// ends lane-change blinking after 2 s.
    /// </summary>
    private float mIndicatorTimer = 0;
    private float mTotalIndicatorTimer = 0;

    [Header("Other")]
    public float physicsActivationDistance = 50f;
    public float indicatorPeriod = 1;

    [Header("Debug")]
    public bool physicsOn = true;

    public float simulationRotationSpeed = 40f;

    private Vector3 mPrevPos = new Vector3();

    [Range(0f, 1f)]
    public float trailerProbability = 0.4f;

    [Header("Random color")]
    public bool hasRandomColor = true;
    public MeshRenderer[] randomColorRenderers = null;
    public string colorFieldName = "_Color";

    private Vector3 mPlayerPosition;
    private Vector3 mPlayerVelocity;
    private bool mIsActive = false;
    private bool mIsRaycastHit = false;
    private float mRaycastHitDistance = 0;

    public Vector3 lockPosition;
    /// <summary>
    /// Waypoint offsets in the car's frame: x is to the right, y is forward. waypointDist is the
    /// length of localWaypointPos.
    /// </summary>
    public Vector2 localWaypointPos;
    public Vector2 localNextWaypointPos;
    public float waypointDist = 0;
    public float frAng = 0;

    private bool mIsLaneAccessDenied = false;
    public bool IsActive {
        get { return mIsActive; }
    }

    /// <summary>
    /// Setting true stops the car at once and cancels any pending release. Setting false does not
    /// clear the denial; it starts mStartTimer, and AiUpdate lifts the denial after more than 0.5
    /// s. Setting false while not denied does nothing.
    /// </summary>
    public bool LaneAccessDenied {
        get { return mIsLaneAccessDenied; }
        set {
            if (value) {
                mStartTimer = 0f;
                mStartTimerOn = false;
                mIsLaneAccessDenied = true;
            } else {
                if (mIsLaneAccessDenied) {
                    mStartTimerOn = true;
                }
            }
        }
    }



    private bool mStartTimerOn = false;
    private float mStartTimer = 0;

    /// <summary>
    /// Vehicle found by the forward ray fan. SetSteeringValues caps speed at its forward velocity.
    /// </summary>
    private IRoadVehicle mPrecedingVehicle;
    private IRoadVehicle mOvertakenVehicle = null;

    private bool mIsOvertaking = false;
    private bool mIsEndingOvertake = false;

    private Vector3 debugPathPoint;
    private Vector3 debugHitPoint;
    private Vector3 debugTangent;
    private float debugPathDist = 0;
    private float debugRightDist = 0;
    public float debugDist = 0;
    private float debugMin = 0;
    private float debugMax = 0;

    private Rigidbody mRigidbody;
    private MGKinematicCarController mKinematicController;

    // Collision
    private IRoadVehicle mCollidingVeh = null;
    private float mCollisionDistance = 0;

    // Speed
    private float mMaxSpeed;

    /// <summary>
    /// Mirrors mRigidbody.isKinematic. True means the kinematic controller moves the car.
    /// </summary>
    private bool mIsKinematic;

    // Asynchronous data
    private Vector3 mPosition;
    private Quaternion mRotation;
    private Vector3 mForward = Vector3.zero;
    private Vector3 mRight = Vector3.zero;
    private Vector3 mUp = Vector3.zero;
    private Vector2 localPlayerPos;

    /// <summary>
    /// Set by the main-thread updates and cleared by AiUpdate once it has used the new pose.
    /// </summary>
    private bool mIsDataUpdated = false;
    private bool mIsGamePaused = false;
    /// <summary>
    /// Sums the AiUpdate deltas between pose refreshes, so one control step covers the whole
    /// elapsed time.
    /// </summary>
    private float accumulatedDeltaTime = 0;

    /// <summary>
    /// Turning this on starts lane-change indicators on the side given by mRevertIndicator (right
    /// unless it was set), then resets that flag.
    /// </summary>
    public bool IsEndingOvertake {
        get { return mIsEndingOvertake; }
        set {
            if (value && !mIsEndingOvertake) {
                EnableIndicators(mRevertIndicator, true);
                mRevertIndicator = false;
            }

            mIsEndingOvertake = value;
        }
    }

    public bool IsKinematic {
        get { return mIsKinematic; }
    }

    /// <summary>
    /// Turning this on starts the left lane-change indicators.
    /// </summary>
    public bool IsOvertaking {
        get { return mIsOvertaking; }
        set {
            if (value && !IsOvertaking) {
                EnableIndicators(true, true);
            }
            mIsOvertaking = value;
        }
    }

    public float Speed {
        get { return mSpeed; }
    }

    float Sigma(float arg, float decayFactor, float kneePosition) {
        // Logistic curve equal to 0.5 at kneePosition. For example, arg = kneePosition gives 1 /
        // (e^0 + 1) = 0.5.
        return 1f / (Mathf.Exp(-decayFactor * (arg - kneePosition)) + 1f);
    }

    public bool HasTrailer {
        get { return hasTrailer && mTrailerJoint != null; }
    }

    /// <summary>
    /// Does nothing if the state is unchanged. On activation, CurrentLane must already be set when
    /// hasTrailer is true, because its roadway is read. Activation resets the controller, overtake
    /// state and indicators, then registers with MGAiScheduler. Deactivation hides the trailer and
    /// leaves the lane, the crossroad and the scheduler.
    /// </summary>
    public virtual void SetActive(bool active) {
        if (active == mIsActive) {
            return;
        }
        mIsActive = active;
        if (active) {
            // Runs on the first activation only. Components, max speed and the audio source
            // persist across later reuse.
            if (mRigidbody == null) {
                mRigidbody = GetComponent<Rigidbody>();
                mKinematicController = GetComponent<MGKinematicCarController>();

                mMaxSpeed = Random.Range(lowestMaxSpeed, highestMaxSpeed);
                mAudioSource = Instantiate(audioSourcePrefab);
                mAudioSource.transform.position = transform.position;
                mAudioSource.transform.SetParent(transform);
            }

            // A trailer is attached only on one-way roadways, and then only with probability
            // trailerProbability on each activation.
            if (hasTrailer && CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional && Random.Range(0f, 1f) < trailerProbability) {
                if (mTrailerJoint == null) {
                    mTrailerJoint = gameObject.AddComponent<HingeJoint>();
                    mTrailerJoint.anchor = transform.InverseTransformPoint(trailerConnectionPoint.position);
                    mTrailerJoint.axis = Vector3.up;
                    mTrailerJoint.enableCollision = true;
                    mTrailerJoint.useSpring = true;
                    mTrailerJoint.spring = new JointSpring { spring = 15000 };
                }
                if (mCurrentTrailer == null) {
                    mCurrentTrailer = Instantiate<MGAiTrailer>(availableTrailers[Random.Range(0, availableTrailers.Length)]);
                    mCurrentTrailer.ConnectedTruck = this;
                }
                
                mCurrentTrailer.transform.rotation = transform.rotation;
                // Shifts the trailer by the offset from its origin to its truckConnector, so the
                // connector lands on trailerConnectionPoint.
                mCurrentTrailer.transform.position = trailerConnectionPoint.position + (mCurrentTrailer.transform.position - mCurrentTrailer.truckConnector.position);
                mCurrentTrailer.Rigidbody.centerOfMass = Vector3.zero;
                mCurrentTrailer.gameObject.SetActive(true);
                mTrailerJoint.connectedBody = mCurrentTrailer.GetComponent<Rigidbody>();
            } else {
                if (mTrailerJoint != null) {
                    Destroy(mTrailerJoint);
                }
            }

            if (hasRandomColor) {
                for (int i = 0; i < randomColorRenderers.Length; i++) {
                    randomColorRenderers[i].material.SetColor(colorFieldName, new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f));
                }
            }

            mErrorIntegral = 0;
            mPrevError = 0;
            mSampleCount = 0;
            IsOvertaking = false;
            IsEndingOvertake = false;
            mPrecedingVehicle = null;
            mOvertakenVehicle = null;
            mCollidingVeh = null;
            mIsWaypointReached = false;
            waypointDist = 0;

            // Set directly rather than through LaneAccessDenied, so no release timer starts.
            mIsLaneAccessDenied = false;

            DisableIndicators();

            MGAiScheduler.LogAiCar(this);
        } else {
            if (hasTrailer && mCurrentTrailer != null) {
                mCurrentTrailer.gameObject.SetActive(false);
            }
            if (CurrentLane != null) {
                CurrentLane.LogOutCar(this);
                CurrentLane.RemoveVehicleFromCrossroad(this);
            }

            MGAiScheduler.LogOutAiCar(this);
        }
        // Read after either branch, so the cached flag matches the rigidbody's current mode.
        mIsKinematic = mRigidbody.isKinematic;
        gameObject.SetActive(active);
    }

    void DisableIndicators() {
        if (leftIndicators != null) {
            leftIndicators.SetActive(false);
        }

        if (rightIndicators != null) {
            rightIndicators.SetActive(false);
        }

        currentIndicators = null;
    }

    /// <summary>
    /// The timer starts at the full period, so the lights toggle on the next MainThreadUpdate.
    /// </summary>
    void EnableIndicators(bool left, bool laneChange = false) {
        currentIndicators = left ? leftIndicators : rightIndicators;
        mIndicatorTimer = indicatorPeriod;
        mTotalIndicatorTimer = 0;
        mLaneChangeIndicator = laneChange;
    }

    /// <summary>
    /// With no main camera nothing changes. Within physicsActivationDistance of the camera, the car
    /// hands off to the rigidbody with a forward velocity equal to the controller's speed. Farther
    /// away, the controller is seeded with the current speed and takes over. ApplyInput after each
    /// switch sends the inputs at once. Audio plays inside audioActivationDistance, and trailer
    /// wheels update inside 50 units.
    /// </summary>
    void CheckPhysics() {
        Camera mainCam = Camera.main;
        if (mainCam != null) {
            float camDist = Vector3.Distance(mainCam.transform.position + MGStreamManager.positionOffset, transform.position);
            if (camDist < physicsActivationDistance) {
                if (mIsKinematic) {
                    mRigidbody.isKinematic = false;
                    mRigidbody.velocity = transform.forward * mKinematicController.Speed;
                    mKinematicController.enabled = false;
                    mIsKinematic = false;
                    ApplyInput();
                }
            } else {
                if (!mIsKinematic) {
                    mKinematicController.InitSpeed(Speed);
                    mRigidbody.isKinematic = true;
                    mKinematicController.enabled = true;
                    mIsKinematic = true;
                    ApplyInput();
                }
            }
            physicsOn = !mIsKinematic;

            if (camDist < audioActivationDistance) {
                if (!mAudioSource.enabled) {
                    mAudioSource.enabled = true;
                    mAudioSource.Play();
                }
            } else {
                if (mAudioSource.enabled) {
                    mAudioSource.enabled = false;
                }
            }

            if (mCurrentTrailer != null) {
                mCurrentTrailer.updateWheels = camDist < 50f;
            }
        }
    }

    /// <summary>
    /// Only in kinematic mode are the inputs, spline direction and waypoint passed to the
    /// controller. With no lane or spline, nothing is sent.
    /// </summary>
    void ApplyInput() {
        if (mIsKinematic) {
            if (CurrentLane == null || CurrentLane.linearSpline == null) {
                return;
            }
            mKinematicController.throttle = mThrottleInput;
            mKinematicController.brake = mBrakeInput;
            mKinematicController.steer = mSteerInput;

            MGLinearSpline spline = CurrentLane.linearSpline;
            mKinematicController.splineDir = spline.GetTangentByDistance(CurrentLaneDistance);
            mKinematicController.WaypointPos = mWaypointPosition;
        }
    }

    public float CurrentSpeedLimit { get; set; }

    /// <summary>
    /// Checks run in order, and the first that stops the car returns early. These are a predicted
    /// crossing with the player, a recent collision, and a missing lane. After that come the speed
    /// cap, the waypoint switch, steering, throttle, later brake overrides, and finally the ray fan
    /// shape.
    /// </summary>
    void SetSteeringValues(float deltaTime) {
        if (Vector3.Dot(mForward, mPlayerPosition - mPosition) > 0) {
            // Only a player ahead and more than 3 units to the side is checked. For example, with
            // the car at rest and the player 10 ahead and 5 right moving left at 5:
            // closestApproachTime = 25 / 25 = 1 s. Both are then on the car's forward line, so
            // crossDist is 0 and the car brakes.
            if (Mathf.Abs(Vector3.Dot(mRight, mPlayerPosition - mPosition)) > 3) {
                Vector3 plRelVel = mPlayerVelocity - GetVelocity();
                Vector3 relDist = mPosition - mPlayerPosition;
                float closestApproachTime = Vector3.Dot(relDist, plRelVel) / plRelVel.sqrMagnitude;
                if (closestApproachTime > 0 && closestApproachTime < 2) {
                    float crossDist = Mathf.Abs(Vector3.Dot(mRight, mPlayerPosition + mPlayerVelocity * closestApproachTime - (GetPosition() + GetVelocity() * closestApproachTime)));
                    if (crossDist < 3.5f) {
                        mThrottleInput = 0f;
                        mBrakeInput = 1f;
                        return;
                    }
                }
            }
        }
        if (mCollidingVeh != null) {
            if (Vector3.Distance(mCollidingVeh.GetPosition(), mPosition) > mCollisionDistance + 2) {
                mCollidingVeh = null;
            } else {
                mThrottleInput = 0f;
                mBrakeInput = 1f;
                mSteerInput = 0f;
                return;
            }
        }

        if (CurrentLane == null) {
            mThrottleInput = 0f;
            mBrakeInput = 1f;
            mSteerInput = 0f;
            return;
        }

        // The speed cap (limit, single-lane roads, the followed vehicle's speed) holds the
        // throttle and brake set below.
        float maxSpeed = Mathf.Min(mMaxSpeed, CurrentSpeedLimit);
        if (CurrentLane != null) {
            if (CurrentLane.parentRoadway == null || CurrentLane.parentRoadway.laneCount == 1) {
                // Lanes with no roadway, or single-lane roadways, cap speed at 13.
                maxSpeed = Mathf.Min(maxSpeed, 13);
            }

            var followedVehicle = mPrecedingVehicle;
            if (followedVehicle != null) {
                // Uses the followed vehicle's velocity along this car's forward. An oncoming
                // vehicle gives a negative cap, so the car always brakes.
                maxSpeed = Mathf.Min(maxSpeed, Vector3.Dot(followedVehicle.GetVelocity(), mForward));
            }
        }
        if (waypointDist < minWaypointDistance || localWaypointPos.y < 0f) {
            mIsWaypointReached = true;
            // Asks the lane for the next point. Until SetWaypoint supplies one, mIsWaypointReached
            // keeps the car braking below.
            CurrentLane.SetNextPoint(this, deltaTime);
        }

        // For example, at speed 4.5 with turn speeds 2 and 7: speedArg = 1 - 0.5 = 0.5.
        // mFrontAngle = Lerp(20, 260, 0.5) = 140, so the next waypoint must be within 70° of
        // straight ahead.
        float speedArg = 1f - Mathf.Clamp01((Speed - minTurnSpeed) / (maxTurnSpeed - minTurnSpeed));
        mFrontAngle = Mathf.Lerp(minFrontAngle, maxFrontAngle, speedArg);
        mBackAngle = Mathf.Lerp(minBackAngle, 360f - maxFrontAngle, speedArg);

        // Sine of the bearing to the waypoint. The distance is floored at 1, so a waypoint at (3,
        // 4) gives 0.6, but one at (0.3, 0.4) gives only 0.3.
        float angleSin = localWaypointPos.x / Mathf.Max(1f, localWaypointPos.magnitude);

        float absSin = Mathf.Abs(angleSin);

        mErrorIntegral += angleSin * deltaTime;
        float errorDerivative = (angleSin - mPrevError) / deltaTime;
        mPrevError = angleSin;

        // Inside a dead band of 0.01, steer relaxes toward zero instead of tracking the error.
        if (absSin > 0.01f) {
            mSteerInput = Mathf.MoveTowards(mSteerInput, proportionalWeight * angleSin + integralWeight * mErrorIntegral + derivativeWeight * errorDerivative, deltaTime / maxSteerChangeTime * 2);
        } else {
            mSteerInput = Mathf.MoveTowards(mSteerInput, 0f, deltaTime / maxSteerChangeTime * 2);
        }

        if (mIsWaypointReached || mIsLaneAccessDenied || CurrentLane == null) {
            mThrottleInput = 0.0f;
            mBrakeInput = 1f;

            mSteerInput = Mathf.MoveTowards(mSteerInput, 0f, deltaTime / maxSteerChangeTime * 2);
        } else {
            float nextWaypointAngle = Vector2.Angle(Vector2.up, localNextWaypointPos);
            frAng = nextWaypointAngle;
            // Throttle is on only if the next waypoint lies within half the front cone. Otherwise
            // the car brakes.
            if (nextWaypointAngle < 0.5f * mFrontAngle) {
                mThrottleInput = 1f;
                mBrakeInput = 0f;
            } else {
                mThrottleInput = 0f;
                mBrakeInput = 1f;
            }

            // Near a final waypoint, throttle eases off, then the car brakes if too fast. For
            // example, with GetMaxSpeed 10 and the default factors: slowDownDist is 10 and
            // stopDist is 5. At waypointDist 4, throttle is scaled by 0.4 and the allowed speed is
            // 8, so at speed 9 the car brakes.
            if (!mHasNextWaypoint || mIsLaneAccessDenied) {
                float slowDownDist = slowDownDistanceFactor * GetMaxSpeed();
                float stopDist = stopDistanceFactor * GetMaxSpeed();

                if (waypointDist < slowDownDist) {
                    mThrottleInput *= (waypointDist / slowDownDist);
                }

                if (waypointDist < stopDist) {
                    float maxStopDistSpeed = waypointDist / stopDist * GetMaxSpeed();
                    if (Speed > maxStopDistSpeed) {
                        mThrottleInput = 0f;
                        mBrakeInput = 1f;
                    }
                }
            }
        }

        if (Speed > maxSpeed) {
            mThrottleInput = 0f;
            mBrakeInput = 1f;
        }

        if (mIsRaycastHit) {
            var preced = mPrecedingVehicle;
            // The car brakes on a hit that is not a vehicle, or on the player within 14 units
            // whose heading differs by more than 10°. An AI vehicle ahead is handled only by the
            // speed cap above.
            if (preced == null || preced.IsPlayer() && Vector3.Angle(GetForward(), preced.GetForward()) > 10 && mRaycastHitDistance < 14) {
                mThrottleInput = 0f;
                mBrakeInput = 1f;
            }
        }

        if (Speed > 1.3f * mKinematicController.maxSpeedForward) {
            mThrottleInput = 0f;
            mBrakeInput = 1f;
        }

        // For example, steer 0.5 gives a fan of Lerp(50, 102, 0.5) = 76° turned 23° to the right.
        mRaycastAngle = Mathf.Lerp(minRaycastAngle, maxRaycastAngle, Mathf.Abs(mSteerInput));
        mRaycastOffset = maxRaycastOffset * mSteerInput;

        if (!mIsRaycastHit) {
            if (!IsOvertaking) {
                // For example, at speed 12 with speeds 4 and 20: the argument is 0.5, and the
                // distance is 3 + 5 * 0.25 = 4.25. While overtaking, the previous length is kept.
                float raycastDistArg = Mathf.Clamp01((Speed - minRaycastSpeed) / (maxRaycastSpeed - minRaycastSpeed));
                mRaycastDistance = minRaycastDistance + (maxRaycastDistance - minRaycastDistance) * raycastDistArg * raycastDistArg;
            }
        } else if (CurrentLane != null) {
            if (CurrentLane.parentRoadway == null || CurrentLane.parentRoadway.bidirectional) {
                // After a hit on a two-way road, or a lane with no roadway, length follows the
                // turn-speed band instead. Lerp clamps its fraction, so the length stays within
                // the min and max.
                mRaycastDistance = Mathf.Lerp(minRaycastDistance, maxRaycastDistance, (Speed - minTurnSpeed) / (maxTurnSpeed - minTurnSpeed));
            }
        }
    }

    /// <summary>
    /// Casts raycastCount rays evenly across the fan and stops at the first accepted hit. For
    /// example, 5 rays over 76° with no offset point at -38°, -19°, 0°, 19° and 38°. A hit may be
    /// rejected because its collider has no parent, or because it belongs to a vehicle off the
    /// car's predicted path.
    /// </summary>
    void CheckRaycasts() {
        if (CurrentLane == null) {
            return;
        }
        // Throttle is never set negative, so the forward fan is what runs; the
        // reverse ray is used only if that changes.
        if (mThrottleInput >= 0) {
            RaycastHit result = new RaycastHit();
            for (int i = 0; i < raycastCount; i++) {
                float rayAngle = i * (mRaycastAngle / (raycastCount - 1)) - 0.5f * mRaycastAngle + mRaycastOffset;
                Vector3 dir = Quaternion.AngleAxis(rayAngle, mUp) * mForward;
                Vector3 center = mPosition + raycastArcCenter.x * mRight + raycastArcCenter.y * mUp + raycastArcCenter.z * mForward;
                Vector3 from = center + dir * raycastArcRadius;
                mIsRaycastHit = Physics.Raycast(from, dir, out result, mRaycastDistance, raycastLayerMask, QueryTriggerInteraction.Collide);
                if (mIsRaycastHit) {
                    if (result.collider.transform.parent == null) {
                        mIsRaycastHit = false;
                        continue;
                    }
                    
                    // If the parent has no IRoadVehicle, the hit still counts as an obstacle, with
                    // no preceding vehicle.
                    var preced = mPrecedingVehicle = result.collider.transform.parent.gameObject.GetComponent<IRoadVehicle>();
                    if (preced != null) {
                        mRaycastHitDistance = Vector3.Distance(result.point, mPosition);

                        Vector3 toNextWaypoint = mNextWaypointPosition - mPosition;
                        Vector3 toWaypoint = mWaypointPosition - mPosition;
                        Vector3 waypointToNext = mNextWaypointPosition - mWaypointPosition;

                        Vector3 pointDelta = result.point - mPosition;
                        // The hit is projected onto the line to the next waypoint, as a fraction
                        // clamped to 0..1. pathPoint is the quadratic Bezier through the car, the
                        // waypoint (control point) and the next waypoint at that fraction. tangent
                        // is its derivative 2(P1 - P0) + 2f(P2 - 2P1 + P0).
                        float fraction = Vector3.Dot(pointDelta, toNextWaypoint.normalized) / toNextWaypoint.magnitude;
                        fraction = Mathf.Clamp01(fraction);
                        Vector3 pathPoint = (1f - fraction) * (mPosition + fraction * toWaypoint) + fraction * (mWaypointPosition + fraction * waypointToNext);

                        float pathDist = Vector3.Distance(pathPoint, result.point);

                        Vector3 tangent = 2 * fraction * (waypointToNext - toWaypoint) + mWaypointPosition - mPosition + toWaypoint;
                        tangent.Normalize();

                        pointDelta = result.point - pathPoint;
                        float rightDist = (pointDelta - tangent * Vector3.Dot(pointDelta, tangent)).magnitude;

                        debugPathPoint = pathPoint;
                        debugHitPoint = result.point;
                        debugPathDist = pathDist;
                        debugTangent = tangent;
                        debugRightDist = rightDist;

                        // A vehicle more than 2.5 units sideways from the predicted path is
                        // skipped, and the next ray is tried.
                        if (rightDist > 2.5f) {
                            mIsRaycastHit = false;
                            mPrecedingVehicle = null;
                            continue;
                        }
                    }
                    break;
                }
            }

            if (!mIsRaycastHit) {
                mPrecedingVehicle = null;
            }
            var precedingVehicle = mPrecedingVehicle;
            if (precedingVehicle != null) {
                // On one-way roads, the followed vehicle is dropped in any of these cases: its
                // centre is behind the car; it is more than 1.5 times the hit distance ahead; it
                // is over 5 units to the side; or it is over 3 times the hit distance away. The
                // hit flag stays set, so SetSteeringValues then brakes for it as an obstacle.
                if (CurrentLane.parentRoadway == null || !CurrentLane.parentRoadway.bidirectional) {
                    Vector3 distVec = precedingVehicle.GetPosition() - mPosition;
                    float forwardDist = Vector3.Dot(mForward, distVec);
                    float rightDist = Mathf.Abs(Vector3.Dot(mRight, distVec));

                    if (forwardDist < 0 || forwardDist > 1.5f * mRaycastHitDistance || rightDist > 5 || Vector3.Distance(mPosition, precedingVehicle.GetPosition()) > 3 * mRaycastHitDistance) {
                        mPrecedingVehicle = null;
                    }
                }
            } else {
                if (mIsRaycastHit) {
                    mRaycastHitDistance = result.distance;
                }
            }
        } else {
            // Position and direction are local to the car's transform.
            Vector3 from = transform.TransformPoint(revRaycast.position);
            Vector3 dir = transform.TransformDirection(revRaycast.direction.normalized);
            RaycastHit result;
            mIsRaycastHit = Physics.Raycast(from, dir, out result, revRaycast.direction.magnitude, raycastLayerMask, QueryTriggerInteraction.Collide);
        }
    }

    /// <summary>
    /// Applies only to one-way roadways. A car in the IsLeft lane that is neither overtaking nor
    /// returning moves right when there is room. Otherwise, a lane reporting no valid connections
    /// makes the car move left, with left indicators.
    /// </summary>
    void CheckLaneChange() {
        if (CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional) {
            if (!IsOvertaking && !IsEndingOvertake && CurrentLane.IsLeft) {
                if (CanChangeLane(false)) {
                    IsEndingOvertake = true;
                    CurrentLane.parentRoadway.ChangeLane(this, false);
                }
            } else {
                if (!CurrentLane.HasValidConnections) {
                    if (CanChangeLane(true)) {
                        mRevertIndicator = true;
                        IsEndingOvertake = true;
                        CurrentLane.parentRoadway.ChangeLane(this, true);
                    }
                }
            }
        }
    }

    void CheckOvertake() {
        // An overtake closer than 50 units to the lane end is cancelled. The car snaps to the
        // closest roadway lane, and its lane distance is advanced by Speed, i.e. one second of
        // travel.
        float distanceToLaneEnd = CurrentLane.linearSpline.Length - CurrentLaneDistance;
        if (IsOvertaking && distanceToLaneEnd < 50) {
            IsOvertaking = false;
            float laneDistance;
            CurrentLane = MGNavigation.GetClosestLaneByProjection(mPosition, CurrentLane.parentRoadway.lanes, out laneDistance, true, false);
            CurrentLaneDistance = laneDistance + Speed;
        }

        var preced = mPrecedingVehicle;
        if (preced != null) {
            if (CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional) {
                if (!IsOvertaking) {
                        // An overtake starts only if the vehicle ahead is below 90% of the limit
                        // and below 85% of this car's max speed, is not itself overtaking, and the
                        // lane end is over 200 units away.
                        if (!IsEndingOvertake && preced.GetSpeed() < 0.9f * CurrentSpeedLimit && preced.GetSpeed() < 0.85f * mMaxSpeed && !preced.IsOvertakingVehicle() && distanceToLaneEnd > 200f) {

                        float lateralDist = Vector3.Dot(mRight, preced.GetPosition() - mPosition);
                        float angleDot = Vector3.Dot(mForward, preced.GetForward());
                        // The car gives up if the vehicle ahead is more than half a lane
                        // separation to the right, or heads more than about 25.8° away (dot below
                        // 0.9).
                        if (lateralDist > 0.5f * CurrentLane.parentRoadway.laneSeparation || angleDot < 0.9f) {
                            return;
                        }
                        if (CanChangeLane(true)) {
                            IsOvertaking = true;
                            mOvertakenVehicle = preced;

                            CurrentLane.SetNextPoint(this, 0.1f);
                        }
                    }
                } else {
                    // The return is judged only while some preceding vehicle is detected. It
                    // happens once the car is 30 units past the overtaken vehicle and the right
                    // side is free.
                    if (mOvertakenVehicle != null) {
                        Vector3 overtPos = mOvertakenVehicle.GetPosition();
                        if (Vector3.Dot(mForward, mPosition - overtPos) > 30) {
                            if (CanChangeLane(false)) {
                                IsOvertaking = false;
                                mOvertakenVehicle = null;
                                IsEndingOvertake = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The change is refused if the player is within minSpaceToOvertake fore or aft and between 0.5
    /// and 1.5 lane separations toward the target side. Otherwise the target lane must have no
    /// eligible car closer than minSpaceToOvertake behind or ahead. Distances are measured along
    /// this car's forward axis.
    /// </summary>
    bool CanChangeLane(bool left) {
        if (CurrentLane.parentRoadway == null) {
            return false;
        }

        int sign = left ? -1 : 1;
        float latDist = sign * localPlayerPos.x;
        if (localPlayerPos.y > -minSpaceToOvertake && localPlayerPos.y < minSpaceToOvertake && latDist > 0.5f * CurrentLane.parentRoadway.laneSeparation && latDist < 1.5f * CurrentLane.parentRoadway.laneSeparation) {
            return false;
        }
        
        // When returning right during an overtake, the current lane is the one checked.
        MGAiLane newLane = (!left && IsOvertaking) ? CurrentLane : (left ? CurrentLane.LeftLane : CurrentLane.RightLane);
        if (newLane == null) {
            return false;
        }
        if (left && newLane.linearSpline.Length < 2f * minSpaceToOvertake && !CurrentLane.HasValidConnections) {
            return true;
        }
        // minSpace starts at float.MinValue, so an empty space behind always passes. maxSpace
        // starts at the lane length, so a target lane shorter than minSpaceToOvertake fails unless
        // the shortcut above applies.
        float minSpace = float.MinValue;
        float maxSpace = newLane.linearSpline.Length;
        for (int i = 0; i < newLane.CarsOnLane.Count; i++) {
            MGAiCar car = newLane.CarsOnLane[i];
            if (car != this && !car.IsOvertaking && !car.IsEndingOvertake) {
                float dist = Vector3.Dot(mForward, car.mPosition - mPosition);
                if (dist < 0f && dist > minSpace) {
                    minSpace = dist;
                }
                if (dist > 0f && dist < maxSpace) {
                    maxSpace = dist;
                }
            }
        }
        // Cars overtaking from the target lane's right lane also count, because they occupy the
        // target lane.
        if (newLane.RightLane != null) {
            for (int j = 0; j < newLane.RightLane.CarsOnLane.Count; j++) {
                MGAiCar car = newLane.RightLane.CarsOnLane[j];
                if (car != this && car.IsOvertaking) {
                    float dist = Vector3.Dot(mForward, car.mPosition - mPosition);
                    if (dist < 0f && dist > minSpace) {
                        minSpace = dist;
                    }
                    if (dist > 0f && dist < maxSpace) {
                        maxSpace = dist;
                    }
                }
            }
        }
        debugMin = minSpace;
        debugMax = maxSpace;

        // For example, with minSpaceToOvertake 20, a car 15 behind gives minSpace -15, which is
        // not below -20, so the change is refused.
        if (minSpace < -minSpaceToOvertake && maxSpace > minSpaceToOvertake) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A new waypoint clears the reached flag and ends any return from an overtake.
    /// </summary>
    public void SetWaypoint(Vector3 waypoint, Vector3 nextWaypoint, bool hasNextWaypoint) {
        mPrevPos = mWaypointPosition;
        mWaypointPosition = waypoint;
        mNextWaypointPosition = nextWaypoint;
        mIsWaypointReached = false;
        mHasNextWaypoint = hasNextWaypoint;
        if (IsEndingOvertake) {
            IsEndingOvertake = false;
        }
    }

    IEnumerator WaitAndSetActive() {
        yield return new WaitForSeconds(2);
        SetActive(true);
        // With the waypoint at its own position, the next control step treats it as reached and
        // asks the lane for a point.
        mWaypointPosition = transform.position;
        CurrentLaneDistance = 0;
    }

    public void MainThreadUpdate() {
        if (!IsActive) {
            return;
        }

        // Rays use the pose and axes cached from the previous update, since the rigidbody pose is
        // copied below.
        if (mIsActive) {
            CheckRaycasts();
        }

        // A car more than 200 units from its waypoint has lost its path: it is switched off and
        // leaves its lane and the scheduler, so it can be used again.
        if (waypointDist > 200) {
            SetActive(false);
        }

        CheckPhysics();

        if (!mIsKinematic) {
            mSpeed = mRigidbody.velocity.magnitude;
        } else {
            mSpeed = mKinematicController.Speed;
        }

        mPosition = mRigidbody.position;
        mRotation = mRigidbody.rotation;

        mPlayerPosition = MGVehicleNavigator.vehiclePosition;
        mPlayerVelocity = MGVehicleNavigator.vehicleVelocity;

        if (mAudioSource.enabled) {
            // Volume goes from 0.5 at standstill to 1 at mMaxSpeed, and Lerp clamps above that.
            mAudioSource.volume = Mathf.Lerp(0.5f, 1, Speed / mMaxSpeed);
        }

        // Indicators blink only in physics mode. Kinematic mode turns them off.
        if (!mIsKinematic) {
            if (currentIndicators != null) {
                mIndicatorTimer += Time.deltaTime;
                mTotalIndicatorTimer += Time.deltaTime;

                bool isLeft = currentIndicators == leftIndicators;
                GameObject opposite = isLeft ? rightIndicators : leftIndicators;
                // Once blinking starts, both indicator objects must be assigned, because the
                // opposite side is read without a null check.
                if (opposite.activeSelf) {
                    opposite.SetActive(false);
                }

                if (mIndicatorTimer > indicatorPeriod) {
                    currentIndicators.SetActive(!currentIndicators.activeSelf);
                    mIndicatorTimer = 0f;
                }

                if (mLaneChangeIndicator) {
                    if (mTotalIndicatorTimer > 2) {
                        DisableIndicators();
                    }
                } else {
                    // Turn blinking stops when the segment to the next waypoint is straight ahead
                    // (dot above 0.9999). It also stops when steer has the sign of the other side,
                    // since positive steer means the waypoint lies to the right.
                    if (Vector3.Dot(mForward, (mNextWaypointPosition - mWaypointPosition).normalized) > 0.9999f || (isLeft && mSteerInput > 0 || !isLeft && mSteerInput < 0)) {
                        DisableIndicators();
                    }
                }
            } else {
                // On a lane with no roadway whose spline tangents at 0 and 1 have a dot below 0.5,
                // blinking starts toward the turn. For example, forward (0, 0, 1) turning to (-1,
                // 0, 0) gives a cross product with y = -1, which selects left.
                if (CurrentLane != null && CurrentLane.parentRoadway == null && currentIndicators == null) {
                    Vector3 nextTan = CurrentLane.linearSpline.GetTangent(1);
                    Vector3 tan = CurrentLane.linearSpline.GetTangent(0);
                    if (Vector3.Dot(tan, nextTan) < 0.5f) {
                        EnableIndicators(Vector3.Cross(tan, nextTan).y < 0, false);
                    }
                }
            }
        } else {
            if (currentIndicators != null) {
                DisableIndicators();
            }
        }
        mIsDataUpdated = true;
    }

    /// <summary>
    /// Only refreshes the pose. Speed, raycasts and indicators are left to MainThreadUpdate.
    /// </summary>
    public void MainThreadFixedUpdate() {
        mPosition = mRigidbody.position;
        mRotation = mRigidbody.rotation;
        mIsDataUpdated = true;
    }

    /// <summary>
    /// Offsets are projected onto the right and forward axes only, so height differences do not
    /// affect waypointDist.
    /// </summary>
    void RecalculateLocalCoordinates() {
        mForward = mRotation * Vector3.forward;
        mRight = mRotation * Vector3.right;
        mUp = mRotation * Vector3.up;

        Vector3 localWaypointVec = mWaypointPosition - mPosition;

        localWaypointPos.x = Vector3.Dot(mRight, localWaypointVec);
        localWaypointPos.y = Vector3.Dot(mForward, localWaypointVec);
        waypointDist = localWaypointPos.magnitude;

        localWaypointVec = mPlayerPosition - mPosition;
        localPlayerPos.x = Vector3.Dot(mRight, localWaypointVec);
        localPlayerPos.y = Vector3.Dot(mForward, localWaypointVec);

        localWaypointVec = mNextWaypointPosition - mPosition;

        localNextWaypointPos.x = Vector3.Dot(mRight, localWaypointVec);
        localNextWaypointPos.y = Vector3.Dot(mForward, localWaypointVec);

        // A next waypoint more than 100 units from the current one is replaced by a point 2 units
        // beyond it. The throttle cone test then sees a straight continuation.
        if (Vector2.Distance(localWaypointPos, localNextWaypointPos) > 100) {
            localNextWaypointPos = localWaypointPos;
            localNextWaypointPos.y += 2;
        }
    }

    /// <summary>
    /// Until new pose data arrives, deltas only accumulate. For example, three calls of 0.01 s give
    /// one step of 0.03 s. Order matters: coordinates must be rebuilt before steering, and steering
    /// before inputs are applied.
    /// </summary>
    public void AiUpdate(float deltaTime) {
        accumulatedDeltaTime += deltaTime;
        if(mIsDataUpdated) {
            RecalculateLocalCoordinates();

            debugDist = CurrentLaneDistance;
            if (mStartTimerOn) {
                mStartTimer += accumulatedDeltaTime;
                if (mStartTimer > 0.5f) {
                    mStartTimer = 0f;
                    mStartTimerOn = false;
                    mIsLaneAccessDenied = false;
                }
            }

            SetSteeringValues(accumulatedDeltaTime);

            if (mIsActive && CurrentLane != null && CurrentLane.parentRoadway != null) {
                CheckOvertake();
                CheckLaneChange();
            }
            ApplyInput();

            mIsDataUpdated = false;
            accumulatedDeltaTime = 0;
        }
    }

    /// <summary>
    /// Advances the cached pose without the rigidbody. It moves straight toward the waypoint at
    /// mSpeed, and turns toward it at simulationRotationSpeed degrees per second only if the
    /// waypoint is more than 1 unit away and ahead.
    /// </summary>
    public void SimulateMovement(float deltaTime) {
        Vector3 dirToWaypoint = mWaypointPosition - mPosition;
        Quaternion rot = mRotation;
        if (dirToWaypoint.sqrMagnitude > 1 && Vector3.Dot(mForward, dirToWaypoint) > 0) {
            rot = Quaternion.RotateTowards(mRotation, Quaternion.LookRotation(dirToWaypoint), simulationRotationSpeed * deltaTime);
        }
        mPosition += deltaTime * mSpeed * dirToWaypoint.normalized;
        mRotation = rot;

        RecalculateLocalCoordinates();
        SetSteeringValues(deltaTime);
        ApplyInput();
    }

    /// <summary>
    /// Keeps minBackAngle at or below 360 - maxFrontAngle, the other end of the mBackAngle lerp.
    /// For example, with maxFrontAngle 260 the limit is 100, so the default 60 stays.
    /// </summary>
    void OnValidate() {
        if (minBackAngle > 360 - maxFrontAngle) {
            minBackAngle = 360 - maxFrontAngle;
        }
    }

    /// <summary>
    /// Only contacts whose transform lies ahead count. A forward contact without a parent leaves
    /// the stored vehicle as it was. One whose parent has no IRoadVehicle clears it.
    /// </summary>
    void OnCollisionEnter(Collision col) {
        if (Vector3.Dot(transform.forward, col.transform.position - transform.position) > 0) {
            if (col.collider.transform.parent != null) {
                mCollidingVeh = col.collider.transform.parent.GetComponent<IRoadVehicle>();
                if (mCollidingVeh != null) {
                    mCollisionDistance = Vector3.Distance(transform.position, mCollidingVeh.GetPosition());
                }
            }
        }
    }

    public float GetMaxSpeed() {
        if (CurrentLane != null) {
            return Mathf.Min(CurrentSpeedLimit, mMaxSpeed);
        }
        return mMaxSpeed;
    }

    public float GetSpeed() {
        return Speed;
    }

    public float GetSteer() {
        return mSteerInput;
    }

    public Vector3 GetPosition() {
        return mPosition;
    }

    public Vector3 GetForward() {
        return mForward;
    }

    public bool IsWaiting() {
        return LaneAccessDenied;
    }

    /// <summary>
    /// Built from speed along the forward axis only, so it has no sideways component.
    /// </summary>
    public Vector3 GetVelocity() {
        return GetSpeed() * mForward;
    }

    public Vector3 GetUp() {
        return mUp;
    }

    /// <summary>
    /// Used to ask this car to move right. If it is overtaking, the overtake is ended. Otherwise,
    /// on a one-way roadway, the roadway moves it to the right lane.
    /// </summary>
    public void RequestLaneChange() {
        if (IsEndingOvertake || !CanChangeLane(false)) {
            return;
        }

        if (IsOvertaking) {
            IsOvertaking = false;
            IsEndingOvertake = true;
        } else {
            if (CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional) {
                IsEndingOvertake = true;
                CurrentLane.parentRoadway.ChangeLane(this, false);
            }
        }
    }

    public bool IsOvertakingVehicle() {
        return IsOvertaking || IsEndingOvertake;
    }

    public MGAiLane GetCurrentLane() {
        return CurrentLane;
    }

    public bool GetIsActive() {
        return IsActive;
    }

    public bool IsPlayer() {
        return false;
    }
}

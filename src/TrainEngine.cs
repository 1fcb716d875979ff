/*
 * Integrates the player train's speed once per frame from the summed forces of its squad. HUD and
 * train events set throttle, brakes, reverse and damage through handlers subscribed in OnEnable,
 * and brake maxima are recalculated only when those inputs change. Update eases the throttle, sums
 * gravity and engine force, computes drag and brakes, overrides them when an obstacle is close,
 * adds force over mass times the frame time to speed, and pins speed at zero when it would cross
 * over. It then raises start and stop events, feeds TrainPseudoPhysic and the dashboard, and
 * updates fuel. Start must run before Update, which reads _squad and _trainPseudoPhysic directly.
 */
using Jalnovio;
using UnityEngine;

public class TrainEngine : MonoBehaviour {

    private TrainPseudoPhysic _trainPseudoPhysic;
    private TrainSquad _squad;
    /// <summary>
    /// Replaced in Start when missing or when its current limit is below 1.
    /// </summary>
    public TrainSpeedLimit speedLimit;
    
    /// <summary>
    /// Both efficiencies fall from 1 toward 0.1 as damage progress goes from 0 to 1.
    /// </summary>
    [SerializeField]
    public float DamageEngineEfficiency = 1;
    public float DamageBrakesEfficiency = 1;

    /// <summary>
    /// Handed to every vehicle's GravityForce to build the squad's gravity force.
    /// </summary>
    public static readonly float gravity = 10.0f;

    [Header("current state")]
    private float EnginesDamageProgress;
    private float BrakesDamageProgress;
    /// <summary>
    /// InputThrottleState is the HUD target; CurrentThrottleState follows it in Update.
    /// </summary>
    public float InputThrottleState = 0;
    public float CurrentThrottleState = 0;
    public float LocoBrakeState = 0;
    public float ServiceBrakeState = 0;
    public float DynamicBrakeState = 0;
    public bool ReverseSwitchState = true;
    /// <summary>
    /// Seconds for a full 0-to-1 throttle rise; with 5 and a 0.02 s frame, each step adds 0.004.
    /// </summary>
    public float ThrottleStateLag = 5;

    [Header("current state")]
    public float currentEnginePower;
    public float currentLocosServiceBrakeForceMax;
    public float currentLocosServiceBrakeForce;
    public float currentWaggonsServiceBrakeForce;
    public float currentDynamicBrakeForceEfficiency;
    public float currentDynamicBrakeForce;
    public float currentEngineForce;
    public float TotalMoveForce;
    public float currentTotalBrakingForce;
    public float currentGravityForce;
    public float AerodynamicDragForce;
    public float RollingDragForce;
    public float FrictionDragForce;
    public float currentDragForce;

    [Header("summary")]
    public float currentForce;
    public float currentSpeed;
    public float currentDeltaSpeed;
    /// <summary>
    /// Cycled through 0, 1 and 2 by the speed button; only 2 shows mph.
    /// </summary>
    public int kmPHOrMPH = 1;
    /// <summary>
    /// -1 means no obstacle is being approached.
    /// </summary>
    public float currentObstacleDistance = -1;
    public float currentObstacleOffset;
    private float currentFuelConsumption;
    public bool EngineUnlocked = true;

    public TrainPseudoPhysic getTrainPseudoPhysic {
        get {
            if (_trainPseudoPhysic == null) {
                _trainPseudoPhysic = GetComponent<TrainPseudoPhysic>();
            }
            return _trainPseudoPhysic;
        }
    }

    public TrainSquad getSquad {
        get {
            if (_squad == null) {
                _squad = GetComponent<TrainSquad>();
            }
            return _squad;
        }
    }

    /// <summary>
    /// Converts m/s to km/h; the int cast truncates toward zero, so 9.99 m/s shows 35.
    /// </summary>
    public int currentSpeedKmPH => (int) (currentSpeed * 3.6f);

    public int currentSpeedMPH => (int) (currentSpeed * 2.23693632f);

    public float currentFloatSpeedMPH => currentSpeed * 2.23693632f;

    private void SpeedButtonClick() {
        // Steps 1 to 2 to 0 and back to 1.
        kmPHOrMPH = (kmPHOrMPH + 1) % 3;
    }

    private void ChangeEnginesDamageProgress(float value) {
        EnginesDamageProgress = value;
        // Damage progress 0.5 leaves 1 - 0.45 = 0.55 of engine power.
        DamageEngineEfficiency = 1 - 0.9f * EnginesDamageProgress;
    }

    private void ChangeBrakesDamageProgress(float value) {
        BrakesDamageProgress = value;
        DamageBrakesEfficiency = 1 - 0.9f * BrakesDamageProgress;
        // The service brake maxima include DamageBrakesEfficiency, so they are refreshed here.
        RecalculateServiceBrakeEfficiency();
    }

    private void ChangeReverseSwitch(bool value) {
        ReverseSwitchState = value;
    }

    private void ChangeThrottle(float value) {
        InputThrottleState = value;
    }

    private void ChangeServiceBrake(float value) {
        ServiceBrakeState = value;
        RecalculateServiceBrakeEfficiency();
    }

    private void ChangeDynamicBrake(float value) {
        DynamicBrakeState = value;
        // Only the efficiency is stored; the actual dynamic brake force scales with speed in
        // RecalculateBrakeForce.
        RecalculateDynamicBrakeForce();
    }

    private void RecalculateServiceBrakeEfficiency() {
        currentLocosServiceBrakeForceMax =
            getSquad.maxLocosServiceBrakeForce * ServiceBrakeState * DamageBrakesEfficiency;
        currentWaggonsServiceBrakeForce =
            getSquad.maxWaggonsServiceBrakeForce * ServiceBrakeState * DamageBrakesEfficiency;
    }

    private void RecalculateDynamicBrakeForce() {
        currentDynamicBrakeForceEfficiency = getSquad.maxDynamicBrakeEfficiency * DynamicBrakeState;
    }
    
    private void UnlockEngine() {
        EngineUnlocked = true;
        // Unsubscribing makes the scene-load unlock a one-shot.
        GameEvents.OnGameSceneLoaded -= UnlockEngine;
    }

    private void LockEngine() {
        EngineUnlocked = false;
    }

    private void LockEngineOnStart() {
        LockEngine();
        GameEvents.OnGameSceneLoaded += UnlockEngine;
    }

    private void Start() {
        if (Singleton<GameController>.Instance.TrainEngineUnlocked) {
            UnlockEngine();
        }
        else {
            LockEngineOnStart();
        }
        
        if (TrainDashboard.Instance != null) {
            // Keeps the reverse state in step with the dashboard toggle it starts from.
            ChangeReverseSwitch(TrainDashboard.Instance.ReverseSwitch.isOn);
        }

        _trainPseudoPhysic = GetComponent<TrainPseudoPhysic>();
        _squad = GetComponent<TrainSquad>();
        // Without a usable limit, one at ApproachMedium is created whether or not the squad has a
        // first axle.
        if (speedLimit == null || speedLimit.CurrentSpeedLimit < 1) {
            if (getSquad.GetFirstAxle != null) {
                speedLimit = new TrainSpeedLimit(SemaforState.Signal.ApproachMedium);
            }
            else {
                speedLimit = new TrainSpeedLimit(SemaforState.Signal.ApproachMedium);
            }
        }

        speedLimit.OnEnable();
    }

    /// <summary>
    /// Zeroes throttle and speed and raises the stop event here; next frame wasZero is true, so
    /// Update does not raise it again.
    /// </summary>
    private void HitObstacle() {
        InputThrottleState = 0;
        CurrentThrottleState = 0;
        ChangeThrottle(0);
        currentSpeed = 0;
        Singleton<TrainEvents>.Instance.LocoStopMoving();
    }
    
    private void OnEnable() {
        TrainEvents.OnTrainHitObstacle += HitObstacle;
        if (speedLimit != null) {
            speedLimit.OnEnable();
        }

        // Each subscription here is mirrored in OnDisable.
        HUDEvents.OnSpeedButtonClick += SpeedButtonClick;
        HUDEvents.OnReverseSwitchClick += ChangeReverseSwitch;
        HUDEvents.OnThrottleValueChange += ChangeThrottle;
        HUDEvents.OnBrakeServiceValueChange += ChangeServiceBrake;
        HUDEvents.OnBrakeDynamicValueChange += ChangeDynamicBrake;
        TrainEvents.OnEngineTotalDamageChanged += ChangeEnginesDamageProgress;
        TrainEvents.OnBrakesTotalDamageChanged += ChangeBrakesDamageProgress;
        RailwayEvents.OnObstacleApproaching += OnObstacleApproaching;
        RailwayEvents.OnObstacleNotApproaching += OnObstacleNotApproaching;
    }

    private void OnDisable() {
        TrainEvents.OnTrainHitObstacle -= HitObstacle;
        if (speedLimit != null) {
            speedLimit.OnDisable();
        }

        HUDEvents.OnSpeedButtonClick -= SpeedButtonClick;
        HUDEvents.OnReverseSwitchClick -= ChangeReverseSwitch;
        HUDEvents.OnThrottleValueChange -= ChangeThrottle;
        HUDEvents.OnBrakeServiceValueChange -= ChangeServiceBrake;
        HUDEvents.OnBrakeDynamicValueChange -= ChangeDynamicBrake;
        TrainEvents.OnEngineTotalDamageChanged -= ChangeEnginesDamageProgress;
        TrainEvents.OnBrakesTotalDamageChanged -= ChangeBrakesDamageProgress;
        RailwayEvents.OnObstacleApproaching -= OnObstacleApproaching;
        RailwayEvents.OnObstacleNotApproaching -= OnObstacleNotApproaching;
    }

    private void OnObstacleApproaching(float inDistance, float inOffset) {
        // The offset is subtracted from the distance in Update to get the clearance left before
        // the obstacle.
        currentObstacleOffset = inOffset;
        currentObstacleDistance = inDistance;
    }

    private void OnObstacleNotApproaching() {
        currentObstacleDistance = -1;
    }

    private void UpdateSpeedDisplay() {
        // Skipped while no GameEvents instance exists or the game is paused.
        if (Singleton<GameEvents>.Instance != null && Time.timeScale != 0) {
            Singleton<GameEvents>.Instance.SpeedChanged(currentSpeed);
            // The units button picks 2 for mph; the other values show km/h.
            TrainDashboard.Instance.SetSpeedText = kmPHOrMPH == 2 ? Mathf.Abs(currentSpeedMPH) + " mph" : Mathf.Abs(currentSpeedKmPH) + " km/h";
        }
    }

    private void RecalculateGravityForce() {
        currentGravityForce = 0;
        for (var i = 0; i < _squad.vechicles.Count; i++) {
            currentGravityForce += _squad.vechicles[i].GravityForce(gravity);
        }
    }

    private void RecalculateEngineForce() {
        currentEnginePower = _squad.maxEnginePower * DamageEngineEfficiency;
        // Beyond fuelCutSpeed in either direction the engine gives no force.
        if (currentSpeed > getSquad.fuelCutSpeed || currentSpeed < -getSquad.fuelCutSpeed) {
            currentEngineForce = 0;
        }
        else {
            // Force is 0.736 times power over speed plus 0.1, clamped to [0, maxEngineForce]; the
            // 0.1 avoids dividing by zero at rest. E.g. power 1000 at 9.9 m/s gives 73.6, then
            // signed by reverse and scaled by throttle.
            currentEngineForce =
                Mathf.Clamp(0.736f * currentEnginePower / (Mathf.Abs(currentSpeed) + 0.1f), 0, _squad.maxEngineForce) *
                (ReverseSwitchState ? 1 : -1) * CurrentThrottleState;
        }
    }

    private void RecalculateDragForce() {
        var absSpeed = Mathf.Abs(currentSpeed);
        AerodynamicDragForce = getSquad.AerodynamicDragFactor * absSpeed * absSpeed;
        FrictionDragForce = getSquad.FrictionDragFactor * absSpeed;
        RollingDragForce = getSquad.RollingDragFactor;
        // Below 40 the rolling drag grows linearly: 3 times at speed 20, 5 times at a standstill.
        if (absSpeed < 40) {
            RollingDragForce *= 1 + 4 * (1 - absSpeed / 40);
        }

        currentDragForce = AerodynamicDragForce + RollingDragForce + FrictionDragForce;
    }

    private void RecalculateBrakeForce() {
        currentDynamicBrakeForce = currentDynamicBrakeForceEfficiency * Mathf.Abs(currentSpeed);
        // When dynamic plus loco service braking exceeds maxLocosServiceBrakeForce, the locos'
        // service brake gives up the excess. E.g. maximum 100, service 80, dynamic 40: the excess
        // is 20, the service brake becomes 60, and the loco total stays 100.
        var excessBrake = currentDynamicBrakeForce + currentLocosServiceBrakeForceMax - getSquad.maxLocosServiceBrakeForce;
        excessBrake = excessBrake > 0 ? excessBrake : 0;
        currentLocosServiceBrakeForce = currentLocosServiceBrakeForceMax - excessBrake;
        currentTotalBrakingForce =
            currentLocosServiceBrakeForce + currentWaggonsServiceBrakeForce + currentDynamicBrakeForce;
    }

    void Update() {
        // Only rises ramp; whenever the target is at or below current plus one step, the throttle
        // snaps straight to the target, so cutting it is instant.
        float throttleWantedStep = ((1f / ThrottleStateLag) * Time.deltaTime);
        if (CurrentThrottleState + throttleWantedStep >= InputThrottleState) {
            CurrentThrottleState = InputThrottleState;
        }
        else {
            CurrentThrottleState = CurrentThrottleState + throttleWantedStep;
        }

        RecalculateGravityForce();
        RecalculateEngineForce();
        // Motive force before any obstacle override, which may zero it below.
        TotalMoveForce = currentEngineForce + currentGravityForce;

        RecalculateDragForce();
        RecalculateBrakeForce();

        var previousSpeed = currentSpeed;
        // Speeds under 0.01 count as stopped for the start and stop events.
        var wasZero = Mathf.Abs(previousSpeed) < 0.01f;
        // While locked, speed is not integrated and stays as it was.
        if (EngineUnlocked) {
            var obstacleSubstracted = currentObstacleDistance - currentObstacleOffset;
            // The override applies only with an obstacle reported and less than 300 clearance.
            if (currentObstacleDistance > 0 && obstacleSubstracted < 300) {
                if (obstacleSubstracted > 0) {
                    // Triggers when the speed, either way, plus 5 exceeds a third of the
                    // clearance; at 60 clearance that means speeds above 15.
                    if (Mathf.Abs(currentSpeed) + 5f > obstacleSubstracted / 3) {
                        TotalMoveForce = 0;
                        // Braking needed to stop within the clearance, m·v²/(2d) + 5; e.g. mass
                        // 1000, speed 10, clearance 50 gives 1005. It only ever raises the braking
                        // force.
                        var stoppingBrakingForce =
                            (getSquad.totalMass * currentSpeed * currentSpeed / (2 * obstacleSubstracted)) + 5;
                        if (stoppingBrakingForce > currentTotalBrakingForce) {
                            currentTotalBrakingForce = stoppingBrakingForce;
                        }
                    }
                }
                else {
                    // No clearance left: the train stops on the spot.
                    TotalMoveForce = 0;
                    currentSpeed = 0;
                    currentTotalBrakingForce = currentLocosServiceBrakeForceMax;
                }
            }

            // Brakes and drag oppose the direction of motion; at rest Mathf.Sign(0) is 1, so they
            // push backward until the zero clamp below cancels it.
            currentForce = TotalMoveForce - Mathf.Sign(currentSpeed) * (currentTotalBrakingForce + currentDragForce);
            // Acceleration is force over total mass, applied for this frame's time.
            currentDeltaSpeed = currentForce / _squad.totalMass * Time.deltaTime;
            currentSpeed += currentDeltaSpeed;
        }

        // If braking and drag outweigh motive force and speed reached or crossed zero this frame,
        // speed is held at zero rather than reversing.
        if (Mathf.Abs(currentTotalBrakingForce) + currentDragForce > Mathf.Abs(TotalMoveForce) && previousSpeed * currentSpeed <= 0) {
            currentSpeed = 0;
        }

        var isZero = Mathf.Abs(currentSpeed) < 0.01f;
        // Events fire only on transitions across the 0.01 threshold.
        if (wasZero && !isZero) {
            Singleton<TrainEvents>.Instance.LocoStartMoving();
        }

        if (!wasZero && isZero) {
            Singleton<TrainEvents>.Instance.LocoStopMoving();
        }

        // Sub-threshold speeds are passed on as exactly 0 so the train does not creep.
        _trainPseudoPhysic.Speed = isZero ? 0 : currentSpeed;
        UpdateSpeedDisplay();
        RecalculationFuelConsumption();
    }

    private void FixedUpdate() {
        RailwayProbe.Instance.ProbeTheProbe(this);
    }

    private void RecalculationFuelConsumption() {
        if (_squad.GetMainLoco == null) {
            return;
        }

        var dieselLocoObject = _squad.GetMainLoco.data;
        // Idle consumption plus the maximum scaled by the eased throttle, not the raw input.
        currentFuelConsumption = dieselLocoObject.fuelConsumptionIddle +
                                 (dieselLocoObject.fuelConsumptionMax * CurrentThrottleState);
    }
}

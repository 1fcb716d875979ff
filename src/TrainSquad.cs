using System.Collections;
using System.Collections.Generic;
using Jalnovio;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Owns one train's ordered vehicle list and the totals derived from it; RefreshWagonsList must run
/// after any change to vechicles, because the typed lists, the first and last references and the
/// totals are only rebuilt there.
/// </summary>
public class TrainSquad : MonoBehaviour 
{
    public enum SquadState
    {
        Free,
        Controlled,
        AI,
        Finished
    }

    /// <summary>
    /// What is my state.
    /// </summary>
    public SquadState state;
    /// <summary>
    /// If this train is dominant.
    /// </summary>
    public bool isOffsetter { get { return state == SquadState.Controlled; } }

    /// <summary>
    /// Use only kinematic with player squad or with AI squad.
    /// </summary>
    public bool isKinematic;

    /// <summary>
    /// Change squad state and aplay changes.
    /// </summary>
    /// <param name="newState"></param>
    public void SetState(SquadState newState)
    {
        state = newState;
        ApplayState();
    }

    /// <summary>
    /// Aplay changes to new state.
    /// </summary>
    public void ApplayState()
    {
        isKinematic = (state == SquadState.Controlled || state == SquadState.AI) ? true : false;

        // AI: if train have state AI he can use only straight runners
        if (state == SquadState.AI)
        {
            for (int i = 0; i < vechicles.Count; i++)
            {
                vechicles[i].AxleFront.Controller.isStraightRunner = true;
                vechicles[i].AxleBack.Controller.isStraightRunner = true;
            }
        }
    }

    /// <summary>
    /// A copy of information about the squad is need to save on the profil.
    /// </summary>
    public RailwayLaneController.TransformInfo transformInfo; 

    /// <summary>
    /// The profile entry of this squad.
    /// </summary>
    public PlayerSquad playerSquad;

    /// <summary>
    /// A copy of information about the squad is need to save on the profil.
    /// </summary>
    public RailwayLaneController.TransformInfo GetSaveInfo()
    {
        // only the bogie 0 can remember the position of spline
        return firstAxle.Controller.info.GetSaveCopy();
    }

    /// <summary>
    /// A copy of information about the squad is need to save on the profil.
    /// </summary>
    public void SetSaveInfo(RailwayLaneController.TransformInfo sourceInfo, out float distanceFromSource)
    {
        // The saved position is restored with a 100 limit, and the vehicles are then placed from
        // it.
        transformInfo = RailwayLaneController.TransformInfo.RecoverFromSaveCopy(sourceInfo, out distanceFromSource, 100f);
        ResetWagons();
    }

    /// <summary>
    /// From the list of carriages select only locomotives; locomotives without fuel are always taken, the others only if skipSecondaryModul is not set.
    /// </summary>
    /// <param name="skipSecondaryModul">Uncheck fuel on running only with a secondary modul </param>
    public List<TrainLocomotivePseudoPhysic> getOnlyLocomotives(bool skipSecondaryModul = false) {

        List<TrainLocomotivePseudoPhysic> LocoList = new List<TrainLocomotivePseudoPhysic>();

        foreach (TrainLocomotivePseudoPhysic Loco in onlyLocomotives) {

            // Locomotives with noFuel are always kept; fuelled ones are dropped when
            // skipSecondaryModul is set.
            if (Loco.noFuel) {
                // only secondary modul
                LocoList.Add(Loco);
            }
            else {
                if (!skipSecondaryModul)
                    // primary modul
                    LocoList.Add(Loco);
            }

        }
        return LocoList;
    }
    /// <summary>
    /// When all wagons in squad are removed, the squad can disappears.
    /// </summary>
    public bool isEmpty { get { return vechicles.Count == 0; } }

    /// <summary>
    /// The main locomotive in the train. "Opiekuje się" all commands on brake and throttle lever.
    /// </summary>
    public TrainLocomotivePseudoPhysic GetMainLoco { get { return mainLoco; } }
    /// <summary>
    /// The first wagon or null.
    /// </summary>
    public TrainWagonPseudoPhysic GetFirstWagon { get { return firstWagon; } }
    /// <summary>
    /// The first vechicle - attach to front bogie.
    /// </summary>
    public RailVehicle GetFirstVechicle { get { return firstVechicle; } }
    /// <summary>
    /// The last vechicle - attach to back bogie.
    /// </summary>
    public RailVehicle GetLastVechicle { get { return lastVechicle; } }
    /// <summary>
    /// The first axle box - front bogie.
    /// </summary>
    public TrainAxleboxPseudoPhysic GetFirstAxle { get { return firstAxle; } }
    /// <summary>
    /// The last axle box - back bogie.
    /// </summary>
    public TrainAxleboxPseudoPhysic GetLastAxle { get { return lastAxle; } }
    /// <summary>
    /// The first joint - front joint.
    /// </summary>
    public TrainJoint GetFirstJoint { get { return firstJoint; } }
    /// <summary>
    /// The last joint - back joint.
    /// </summary>
    public TrainJoint GetLastJoint { get { return lastJoint; } }

    [Header("consts")]
    [Header("speed/power")]
    public float totalMass = 0.0f;
    public float maxSpeed;
    public float fuelCutSpeed;
    public float maxEnginePower;
    public float maxEngineForce = 0.0f;

    [Header("brakes")]
    public float maxLocosServiceBrakeForce = 0.0f;
    public float maxWaggonsServiceBrakeForce = 0.0f;
    public float maxDynamicBrakeEfficiency = 0.0f;
    [Header("drag")]
    public float AerodynamicDragFactor = 0.0f;
    public float RollingDragFactor = 0.0f;
    public float FrictionDragFactor = 0.0f;
    [Header("additional")]
    public bool isOnTurntable = false;
    public bool inDetachZone = false;

    private bool _initialised = false;

    private TrainLocomotivePseudoPhysic mainLoco;
    private TrainWagonPseudoPhysic firstWagon;
    private RailVehicle firstVechicle;
    private RailVehicle lastVechicle;
    private TrainAxleboxPseudoPhysic firstAxle;
    private TrainAxleboxPseudoPhysic lastAxle;
    private TrainJoint firstJoint;
    private TrainJoint lastJoint;

    /// <summary>
    /// List of carriages containing all locomotives and wagons.
    /// </summary>
    public List<RailVehicle> vechicles; 
    /// <summary>
    /// List of carriages containing only locomotives.
    /// </summary>
    public List<TrainLocomotivePseudoPhysic> onlyLocomotives;

    /// <summary>
    /// List of lococomotives fuel.
    /// </summary>
    public List<TrainFuel> locoFuel;
    /// <summary>
    /// List of carriages containing only wagons.
    /// </summary>
    public List<TrainWagonPseudoPhysic> onlyWaggons; 

    /// <summary>
    /// Initialisation status.
    /// </summary>
    public bool Initialised { get { return _initialised; } }

    public float squadFuel;
    public float maxSquadFuel;

    #region Unity

    private void Awake() {
        GetWaggonsFromChildren();
        if (vechicles.Count == 0) {
            return;
        }
    }
    private void OnEnable() {
        // Subscribes on every enable and unsubscribes in OnDisable, so no handler is added twice.
        GameEvents.OnTimeChanged += UpdateFuel;
        TrainEvents.OnFuelEnd += FuelEnd;
        TrainEvents.OnRefuelTrain += RefuelTrain;
        TrainEvents.OnPlayerTrainSpawn += FuelReset;
        GameEvents.OnTrainLoaded += TrainLoaded;

        // A squad made with CreateNewSquad() has no vehicles yet, so the list setup waits for
        // whoever adds them.
        if (vechicles == null || vechicles.Count == 0)
            return;
        RefreshWagonsList();
        ResetWagons();
        Initialise();
    }
    private void OnDisable() {
        GameEvents.OnTimeChanged -= UpdateFuel;
        TrainEvents.OnFuelEnd -= FuelEnd;
        TrainEvents.OnRefuelTrain -= RefuelTrain;
        TrainEvents.OnPlayerTrainSpawn -= FuelReset;
        GameEvents.OnTrainLoaded -= TrainLoaded;
    }

    private void Start() {
        // don't log AI squad
        if (state != SquadState.AI)
            StartCoroutine(WriteSquadPositionFromGameToProfile());
    }

    #endregion

    private void FuelReset(TrainSquad squad) {
        UpdateFuel();
    }

    private void FuelEnd() {
        RecalculateConstraints();
    }

    private void TrainLoaded(MissionSlot mission) {
        RecalculateConstraints();
    }

    /// <summary>
    /// Recalculate Mass, Speed and Engine Power when changed
    /// </summary>
    private void RecalculateConstraints() {
        //Wylicza masę pociągu, maksymalną prędkość, całkowitą moc silnika na podstawi dostepnego paliwa dla wszystkich połączonych lokomotyw
        ClearConstraints();
        // ClearConstraints has to run first, because the mass, force and brake steps only add onto
        // the fields.
        RecalculateConstraintsMass();
        RecalculateConstraintsSpeed();

        for (int i = 0; i < onlyLocomotives.Count; i++) {
            // Only locomotives with a player diesel entry and fuel above zero add power, tractive
            // effort and brake force, so an empty tank takes its locomotive out of the totals.
            if (onlyLocomotives[i].GetPlayerDieselLoco != null && onlyLocomotives[i].GetPlayerDieselLoco.GetCurrentFuelAmount() > 0.0f) {
                DieselLocoObject so = (DieselLocoObject)onlyLocomotives[i].GetPlayerDieselLoco.railVehicleSO;
                maxEnginePower += so.power;
                maxEngineForce += so.tractiveEffortStart;
                maxLocosServiceBrakeForce += so.BrakeForce;
                // With a 0 maxSpeed the division gives infinity or NaN.
                maxDynamicBrakeEfficiency += 0.3f * so.BrakeForce / maxSpeed;
            }
        }

        for (int i = 0; i < onlyWaggons.Count; i++) {
            maxWaggonsServiceBrakeForce += onlyWaggons[i].data.BrakeForce;
        }

        RecalculateDragFactors();
    }
    private void RecalculateConstraintsMass() {
        for (int i = 0; i < vechicles.Count; i++) {
            if (vechicles[i].GetPlayerVehicle != null) {
                vechicles[i].withLoadMass = vechicles[i].GetPlayerVehicle.GetTotalMass();
                totalMass += vechicles[i].withLoadMass;
            }
        }
    }
    // fuelCutSpeed - It is a speed at which the engine fuel is reduced while driving at a speed exceeding the set value
    private void RecalculateConstraintsSpeed() {
        maxSpeed = 0.0f;
        fuelCutSpeed = 0.0f;
        // take only first locomotive.
        if (onlyLocomotives.Count > 0) {
            // Data speeds are divided by 3.6, turning km/h into m/s; 120 km/h gives about 33.3
            // m/s. Only the first locomotive in list order sets the limit, even when several are
            // coupled.
            maxSpeed = onlyLocomotives[0].data.maxSpeed / 3.6f;
            fuelCutSpeed = onlyLocomotives[0].data.fuelCutSpeed / 3.6f;
        }
    }

    /// <summary>
    /// Clear all constrants variables
    /// </summary>
    private void ClearConstraints() {
        totalMass = 0.0f;
        maxSpeed = 0.0f;
        maxEnginePower = 0.0f;
        maxEngineForce = 0.0f;

        maxLocosServiceBrakeForce = 0.0f;
        maxWaggonsServiceBrakeForce = 0.0f;
        maxDynamicBrakeEfficiency = 0.0f;

        AerodynamicDragFactor = 0.0f;
        RollingDragFactor = 0.0f;
        FrictionDragFactor = 0.0f;
    }
    
    /// <summary>
    /// Recalculate AerodynamicDragFactor, RollingDragFactor and FrictionDragFactor from all wagons 
    /// </summary>
    private void RecalculateDragFactors() {
        AerodynamicDragFactor = 0.0f;
        RollingDragFactor = 0.0f;
        FrictionDragFactor = 0.0f;

        for (int i = 0; i < onlyLocomotives.Count; i++) {
            AerodynamicDragFactor += onlyLocomotives[i].data.airDragSide;
            RollingDragFactor += onlyLocomotives[i].data.rollingDrag;
            FrictionDragFactor += onlyLocomotives[i].data.FrictionDrag;
        }

        for (int i = 0; i < onlyWaggons.Count; i++) {
            AerodynamicDragFactor += onlyWaggons[i].data.airDragSide;
            RollingDragFactor += onlyWaggons[i].data.rollingDrag;
            FrictionDragFactor += onlyWaggons[i].data.FrictionDrag;
        }
        
    }

    /// <summary>
    /// Set paramateres forom data SO railvehicle
    /// </summary>
    public void Initialise() {
        squadFuel = 0;
        maxSquadFuel = 0;
        for (int i = 0; i < vechicles.Count; i++) {
            if (vechicles[i] is TrainLocomotivePseudoPhysic) { // jeśli lokomotywa
                TrainLocomotivePseudoPhysic loc = (TrainLocomotivePseudoPhysic)vechicles[i];
                loc.LoadDataFromSO(loc.data);
                if (loc.GetComponent<TrainFuel>() != null) {
                    // The sums start from zero above, so calling this again counts the fuel once.
                    squadFuel += loc.GetComponent<TrainFuel>().currentFuel;
                    maxSquadFuel += loc.GetComponent<TrainFuel>().maxFuel;
                }
            }
            else if (vechicles[i] is TrainWagonPseudoPhysic) { // jeśli wagon
                TrainWagonPseudoPhysic wagon = (TrainWagonPseudoPhysic)vechicles[i];
                wagon.LoadDataFromSO(wagon.data);
            }
        }

        _initialised = true;
    }

    /// <summary>
    /// Adds wagons to squad in a Unity way.
    /// </summary>
    public void GetWaggonsFromChildren() {
        vechicles = new List<RailVehicle>(GetComponentsInChildren<RailVehicle>());
    }

    /// <summary>
    /// Clears all lists of locomotives and wagons.
    /// </summary>
    public void ClearAllLists() {
        vechicles = new List<RailVehicle>();
        onlyLocomotives = new List<TrainLocomotivePseudoPhysic>();
        onlyWaggons = new List<TrainWagonPseudoPhysic>();

        mainLoco = null;
        firstWagon = null;
        firstVechicle = null;
        lastVechicle = null;
        firstAxle = null;
        lastAxle = null;
        firstJoint = null;
        lastJoint = null;
    }

    public void RefuelTrain() {
        for (int i = 0; i < onlyLocomotives.Count; i++) {
            if (onlyLocomotives[i].gameObject.GetComponent<TrainFuel>() != null) {
                onlyLocomotives[i].gameObject.GetComponent<TrainFuel>().RefuelTrain();
            }
        }
        RecalculateConstraints();
        UpdateFuel();
    }

    /// <summary>
    /// Sums the current and max fuel of all locomotives of the controlled squad. Called on time change.
    /// </summary>
    public void UpdateFuel() {
        if (state != SquadState.Controlled)
            return;

        // A controlled squad with no TrainFuel components has no fuel to sum.
        if (locoFuel.Count == 0)
            return;
        float fuel = locoFuel[0].currentFuel;
        float maxFuel = locoFuel[0].maxFuel;
        if (locoFuel.Count > 0) {
            //sum all fuels and max fuels
            for (int i = 1; i < locoFuel.Count; i++) {
                fuel += locoFuel[i].currentFuel;
                maxFuel += locoFuel[i].maxFuel;
            }
        }
        squadFuel = fuel;
        maxSquadFuel = maxFuel;

        // A total of zero or less raises FuelEnd on every call, and so on every time change, until
        // fuel is added.
        if (squadFuel <= 0) {
            needRefuel = true;
            if (needRefuel) {
                TrainEvents.Instance.FuelEnd();
                needRefuel = false;
            }
        }
    }

    /// <summary>
    /// Refreshes all needed things when wagons have changed.
    /// </summary>
    public void RefreshWagonsList() {
        // Odświeża listy
        onlyLocomotives = new List<TrainLocomotivePseudoPhysic>();
        onlyWaggons = new List<TrainWagonPseudoPhysic>();
        locoFuel = new List<TrainFuel>();
        foreach (RailVehicle v in vechicles) {
            if (v is TrainLocomotivePseudoPhysic) { // jeśli lokomotywa
                onlyLocomotives.Add((TrainLocomotivePseudoPhysic)v);
                if (v.GetComponent<TrainFuel>() != null)
                    locoFuel.Add(v.GetComponent<TrainFuel>());
            }
            if (v is TrainWagonPseudoPhysic) { // jeśli wagon
                onlyWaggons.Add((TrainWagonPseudoPhysic)v);
            }
        }

        if (vechicles.Count > 0) {
            // Zapamiętuje pierwszy i ostatni wagon
            firstVechicle = vechicles[0];
            lastVechicle = vechicles[vechicles.Count - 1];
            firstAxle = firstVechicle.AxleFront;
            lastAxle = lastVechicle.AxleBack;
            firstJoint = firstVechicle.JointFront;
            lastJoint = lastVechicle.JointBack;
        }

        // Zapamiętuje pierwszą lokomotywę
        if (mainLoco == null && onlyLocomotives.Count > 0) {
            mainLoco = onlyLocomotives[0];
        }

        // Zapamiętuje pierwszy wagon
        if (onlyWaggons.Count > 0) {
            firstWagon = onlyWaggons[0];
        }
        else {
            firstWagon = null;
        }

        RecalculateConstraints();
        ApplayState();
    }

    /// <summary>
    /// Reset all the bogies positions.
    /// </summary>
    public void ResetWagons() {
        if (isEmpty)
            return;

        // The front vehicle is placed from transformInfo and each following vehicle from the one
        // before it, so the list order must run from front to back.
        firstVechicle.ResetWagonPosition(transformInfo, isOffsetter);
        for (int i = 1; i < vechicles.Count; i++) {
            vechicles[i].ResetWagonPositionByPrevious(vechicles[i - 1]);
        }
    }

    public static TrainSquad CreateNewSquad() {
        TrainSquad squad = new GameObject("newSquad").AddComponent<TrainSquad>();
        squad.transformInfo = new RailwayLaneController.TransformInfo();
        return squad;
    }

    public static TrainSquad CreateNewSquad(RailVehicle[] waggons) {
        TrainSquad squad = new GameObject("newSquad").AddComponent<TrainSquad>();
        squad.transformInfo = new RailwayLaneController.TransformInfo(waggons[0].AxleFront.Controller.info);
        squad.AddWaggons(waggons);
        squad.RefreshWagonsList();
        squad.ResetWagons();
        squad.Initialise();
        return squad;

    }

    /// <summary>
    /// splitIndex is the index of the last vehicle in the first part. Nothing happens unless the
    /// second part keeps at least one vehicle; with 5 vehicles, index 3 gives parts of 4 and 1, and
    /// index 4 returns.
    /// </summary>
    public void SplitSquad(int splitIndex) {

        int numberOfVechicles = splitIndex + 1;
        if (numberOfVechicles > vechicles.Count - 1) {
            return;
        }

        RailVehicle[] first = new RailVehicle[numberOfVechicles];
        RailVehicle[] second = new RailVehicle[vechicles.Count - numberOfVechicles];

        vechicles.CopyTo(0, first, 0, numberOfVechicles);
        vechicles.CopyTo(numberOfVechicles, second, 0, vechicles.Count - numberOfVechicles);

        bool isMainLocoInFirst = false;
        for (int i = 0; i < first.Length; i++) {
            if (first[i] == mainLoco) {
                isMainLocoInFirst = true;
                break;
            }
        }

        vechicles.Clear();

        TrainSquad lokomotywowozPierwszyt = null;
        TrainSquad lokomotywowozDrugit = null;

        // Both track positions are taken from the front axle of each part before any vehicle is
        // moved to another parent.
        RailwayLaneController.TransformInfo firstInfo = new RailwayLaneController.TransformInfo(first[0].AxleFront.Controller.info);
        RailwayLaneController.TransformInfo secondInfo = new RailwayLaneController.TransformInfo(second[0].AxleFront.Controller.info);

        // The part holding mainLoco keeps this component and becomes Controlled; the other part
        // goes to a new object and becomes Free.
        if (isMainLocoInFirst) {
            lokomotywowozPierwszyt = this;

            ImmovableObjects.AttachTransform(lokomotywowozPierwszyt);

            lokomotywowozDrugit = TrainSquad.CreateNewSquad();

            MovableObjects.AttachTransform(lokomotywowozDrugit);
        }
        else {
            lokomotywowozPierwszyt = TrainSquad.CreateNewSquad();
            MovableObjects.AttachTransform(lokomotywowozPierwszyt);

            lokomotywowozDrugit = this;
            ImmovableObjects.AttachTransform(lokomotywowozDrugit);
        }

        // The state is set without ApplayState first, and SetState applies it below once
        // RefreshWagonsList has filled the lists.
        lokomotywowozPierwszyt.state = SquadState.Free;
        lokomotywowozDrugit.state = SquadState.Free;

        lokomotywowozPierwszyt.transformInfo.CopySettings(firstInfo);
        lokomotywowozDrugit.transformInfo.CopySettings(secondInfo);


        lokomotywowozPierwszyt.AddWaggons(first);
        lokomotywowozDrugit.AddWaggons(second);

        lokomotywowozPierwszyt.RefreshWagonsList();
        lokomotywowozDrugit.RefreshWagonsList();

        if (isMainLocoInFirst) {
            lokomotywowozPierwszyt.SetState(SquadState.Controlled);
            lokomotywowozDrugit.SetState(SquadState.Free);
            ReflectSquadsAfterDetach(lokomotywowozPierwszyt, lokomotywowozDrugit);
            TrainEvents.Instance.DetachPlayerTrain(lokomotywowozPierwszyt, lokomotywowozDrugit);
        }
        else {
            lokomotywowozPierwszyt.SetState(SquadState.Free);
            lokomotywowozDrugit.SetState(SquadState.Controlled);
            ReflectSquadsAfterDetach(lokomotywowozDrugit, lokomotywowozPierwszyt);
            TrainEvents.Instance.DetachPlayerTrain(lokomotywowozDrugit, lokomotywowozPierwszyt);
        }
    }


    private void ReflectSquadsAfterDetach(TrainSquad playerNewSquad, TrainSquad otherSquad) {
        // The profile entry of the player squad is updated from the controlled part; the free part
        // gets a new profile entry.
        GameController.Instance.currentProfile.playerSquad.ReflectSquadFromGameToProfile(playerNewSquad);

        PlayerSquad newPlayerSquad = new PlayerSquad();
        newPlayerSquad.transformInfo = new RailwayLaneController.TransformInfo();
        newPlayerSquad.ReflectSquadFromGameToProfile(otherSquad);

        GameController.Instance.currentProfile.playerSquads.Add(newPlayerSquad);
    }

    bool IsSquadLockedAfterFreightMission() {
        foreach (TrainWagonPseudoPhysic w in onlyWaggons) {
            if (((PlayerWagon)w.GetComponent<TrainWagonMissionSlot>().playerVehicle).lockedAfterFreightMission) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps momentum: v' = m1·v / (m1 + m2 + 0.1). With 100 t at 10 m/s joining 100 t, v' is just
    /// under 5 m/s. The extra 0.1 stops division by zero when both masses are 0. Only the
    /// TrainEngine on this object is read and set.
    /// </summary>
    void zasadaZachowaniaPedu(TrainSquad s1, TrainSquad s2) {
        TrainEngine engine = GetComponent<TrainEngine>();
        float currentSpeed = engine.currentSpeed;
        engine.currentSpeed = (s1.totalMass * currentSpeed) / (s1.totalMass + s2.totalMass + 0.1f) ;
    }

    private void AddWaggons(RailVehicle[] newWaggons) {
        vechicles.AddRange(newWaggons);

        // Every vehicle is set as a child again, including the ones already here.
        foreach (var w in vechicles) {
            w.transform.SetParent(transform);
        }
    }

    /// <summary>
    /// The coupling sound plays even when the coupling is refused because either squad is locked
    /// after a freight mission.
    /// </summary>
    public void AddSecondSquad(TrainSquad secondSquad, TrainJoint primaryJoint, TrainJoint secondaryJoint) {

        TrainEvents.Instance.AttachTrainSound(gameObject);
        if (IsSquadLockedAfterFreightMission() || secondSquad.IsSquadLockedAfterFreightMission()) {
            TrainEvents.Instance.TrainHitObstacle();
            return;
        }

        // Each joint is compared with the front joint of its own squad to choose which end joins
        // which.
        AddSecondSquad(secondSquad, primaryJoint == this.firstJoint, secondaryJoint == secondSquad.firstJoint);
    }

    // `atBeginOrAtEnd` means that joint is in first or last vehicle
    // `fromBeginOrFromEnd` means that first joint to second is from first or last vehicle
    public void AddSecondSquad(TrainSquad secondSquad, bool atBeginOrAtEnd, bool fromBeginOrFromEnd) {

        // zasada zachowania pędu
        zasadaZachowaniaPedu(this, secondSquad);

        TrainEvents.Instance.AttachPlayerTrain(this, secondSquad);

        // The front axle position is taken before vehicles are put at the front, so the
        // splinePosition shifts below start from the old front.
        this.transformInfo.CopySettings(this.firstAxle.Controller.info);

        RailwayLaneController.TransformInfo copyTransformInfo = new RailwayLaneController.TransformInfo();
        if (atBeginOrAtEnd) {
            if (fromBeginOrFromEnd) {
                copyTransformInfo.CopySettings(secondSquad.lastAxle.Controller.info, true, true);
            }
            else {
                copyTransformInfo.CopySettings(secondSquad.firstAxle.Controller.info, false, true);
            }
        }
        else {
            copyTransformInfo.CopySettings(this.firstAxle.Controller.info, false, true);
        }

        // Vehicles are taken from the second squad one at a time and added at the matching end, so
        // their order reverses when needed to keep the joined list running from front to back.
        while (secondSquad.isEmpty == false) {
            RailVehicle wagon = null;
            if (fromBeginOrFromEnd) {
                wagon = secondSquad.vechicles[0];
                secondSquad.vechicles.Remove(wagon);
            }
            else {
                wagon = secondSquad.vechicles[secondSquad.vechicles.Count - 1];
                secondSquad.vechicles.Remove(wagon);
            }

            wagon.transform.SetParent(transform);

            if (atBeginOrAtEnd == false) {
                vechicles.Add(wagon);
            }
            else {
                vechicles.Insert(0, wagon);
                // Each vehicle put at the front moves the start of the squad along the spline by
                // its length, against the spline direction when it is reverted.
                transformInfo.splinePosition += transformInfo.revertedSplineDirection ? -wagon.totalLength : wagon.totalLength;
            }
        }

        // This overwrites the position built in the loop with the one chosen before it.
        transformInfo.CopySettings(copyTransformInfo);

        RefreshWagonsList();
        ResetWagons();
        // The profile has to be merged before Destroy, because it reads secondSquad.playerSquad.
        AttachSquadInProfile(secondSquad);
        Destroy(secondSquad.gameObject);
    }

    private void AttachSquadInProfile(TrainSquad gameSquad) {
        // The profile list is rebuilt from the joined vehicles, so it keeps their front-to-back
        // order also when the second squad came in at the front or reversed.
        playerSquad.ReflectSquadFromGameToProfile(this);
        GameController.Instance.currentProfile.playerSquads.Remove(gameSquad.playerSquad);
    }


    /// <summary>
    /// Past the end the last vehicle comes back; a vehicle not in the list comes back as it is;
    /// null gives the first wagon.
    /// </summary>
    public RailVehicle GetNextWagon(RailVehicle current) {
        if (vechicles != null) {
            if (current == null)
                return firstWagon;
            for (int i = 0; i < vechicles.Count; i++) {
                if (vechicles[i] == current) {
                    i++;
                    if (i >= vechicles.Count)
                        i = vechicles.Count - 1;
                    return vechicles[i];
                }
            }
        }

        return current;
    }

    /// <summary>
    /// Before the start the first vehicle comes back; null gives the first wagon, not a locomotive.
    /// </summary>
    public RailVehicle GetPrevWagon(RailVehicle current) {
        if (vechicles != null) {
            if (current == null)
                return firstWagon;
            for (int i = 0; i < vechicles.Count; i++) {
                if (vechicles[i] == current) {
                    i--;
                    if (i < 0)
                        i = 0;
                    return vechicles[i];
                }
            }
        }

        return current;
    }

    /// <summary>
    /// Get a particular wagon position: wagon plus the TrainSquad squad. Used wichich wagon is nearest the Loco
    /// </summary>
    public int GetIndexOfWagon(TrainWagonPseudoPhysic wagon) {
        for (int i = 0; i < vechicles.Count; i++) {
            if (wagon == vechicles[i]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Get wagon that nearest to loco.
    /// </summary>
    /// <returns>Wagon nearest to loco.</returns>
    public TrainWagonPseudoPhysic GetNearestToLocoWagon() {
        if (onlyWaggons.Count == 0) {
            Debug.LogError("Brak wagonow");
            return null;
        }
        if (mainLoco == null) {
            Debug.LogError("Gdzie do ch... jest lokomotywa?");
            return null;
        }

        float minimalDistance = float.MaxValue;
        TrainWagonPseudoPhysic nearestToLoco = null;

        foreach (TrainWagonPseudoPhysic w in onlyWaggons) {
            float distance = Vector3.Distance(w.Body.transform.position, mainLoco.Body.transform.position);
            if (distance < minimalDistance) {
                minimalDistance = distance;
                nearestToLoco = w;
            }
        }

        return nearestToLoco;
    }

    public TrainWagonPseudoPhysic GetFurthestToLocoWagon() {
        if (onlyWaggons.Count == 0) {
            Debug.LogError("Brak wagonow");
            return null;
        }
        if (mainLoco == null) {
            Debug.LogError("Gdzie do ch... jest lokomotywa?");
            return null;
        }

        // The search starts at 0, so if every wagon is at the loco position the result is null.
        float maximalDistance = 0.0f;
        TrainWagonPseudoPhysic furthestToLoco = null;

        foreach (TrainWagonPseudoPhysic w in onlyWaggons) {
            float distance = Vector3.Distance(w.Body.transform.position, mainLoco.Body.transform.position);
            if (distance > maximalDistance) {
                maximalDistance = distance;
                furthestToLoco = w;
            }
        }

        return furthestToLoco;
    }

    WaitForSeconds writePositionDelay = new WaitForSeconds(1.0f);
    bool needRefuel;
    public float timer;

    /// <summary>
    /// Once a second it copies the front-axle position into the profile. Start only runs it for
    /// squads that are not AI, and the loop stops only when the object is disabled or destroyed.
    /// </summary>
    IEnumerator WriteSquadPositionFromGameToProfile() {
        while (true) {
            yield return writePositionDelay;
            if (playerSquad == null) {
                Debug.LogError("palyer squad reference in train squad = null, skip write position");
            }
            else if (playerSquad.transformInfo == null) {
                Debug.LogError("transformInfo reference in train squad = null, skip write position");
            }
            else if (firstAxle == null) {
                Debug.LogError("firstAxle reference in train squad = null, skip write position");
            }
            else if (firstAxle.Controller.info == null) {
                Debug.LogError("irstAxle.Controller.info reference in train squad = null, skip write position");
            }
            else {
                playerSquad.transformInfo.CopySettings(GetSaveInfo());
            }
        }
    }

    public float GetTrainLenght() {
        float dist = Vector3.Distance(GetFirstJoint.transform.position, GetLastJoint.transform.position);
        Debug.Log("Train length: " + dist);
        return dist;
    }

}

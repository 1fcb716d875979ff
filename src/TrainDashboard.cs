/*
 * Drives the in-game train HUD. It forwards throttle, brake, reverse, time-scale, horn and camera
 * input to HUDEvents, and it reacts to train, game and HUD events by showing or hiding panels and
 * buttons. Slider and toggle listeners and the static event subscriptions are added in OnEnable
 * and removed in OnDisable, while the door, cargo, camera and time-scale button handlers are wired
 * once in Start. The passenger and freight mission panels are never shown together: whichever is
 * set last starts a once-per-second refresh coroutine, and both share one coroutine handle. In
 * station mode the control panel is hidden and door buttons appear after a short delay; opening
 * the doors starts a check that brings back the close button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Jalnovio;

/// <summary>
/// Public fields are assigned in the Inspector, and the Header attributes group them there.
/// </summary>
public class TrainDashboard : MonoBehaviour {

    public GameObject DahsboardControllPanel;
    public Button SpeedButton;
    public Text SpeedText;
    public Text ForcesInfoText;

    [Header("Loco Control")]
    public Toggle ReverseSwitch;
    public SlowSlider ThrottleSlider;
    public SlowSlider BrakeLocoSlider;
    public SlowSlider BreakServiceSlider;
    public ZeroToOneSlider BrakeDynamicSlider;
    public CompoundBrakeSlider compoundBrakeSlider;
    /// <summary>
    /// Backing field for separatedBrakes. It defaults to false, but the setter first runs in Start
    /// or ResetLocoControlSliders, so until then the scene decides which brake sliders are visible.
    /// </summary>
    bool separatedBrakesValue;
    /// <summary>
    /// Shows either the separate service and dynamic sliders or the single compound slider, never
    /// both. Both sets stay subscribed in AttachEventsToInput, so only this visibility decides
    /// which one the player can use.
    /// </summary>
    bool separatedBrakes {
        get {
            return separatedBrakesValue;
        }
        set {
            separatedBrakesValue = value;
            if (separatedBrakesValue) {
                compoundBrakeSlider.gameObject.SetActive(false);
                BreakServiceSlider.gameObject.SetActive(true);
                BrakeDynamicSlider.gameObject.SetActive(true);
            }
            else {
                BreakServiceSlider.gameObject.SetActive(false);
                BrakeDynamicSlider.gameObject.SetActive(false);
                compoundBrakeSlider.gameObject.SetActive(true);
            }
        }
    }
    
    [Header("Time")]
    public Text timeScaleText;
    public Slider TimeScaleSlider;

    [Header("Doors")]
    public RectTransform DoorsRectTransform;
    public Button ButtonOpenDoors;
    public Button ButtonCloseDoors;

    [Header("Camera")]
    public Button CamLastButton;
    public Button CamPrevButton;
    public Button CamNextButton;
    public Button CamFirstButton;
    public Button CamChangeModeButton;
    public RectTransform CamButtonsRectTransform;

    [Header("Other")]
    public Button pauseButton;
    public Button WipersButton;
    public Button HornButton;
    public Button LoadCargoButton;
    public Button UnloadCargoButton;
    /// <summary>
    /// These buttons are hidden on entering station mode and shown again on leaving it.
    /// </summary>
    public List<RectTransform> niceButtons;
    /// <summary>
    /// Each of these texts receives the current station name when station mode begins.
    /// </summary>
    public List<Text> currentStationTextList;
    public GameObject wrongWayLabel;

    [Header("Passenger Mission Info")]
    public RectTransform PasMissionInfo;
    public Text nextStationText;
    public Text timeLeftText;
    public Text distanceText;
    public Text ComfortText;
    /// <summary>
    /// Cached station name, written by SetMission and SetNextPasStationInfo and copied to
    /// nextStationText on each UpdateMissionInfo tick.
    /// </summary>
    string nextStation = string.Empty;

    [Header("Freight Mission Info")]
    public RectTransform FreightMissionInfo;
    public Text freightNextStationText;
    public Text freightTimeLeftText;
    public Text freightDistanceText;
    public Text freightCargoText;

    [Header("Fuel")]
    public Image FuelSlider;
    
    /// <summary>
    /// True when the GameSettings metrics value is 0. Both mission coroutines use it to choose km
    /// or mi formatting, and SetUnits refreshes it whenever the settings change.
    /// </summary>
    bool units_km;
    
    
    private static TrainDashboard _instance;
    /// <summary>
    /// Last requested door state, used by OpenDoors to reject a repeated open or close and by
    /// DoorCheck to decide on the tutorial popup.
    /// </summary>
    bool isDoorOpen = false;

    #region method subscriptions


    /// <summary>
    /// The handlers in this region pass UI input straight to the HUDEvents singleton.
    /// </summary>
    private void SpeedButtonClickFunc() {
        HUDEvents.Instance.SpeedButtonClick();
    }

    private void ReverseSwitchClickFunc(bool value) {
        // The slider value passed in is ignored and the toggle's own isOn is sent instead; if the
        // ReverseSwitch reference is missing, true is sent.
        HUDEvents.Instance.ReverseSwitchClick(ReverseSwitch ? ReverseSwitch.isOn : true);
    }

    private void ThrottleValueChangedFunc(float value) {
        HUDEvents.Instance.ThrottleValueChange(value);
    }

    /// <summary>
    /// Fires on lever input. Any throttle above 0.01 zeroes the dynamic brake: the compound slider
    /// when brakes are combined, otherwise the standalone dynamic slider. For example, 0.005 leaves
    /// the brake alone, while 0.2 resets it.
    /// </summary>
    private void ThrottleLeverMoveFunc(float value) {
        HUDEvents.Instance.ThrottleLeverMove(value);
        if (value > 0.01f) {
            if (!separatedBrakes)
                compoundBrakeSlider.ResetToZero();
            else
                BrakeDynamicSlider.ResetToZero();
        }
    }

    private void BrakeServiceValueChangedFunc(float value) {
        HUDEvents.Instance.BrakeServiceValueChange(value);
    }

    private void BrakeServiceLeverMoveFunc(float value) {
        HUDEvents.Instance.BrakeServiceLeverMove(value);
    }

    private void BrakeDynamicValueChangedFunc(float value) {
        HUDEvents.Instance.BrakeDynamicValueChange(value);
    }

    /// <summary>
    /// Mirror of ThrottleLeverMoveFunc: a dynamic brake above 0.01 zeroes the throttle. Because
    /// both dynamic-brake handlers are added to the same onValueChanged event, every change sends
    /// both HUDEvents calls.
    /// </summary>
    private void BrakeDynamicLeverMoveFunc(float value) {
        HUDEvents.Instance.BrakeDynamicLeverMove(value);
        if (value > 0.01f) {
            ThrottleSlider.ResetToZero();
        }
    }

    private void OnTimeScaleChanged(float value) {
        HUDEvents.Instance.TimeScaleChanged(value);
    }

    #endregion

    /// <summary>
    /// Returns the cached component. When the cache is null, a scene search fills it, and that
    /// search can itself return null if no active dashboard exists.
    /// </summary>
    public static TrainDashboard Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<TrainDashboard>();
            }
            return TrainDashboard._instance;
        }
    }
	
	/// <summary>
	/// Setting the instance in Awake makes it available to other components' Start methods.
	/// </summary>
	void Awake () {
        _instance = this;
	}

    /// <summary>
    /// A metrics value of 0 selects kilometres; any other value selects miles.
    /// </summary>
    private void SetUnits() {
        if (GameSettings.GetInstance().GetMetrics() == 0) {
            units_km = true;
        }
        else {
            units_km = false;
        }
    }
	
	/// <summary>
	/// Order: the one-time button wiring runs first, then units are read. The brake layout is
	/// applied only when the controller, the squad and the main loco all exist; otherwise the
	/// setter does not run.
	/// </summary>
	void Start () 
    {
        AttachEventsToInputJustOnce();
        SetUnits();

        if (GameController.Instance != null && GameController.Instance.CurrentTrainSquad != null && GameController.Instance.CurrentTrainSquad.GetMainLoco != null) {
            separatedBrakes = GameController.Instance.CurrentTrainSquad.GetMainLoco.data.separatedDynamicBrake;
        }
	}

    /// <summary>
    /// Every subscription added here has a matching removal in OnDisable, so disabling and
    /// re-enabling the component does not stack handlers.
    /// </summary>
    void OnEnable()
    {
        _instance = this;
        AttachEventsToInput();
        // Station
        TrainEvents.OnStationModeEnable += StationModeEnable;
        TrainEvents.OnStationModeDisable += StationModeDisable;

        // hide/show
        HUDEvents.OnHideUIcontrollPanel += HideUIcontrollPanel;
        HUDEvents.OnShowUIcontrollPanel += ShowUIcontrollPanel;

        // reverse
        TrainEvents.OnLocoStartMoving += DisableReverseSwitch;
        TrainEvents.OnLocoStopMoving += EnableReverseSwitch;

        // load cargo hint
        GameEvents.OnTrainReadyForLoadCargo += ShowLoadCargoButton;
        // OnLocoStartMoving has three handlers here: it locks the reverse switch and hides both
        // cargo buttons.
        TrainEvents.OnLocoStartMoving += HideLoadCargoButton;
        GameEvents.OnTrainLoaded += HideLoadCargoButtonM;

        // unload freight cargo
        TrainEvents.OnLocoStartMoving += HideUnloadCargoButton;
        GameEvents.OnTrainUnloaded += HideUnloadCargoButtonM;
        GameEvents.OnFreightTrainReadyForDetach += ShowUnloadCargoButton;
        GameEvents.OnCancelFreightMission += HideUnloadCargoButtonM;
        GameEvents.OnCancelFreightMission += HideLoadCargoButtonM;

        // displayed mission info
        GameEvents.OnPasMissionElementChange += SetMission;
        GameEvents.OnDisplayFreightMission += SetFreightMission;
        
        // spawn player train
        TrainEvents.OnPlayerTrainSpawn += ResetLocoControlSliders;

        // fuel
        GameEvents.OnTimeChanged += UpdateFuel;
        TrainEvents.OnFuelEnd += EndFuel;
        TrainEvents.OnRefuelTrain += RefuelTrain;
        
        // wrong direction
        GameEvents.OnWrongDirection += SetTrainWrongDirection;

        // metric changes
        GameSettings.OnGameSettingsChanged += SetUnits;

        // comfort recalculation
        TrainEvents.OnComfortChanged += ComfortChanged;

        // Makes the camera buttons match the current camera mode as soon as the component is
        // enabled.
        ShowHideCamButtons();
        
        // Outside career selection, any active mission is shown right away instead of waiting for
        // the next event. If both missions exist, the freight call runs second, so it hides the
        // passenger panel and replaces the passenger refresh coroutine through the shared handle.
        if (GameController.Instance.gameState != GameController.GameState.CAREER_SELECT) {
            if (GameController.Instance.currentProfile.currentPasMission != null) {
                SetMission(GameController.Instance.currentProfile.currentPasMission);
            }

            if (GameController.Instance.GetSelectedFreightMission() != null) {
                SetFreightMission(GameController.Instance.GetSelectedFreightMission());
            }
        }
    }

    /// <summary>
    /// Removes the same delegates OnEnable added. Static events would otherwise keep calling into
    /// this component after it is disabled.
    /// </summary>
    void OnDisable()
    {
        DetachEventsToInput();


        // Station
        TrainEvents.OnStationModeEnable -= StationModeEnable;
        TrainEvents.OnStationModeDisable -= StationModeDisable;

        // hide/show
        HUDEvents.OnHideUIcontrollPanel -= HideUIcontrollPanel;
        HUDEvents.OnShowUIcontrollPanel -= ShowUIcontrollPanel;

        // reverse
        TrainEvents.OnLocoStartMoving -= DisableReverseSwitch;
        TrainEvents.OnLocoStopMoving -= EnableReverseSwitch;

        // load cargo hint
        GameEvents.OnTrainReadyForLoadCargo -= ShowLoadCargoButton;
        TrainEvents.OnLocoStartMoving -= HideLoadCargoButton;
        GameEvents.OnTrainLoaded -= HideLoadCargoButtonM;

        // unload freight cargo
        TrainEvents.OnLocoStartMoving -= HideUnloadCargoButton;
        GameEvents.OnTrainUnloaded -= HideUnloadCargoButtonM;
        GameEvents.OnFreightTrainReadyForDetach -= ShowUnloadCargoButton;
        GameEvents.OnCancelFreightMission -= HideUnloadCargoButtonM;
        GameEvents.OnCancelFreightMission -= HideLoadCargoButtonM;

        // displayed mission info
        GameEvents.OnPasMissionElementChange -= SetMission;
        GameEvents.OnDisplayFreightMission -= SetFreightMission;

        // spawn player train
        TrainEvents.OnPlayerTrainSpawn -= ResetLocoControlSliders;

        // fuel
        GameEvents.OnTimeChanged -= UpdateFuel;
        TrainEvents.OnFuelEnd -= EndFuel;
        TrainEvents.OnRefuelTrain -= RefuelTrain;

        // wrong direction
        GameEvents.OnWrongDirection -= SetTrainWrongDirection;

        // metric changes
        GameSettings.OnGameSettingsChanged -= SetUnits;

        // comfort recalculation
        TrainEvents.OnComfortChanged -= ComfortChanged;
    }
	
    /// <summary>
    /// Refuels the squad first, then sets the gauge to fuel over capacity, so a full tank shows 1.
    /// Image.fillAmount clamps the value to the 0 to 1 range.
    /// </summary>
    private void RefuelTrain() {
        GameController.Instance.CurrentTrainSquad.RefuelTrain();
        float fuelAmount = GameController.Instance.CurrentTrainSquad.squadFuel / GameController.Instance.CurrentTrainSquad.maxSquadFuel;
        FuelSlider.fillAmount = fuelAmount;
    }

    private void EndFuel () {
        FuelSlider.fillAmount = 0;
    }

    /// <summary>
    /// Runs on every OnTimeChanged event and uses the same fuel-over-capacity ratio as RefuelTrain.
    /// </summary>
    private void UpdateFuel () {
        float fuelAmount = GameController.Instance.CurrentTrainSquad.squadFuel / GameController.Instance.CurrentTrainSquad.maxSquadFuel;
        FuelSlider.fillAmount = fuelAmount;
    }

    /// <summary>
    /// Called when the player's train spawns. The inner Slider of BrakeLocoSlider is zeroed
    /// directly as well as through ResetToZero, and the reverse toggle is reset through its
    /// DirectionButton. The brake layout is taken from the new main loco, and the previous layout
    /// is kept if there is none.
    /// </summary>
    public void ResetLocoControlSliders(TrainSquad ts)
    {
        ThrottleSlider.ResetToZero();
        BrakeLocoSlider.GetComponentInChildren<Slider>().value = 0f;
        BrakeLocoSlider.ResetToZero();
        BreakServiceSlider.ResetToZero();
        BrakeDynamicSlider.ResetToZero();
        compoundBrakeSlider.ResetToZero();
        ReverseSwitch.GetComponent<DirectionButton>().Set();
        if (ts.GetMainLoco != null) {
            separatedBrakes = ts.GetMainLoco.data.separatedDynamicBrake;
        }
        CamButtonsRectTransform.gameObject.SetActive(true);
    }

    /// <summary>
    /// The reverse switch can be used only while the loco is stopped; the two handlers are paired
    /// to OnLocoStopMoving and OnLocoStartMoving.
    /// </summary>
    private void EnableReverseSwitch()
    {
        if (ReverseSwitch == null)
        {
            Debug.LogError("ReverseSwitch null error");
            return;
        }
        ReverseSwitch.interactable = true;
    }

    private void DisableReverseSwitch()
    {
        if (ReverseSwitch == null)
        {
            Debug.LogError("ReverseSwitch null error");
            return;
        }
        ReverseSwitch.interactable = false;
    }

    /// <summary>
    /// Reads the station name from the passenger mission field, so SetMission must already have
    /// stored a mission. The door buttons appear 0.7 seconds later through ShowOpenDoorButtons.
    /// </summary>
    private void StationModeEnable () {

        foreach (Text t in currentStationTextList) {
            t.text = mission.currentMissionElement.station.stationName;
        }
        foreach (RectTransform n in niceButtons) {
            n.gameObject.SetActive(false);
        }

        HideLocoControlPanel();
        CamButtonsRectTransform.gameObject.SetActive(false);
        StartCoroutine(ShowOpenDoorButtons());
        
    }

    IEnumerator ShowOpenDoorButtons() {
        yield return new WaitForSeconds(0.7f);
        ShowDoorsButtons();
    }

    /// <summary>
    /// Undoes StationModeEnable: it hides the door panel, which brings back the pause button, and
    /// shows the controls and camera buttons again.
    /// </summary>
    private void StationModeDisable()
    {

        foreach (RectTransform n in niceButtons)
        {
            n.gameObject.SetActive(true);
        }

        HideDoorsButtons();
        ShowLocoControlPanel();
        CamButtonsRectTransform.gameObject.SetActive(true);
    }

    /// <summary>
    /// HUD hide and show events and station mode all toggle DahsboardControllPanel, so whichever
    /// runs last decides its state.
    /// </summary>
    private void HideUIcontrollPanel()
    {
        DahsboardControllPanel.SetActive(false);
    }

    private void ShowUIcontrollPanel()
    {
        DahsboardControllPanel.SetActive(true);
    }

    private void HideLocoControlPanel()
    {
        DahsboardControllPanel.SetActive(false);
    }

    private void ShowLocoControlPanel()
    {
        DahsboardControllPanel.SetActive(true);
    }

    /// <summary>
    /// Only the open button is offered at first; DoorCheck reveals the close button later. The
    /// pause button stays hidden while the door panel is visible.
    /// </summary>
    private void ShowDoorsButtons()
    {
        ButtonOpenDoors.gameObject.SetActive(true);
        ButtonCloseDoors.gameObject.SetActive(false);

        DoorsRectTransform.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);

    }

    private void HideDoorsButtons()
    {
        DoorsRectTransform.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);

    }

    /// <summary>
    /// Driver and station camera modes hide the camera buttons, and every other mode shows them.
    /// CamSwitch must be on the main camera.
    /// </summary>
    private void ShowHideCamButtons()
    {
        if (Camera.main == null)
        {
            Debug.LogError("Main camera = null");
            return;
        }
        CamSwitch camSwitch = Camera.main.GetComponent<CamSwitch>();
        if (camSwitch.camMode == CamSwitch.CamMode.DRIVER || camSwitch.camMode == CamSwitch.CamMode.STATION)
        {       
            CamButtonsRectTransform.gameObject.SetActive(false);
        }
        else {
            CamButtonsRectTransform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The overloads that take a MissionSlot exist to match event signatures that pass one; the
    /// parameter is not used.
    /// </summary>
    private void ShowLoadCargoButton(MissionSlot m) {
        LoadCargoButton.gameObject.SetActive(true);
    }

    private void HideLoadCargoButton() {
        LoadCargoButton.gameObject.SetActive(false);
    }

    private void HideLoadCargoButtonM(MissionSlot m) {
        LoadCargoButton.gameObject.SetActive(false);
    }

    private void ShowUnloadCargoButton() {
        UnloadCargoButton.gameObject.SetActive(true);
    }

    private void ShowUnloadCargoButton(MissionSlot m) {
        UnloadCargoButton.gameObject.SetActive(true);
    }

    private void HideUnloadCargoButton() {
        UnloadCargoButton.gameObject.SetActive(false);
    }

    private void HideUnloadCargoButtonM(MissionSlot m) {
        UnloadCargoButton.gameObject.SetActive(false);
    }


    /// <summary>
    /// RemoveAllListeners clears every runtime listener on SpeedButton and ReverseSwitch, not only
    /// the ones this class added. The slider delegates are removed one by one.
    /// </summary>
    private void DetachEventsToInput () {

        SpeedButton.onClick.RemoveAllListeners();

        ReverseSwitch.onValueChanged.RemoveAllListeners();

        ThrottleSlider.OnInputChanged -= ThrottleLeverMoveFunc;
        ThrottleSlider.OnOutputChanged -= ThrottleValueChangedFunc;

        BreakServiceSlider.OnInputChanged -= BrakeServiceLeverMoveFunc;
        BreakServiceSlider.OnOutputChanged -= BrakeServiceValueChangedFunc;

        BrakeDynamicSlider.onValueChanged -= BrakeDynamicValueChangedFunc;
        BrakeDynamicSlider.onValueChanged -= BrakeDynamicLeverMoveFunc;

        compoundBrakeSlider.serviceSlider.OnInputChanged -= BrakeServiceLeverMoveFunc;
        compoundBrakeSlider.serviceSlider.OnOutputChanged -= BrakeServiceValueChangedFunc;
        compoundBrakeSlider.dynamicSlider.onValueChanged -= BrakeDynamicValueChangedFunc;
        compoundBrakeSlider.dynamicSlider.onValueChanged -= BrakeDynamicLeverMoveFunc;

    }

    /// <summary>
    /// The compound slider's inner service and dynamic sliders feed the same handlers as the
    /// standalone ones, so HUDEvents receives the same calls whichever layout is visible.
    /// </summary>
    private void AttachEventsToInput () {

        SpeedButton.onClick.AddListener(SpeedButtonClickFunc);

        ReverseSwitch.onValueChanged.AddListener(ReverseSwitchClickFunc);

        ThrottleSlider.OnInputChanged += ThrottleLeverMoveFunc;
        ThrottleSlider.OnOutputChanged += ThrottleValueChangedFunc;

        BreakServiceSlider.OnInputChanged += BrakeServiceLeverMoveFunc;
        BreakServiceSlider.OnOutputChanged += BrakeServiceValueChangedFunc;

        BrakeDynamicSlider.onValueChanged += BrakeDynamicValueChangedFunc;
        BrakeDynamicSlider.onValueChanged += BrakeDynamicLeverMoveFunc;

        compoundBrakeSlider.serviceSlider.OnInputChanged += BrakeServiceLeverMoveFunc;
        compoundBrakeSlider.serviceSlider.OnOutputChanged += BrakeServiceValueChangedFunc;
        compoundBrakeSlider.dynamicSlider.onValueChanged += BrakeDynamicValueChangedFunc;
        compoundBrakeSlider.dynamicSlider.onValueChanged += BrakeDynamicLeverMoveFunc;
    }




    /// <summary>
    /// Called only from Start, which Unity runs once per component. The door and cargo buttons are
    /// cleared first, so only these lambdas remain on them.
    /// </summary>
    private void AttachEventsToInputJustOnce() {

        TimeScaleSlider.onValueChanged.AddListener(OnTimeScaleChanged);

        ButtonOpenDoors.onClick.RemoveAllListeners();
        ButtonCloseDoors.onClick.RemoveAllListeners();
        LoadCargoButton.onClick.RemoveAllListeners();
        UnloadCargoButton.onClick.RemoveAllListeners();

        ButtonOpenDoors.onClick.AddListener(() => {
            OpenDoors(true);
        });
        ButtonCloseDoors.onClick.AddListener(() => {
            OpenDoors(false);
        });

        LoadCargoButton.onClick.AddListener(() => {
            PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("FreightMissionBegin"));
        });

        UnloadCargoButton.onClick.AddListener(() => {
            FreightMissionEnd();
        });

        CamLastButton.onClick.AddListener(() => {
            CamMove(HUDEvents.CamMoveType.LAST);
        });
        CamNextButton.onClick.AddListener(() => { 
            CamMove(HUDEvents.CamMoveType.NEXT);
        });
        CamPrevButton.onClick.AddListener(() => { 
            CamMove(HUDEvents.CamMoveType.PREV);
        });
        CamFirstButton.onClick.AddListener(() => {
            CamMove(HUDEvents.CamMoveType.FIRST);
        });

        CamChangeModeButton.onClick.AddListener(() => {
            ChangeCameraMode();
        });
        // UnityEvent listeners run in the order they are added, so the camera-button visibility is
        // updated after the mode-change request on the same click.
        CamChangeModeButton.onClick.AddListener(() => {
            ShowHideCamButtons();
        });
    }
    
    /// <summary>
    /// Camera moves and mode changes are ignored while the train is in a tunnel.
    /// </summary>
    private void CamMove(HUDEvents.CamMoveType type) {

        if (!GameController.Instance.inTunnel)
            HUDEvents.Instance.CameraMove(type);
    }

    private void ChangeCameraMode() {
        if (!GameController.Instance.inTunnel)
            HUDEvents.Instance.CameraChangeMode(true);
    }

    public void HornOn() {
        HUDEvents.Instance.HornPlaySound();
    }

    public void HornOff() {
        HUDEvents.Instance.HornStopSound();
    }

    /// <summary>
    /// A repeated request, such as opening doors that are already open, only logs an error.
    /// Otherwise the door timer is reset, the open button is hidden and the new state is stored.
    /// Opening advances the displayed station and clears the GPS target, while closing points the
    /// GPS back at the mission. DoorCheck then runs after either action.
    /// </summary>
    private void OpenDoors (bool open) {

        if (isDoorOpen && open) {
            Debug.LogError("Doors already opened!");
            return;
        }
        if (!isDoorOpen && !open) {
            Debug.LogError("Doors already closed!");
            return;
        }

        openDoorTime = 0;
        ButtonOpenDoors.gameObject.SetActive(false);
        isDoorOpen = open;
        if (open) {
            TrainStationPassengersManager.Instance.OpenDoors();
            SetNextPasStationInfo();
            GameEvents.Instance.GPSToPasMissionDestination(null);
        }
        else {
            TrainStationPassengersManager.Instance.CloseDoors();
            GameEvents.Instance.GPSToPasMissionDestination(mission); 
        }
        StartCoroutine(DoorCheck());
    }

    /// <summary>
    /// Write-only properties that let other components push text to the dashboard.
    /// </summary>
    public string SetSpeedText
    {
        set { SpeedText.text = value; }
    }

    public string SetForcesInfoText
    {
        set { ForcesInfoText.text = value; }
    }

    public string SetTimeScaleText
    {
        set { timeScaleText.text = value; }
    }



    //============================ INFO for Mission controll

    GameObject nextStationGO;
    /// <summary>
    /// Scheduled time of the displayed stop, compared with the mission's timeFromBegin to get the
    /// time left.
    /// </summary>
    int scheludedTime;

    PasMission mission;
    PasMissionElement displayedPasMissionElement;
    private Coroutine updateMissionInfoCoroutine;
    /// <summary>
    /// A null mission clears the panel, the refresh coroutine and the cached element. Otherwise it
    /// hides the freight panel, caches the current element's station object, name and scheduled
    /// time, and restarts the refresh coroutine.
    /// </summary>
    private void SetMission(PasMission mission) { // Used by [OnPasMissionElementChange] event
        if (mission == null) { // Clear

            if (updateMissionInfoCoroutine != null) {
                StopCoroutine(updateMissionInfoCoroutine);
                updateMissionInfoCoroutine = null;
            }

            PasMissionInfo.gameObject.SetActive(false);
            this.mission = null;
            displayedPasMissionElement = null;
            return;
        }

        FreightMissionInfo.gameObject.SetActive(false);
        PasMissionInfo.gameObject.SetActive(true);

        nextStationGO = mission.currentMissionElement.GetStationGO();
        nextStation = mission.currentMissionElement.station.stationName;
        scheludedTime = mission.currentMissionElement.scheludedTime;

        this.mission = mission;
        displayedPasMissionElement = mission.currentMissionElement;

        if (updateMissionInfoCoroutine != null) {
            StopCoroutine(updateMissionInfoCoroutine);
        }
        updateMissionInfoCoroutine = StartCoroutine(UpdateMissionInfo());
    }

    /// <summary>
    /// Runs when the doors open, so the display moves on to the following stop while the stored
    /// mission stays the same. On the last element nothing changes.
    /// </summary>
    private void SetNextPasStationInfo () {
        PasMissionElement NextPasMissionElement = mission.GetNextPasMissionElement();
        if (NextPasMissionElement == null) {
            // we were last on mission
            return;
        }

        nextStationGO = NextPasMissionElement.GetStationGO();
        nextStation = NextPasMissionElement.station.stationName;
        scheludedTime = NextPasMissionElement.scheludedTime;

        displayedPasMissionElement = NextPasMissionElement;
    }

    MissionSlot selectedFreightMision;
    /// <summary>
    /// Stops any running refresh coroutine first, whether passenger or freight. A loaded train
    /// shows its destination station; any other state shows the source station where the cargo is
    /// picked up. A null mission hides only the freight panel.
    /// </summary>
    private void SetFreightMission (MissionSlot freightMision) {
        selectedFreightMision = freightMision;

        if (updateMissionInfoCoroutine != null) {
            StopCoroutine(updateMissionInfoCoroutine);

        }

        if (freightMision == null) { // Clear
            FreightMissionInfo.gameObject.SetActive(false);
            if (updateMissionInfoCoroutine != null) {
                StopCoroutine(updateMissionInfoCoroutine);
                updateMissionInfoCoroutine = null;
            }
            return;
        }

        PasMissionInfo.gameObject.SetActive(false);
        FreightMissionInfo.gameObject.SetActive(true);
        
        if (freightMision.missionState == MissionSlot.MissionState.TrainLoaded) {
            freightNextStationText.text = freightMision.GetDestinationStationName();
        } else {
            freightNextStationText.text = freightMision.GetSourceStationName();
        }
        
        freightCargoText.text = freightMision.product.productName;
        updateMissionInfoCoroutine = StartCoroutine(UpdateFreightMissionInfo());
    }

    /// <summary>
    /// Loops once per second until StopCoroutine is called. When nextStationGO is null, it logs an
    /// error on every tick and leaves the texts unchanged.
    /// </summary>
    IEnumerator UpdateMissionInfo () {
        while (true) {
            if (nextStationGO == null) {
               Debug.LogError("nextStationGO = null");
            }
            else {
                // distance
                if (units_km) {
                    distanceText.text = mission.GetFormattedDistanceToPasStationInKM();
                }
                else {
                    distanceText.text = mission.GetFormattedDistanceToPasStationInMI();
                }

                // time
                if (mission.IsFirstStation()) {
                    timeLeftText.text = " - ";
                }
                else {
                    // For example, a scheduled time of 600 with timeFromBegin at 450 leaves 150
                    // seconds, which TimeUtils then formats.
                    int timeInSeconds = scheludedTime - mission.timeFromBegin;
                    string timeString = TimeUtils.FormatTime(timeInSeconds);
                    timeLeftText.text = timeString;
                }

                // next station
                nextStationText.text = nextStation;

                // comfort
                ComfortChanged(mission.comfort);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The cast truncates toward zero, so 87.9 is shown as "87 %".
    /// </summary>
    void ComfortChanged (float value) {
        ComfortText.text = ((int)value).ToString() + " %";
    }

    /// <summary>
    /// Time left is shown only once the train is loaded; any other mission state shows " - ".
    /// Distance is refreshed every second in either unit.
    /// </summary>
    IEnumerator UpdateFreightMissionInfo () {
        while (true) {
            if (selectedFreightMision.missionState != MissionSlot.MissionState.TrainLoaded) {
                freightTimeLeftText.text = " - ";
            }
            else {
                freightTimeLeftText.text = TimeUtils.FormatTime( selectedFreightMision.missionTimeLeft);
            }
            if (units_km) {
                freightDistanceText.text = selectedFreightMision.GetFormattedDistanceToFreightStationInKM();
            }
            else {
                freightDistanceText.text = selectedFreightMision.GetFormattedDistanceToFreightStationInMI();
            }
            
            yield return new WaitForSeconds(1f);
        }
    }


    /// <summary>
    /// Counts DoorCheck ticks, and OpenDoors resets it to 0. The loop ends only when at least 8
    /// ticks have passed and no passengers are still leaving. With nobody leaving, this takes about
    /// 8 seconds; if passengers are still leaving until tick 11, it takes about 11 seconds.
    /// </summary>
    int openDoorTime;
    IEnumerator DoorCheck() {
        while (openDoorTime < 8 || TrainStationPassengersManager.Instance.leavingPassengersCounter > 0) {
            openDoorTime++;
            yield return new WaitForSeconds(1f);
        }
        ButtonCloseDoors.gameObject.SetActive(true);
        // The tutorial popup appears only if the doors are still open when the check ends.
        if (isDoorOpen)
            TutorialManager.ShowTutorialPopup("CloseWagonsDoors");
    }


    /// <summary>
    /// Hides the unload button and opens the MissionCompleted panel. The panel receives the current
    /// freight mission under one key and null under the passenger key, and only then is the mission
    /// finished.
    /// </summary>
    void FreightMissionEnd()
    {
        UnloadCargoButton.gameObject.SetActive(false);

        Dictionary<string, object> parameters = new Dictionary<string, object>(2);
        parameters.Add("misjaTowarowa", GameController.Instance.currentProfile.missionNow);
        parameters.Add("misjaPasazerska", null);
        PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("MissionCompleted"), parameters);
        GameController.Instance.currentProfile.missionNow.Finish();
    }




    /// <summary>
    /// Changes the label only when its state differs from the requested one.
    /// </summary>
    void SetTrainWrongDirection(bool isDirectionWrong) {
        if (isDirectionWrong != wrongWayLabel.activeSelf) {
            wrongWayLabel.SetActive(isDirectionWrong);
        }
    }
}

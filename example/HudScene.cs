// The game scene's HUD and game panels, added to "PreGame" after MapScene.Build: the driving
// dashboard and its widgets, the panels under this scene's PanelsManager (the menu's went with
// the menu scene), the dialog and the tutorial arrows.
//
// Object names for commands (panels are named by their ids):
//   HUD, PanelsManager, ModalWindow (Window, description, buttonsContainer)
//   TrainDashboard: DashboardControlPanel with the levers Throttle, LocoBrake, ServiceBrake,
//     DynamicBrake and CompoundBrake (CompoundServiceBrake, CompoundDynamicBrake) (sliders:
//     "slider Throttle 0.5") and Reverser (toggle: on = forward); SpeedButton (speed units),
//     SpeedText, ForcesInfoText, TimeScaleSlider, Doors (OpenDoorsButton, CloseDoorsButton),
//     CamLastButton, CamPrevButton, CamNextButton, CamFirstButton, CamChangeModeButton, PauseButton,
//     HornButton, WipersButton, LoadCargoButton, UnloadCargoButton, WrongWayLabel, PasMissionInfo,
//     FreightMissionInfo, FuelSlider; MissionsButton, GarageButton, ProfileButton, StoreButton,
//     SettingsButton, JobsButton
//   SpeedLimit (SpeedLimitUI), FuelEnd (FuelEndUI: OnOffPanelBtn, FuelIndicators), EngineOverheat
//     (EngineOverheatUI; click it for the quick fix), DetachPanel (DetachButton, DetachSwitch,
//     DetachSelector), TrainSplitSquadGui (detachButtonsContainer), Lights (LightsButton),
//     TrainSplitSign, TutorialMarkerManager
//   Missions (UIMissions): FreightTabButton, PassengerTabButton, PrevCityButton, NextCityButton,
//     missionsScrollRect (MissionFreightItem(Clone) / MissionPasItem(Clone): toggles),
//     SelectMissionButton, DealerButton, DriveButton, BackButton
//   SquadGarage (UIWorkshop): locosScrollRect, wagonsScrollRect, squadScrollRect (items
//     WorkshopVehicleItemTresc(Clone) with FixRefuelButton), WorkshopPopup (WorkshopVehicleItem(Clone)
//     rows: fixBrakeButton, fixEngineButton, refuelButton; CloseButton), locosFixAllEnginesButton,
//     locosFixAllBrakesButton, locosRefuelAllButton, wagonsFixAllBrakesButton,
//     onMapFixAllEnginesButton, onMapFixAllBrakesButton, onMapRefuelAllButton, SquadEditDisabled,
//     EditButton, SaveButton, RideButton, BackButton
//   ConsistEditor (UISquadGarage): the same lists (GarageVehicleItemTresc(Clone), GarageSlot(Clone)),
//     ConnectionPopup (ConnectionVehicleItem(Clone): connectButton; CloseButton), SquadEditDisabled,
//     MissionInfoButton, SaveButton, RideButton, BackButton
//   LocoWagonDealer (UILocoWagonDealer): LocosTabButton, WagonsTabButton, vehiclesListContainer
//     (VehicleItem(Clone): toggles), buyButton, unlockButton, InfoButton, RideButton, BackButton
//   MissionCompleted (UIMissionCompleted): ContinueButton; FreightMissionBegin (UIFreightMissionBegin):
//     RailVehiclesListContainer (RailVehicleCargoBox(Clone): loadCargoButton, unloadCargoButton),
//     OkButton, BackButton; FreightMissionCompleted: ContinueButton
//   Pause (UIPause): ResumeButton, MenuButton, CancelMissionButton, dropdownContent
//     (PauseMissionItem(Clone): button)
//   Profile, Store, Settings (as in the menu), Jobs (UIJobs): BackButton
//   The legacy panels, debug helpers, fade screen and tutorial trigger: see HudExtras.cs
using System.Collections.Generic;
using System.Linq;
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;
using UnityEditor.Events;

/// <summary>
/// Builds the HUD and game panels into the game scene.
/// </summary>
public static class HudScene
{
    /// <summary>
    /// Builds the whole HUD under one canvas in the game scene; the order of the calls follows what
    /// each builder reads from the ones before.
    /// </summary>
    public static void Build()
    {
        // The HUD stays inactive while it is built, so the components added below do not get Awake
        // or OnEnable until every reference has been set.
        GameObject hud = new GameObject("HUD", typeof(RectTransform));
        hud.SetActive(false);
        hud.AddComponent<Canvas>();
        Transform root = hud.transform;

        // Every game panel is made a child of this node, so this PanelsManager finds them under
        // it.
        Transform panels = UiPrefabs.Node(root, "PanelsManager");
        panels.gameObject.AddComponent<PanelsManager>();
        // The dashboard comes first, because the tutorial markers at the end point at its fuel
        // gauge and close-doors button.
        TrainDashboard dashboard = BuildDashboard(root);
        BuildWidgets(root);

        // The workshop is built before the consist editor, whose workshop popup refreshes it.
        UIWorkshop workshop = BuildWorkshop(panels);
        // The editor is built before the missions panel and the dealer, which both hold it.
        UISquadGarage consistEditor = BuildConsistEditor(panels, workshop);
        UIMissions missions = BuildMissions(panels, consistEditor);
        // The mission map is built after the missions panel it is given.
        MissionMap.Build(missions);
        BuildDealer(panels, consistEditor);
        BuildMissionCompleted(panels);
        BuildFreightMissionBegin(panels);
        BuildFreightMissionCompleted(panels);
        BuildPause(panels);
        // Profile, store and settings use the menu scene's builders, but become children of this
        // scene's panels node.
        MenuScene.BuildProfile(panels);
        MenuScene.BuildStore(panels);
        MenuScene.BuildSettings(panels, false);
        BuildJobs(panels);
        // The remaining panels and helpers are added last, under the same root and panels node.
        HudExtras.Build(root, panels);

        // The dialog is built after every panel, so as a later sibling it draws above them.
        MenuScene.BuildModalWindow(root);
        // The markers need the missions list, the editor's squad list and the dashboard controls,
        // all built above.
        BuildTutorialMarkers(root, missions, consistEditor, dashboard);
        // Added as the last child before activation, so it draws above the rest of the HUD.
        MapExtraRails.BuildHud(root);
        // Activating the HUD starts every component built above at once, with all references in
        // place.
        hud.SetActive(true);
    }

    // ---- dashboard ----

    static TrainDashboard BuildDashboard(Transform root)
    {
        // The driving dashboard: levers, reverser, buttons, mission info, time scale and camera
        // buttons, then the rest set up by Wire.
        RectTransform rect = UiPrefabs.Node(root, "TrainDashboard");
        TrainDashboard dashboard = rect.gameObject.AddComponent<TrainDashboard>();

        Transform controls = UiPrefabs.Node(rect, "DashboardControlPanel");
        // The field name DahsboardControllPanel is the component's own spelling.
        dashboard.DahsboardControllPanel = controls.gameObject;
        // Each lever is an object named after the lever plus "Lever" holding a Slider named after
        // the lever, so "slider Throttle 0.5" sets the throttle.
        dashboard.ThrottleSlider = Lever(controls, "Throttle");
        dashboard.BrakeLocoSlider = Lever(controls, "LocoBrake");
        dashboard.BreakServiceSlider = Lever(controls, "ServiceBrake");
        // The dynamic brake uses a ZeroToOneSlider instead of a SlowSlider.
        dashboard.BrakeDynamicSlider = ZeroToOneLever(controls, "DynamicBrake");
        // The compound brake holds its own service and dynamic levers, named Compound… so they do
        // not clash with the levers above.
        RectTransform compound = UiPrefabs.Node(controls, "CompoundBrake");
        dashboard.compoundBrakeSlider = compound.gameObject.AddComponent<CompoundBrakeSlider>();
        dashboard.compoundBrakeSlider.serviceSlider = Lever(compound, "CompoundServiceBrake");
        dashboard.compoundBrakeSlider.dynamicSlider = ZeroToOneLever(compound, "CompoundDynamicBrake");

        // The reverser: on is forward, as the engine starts.
        Toggle reverser = UiPrefabs.Add<Toggle>(controls, "Reverser");
        // Set without notifying, so the direction handler does not fire while the HUD is being
        // built.
        reverser.SetIsOnWithoutNotify(true);
        DirectionButton direction = reverser.gameObject.AddComponent<DirectionButton>();
        direction.directionToggle = reverser;
        // Wire is called once the toggle has been assigned, so the DirectionButton is set up with
        // its toggle in place.
        UiPrefabs.Wire(direction);
        // The same toggle serves the dashboard and the direction button.
        dashboard.ReverseSwitch = reverser;

        dashboard.DoorsRectTransform = UiPrefabs.Node(rect, "Doors");
        // The doors group starts hidden, so "click OpenDoorsButton" is refused until something
        // shows it.
        dashboard.DoorsRectTransform.gameObject.SetActive(false);
        // A null action adds no click listener here.
        dashboard.ButtonOpenDoors = UiPrefabs.Button(dashboard.DoorsRectTransform, "OpenDoorsButton", "Open doors", null);
        dashboard.ButtonCloseDoors = UiPrefabs.Button(dashboard.DoorsRectTransform, "CloseDoorsButton", "Close doors", null);
        dashboard.SpeedButton = UiPrefabs.Button(rect, "SpeedButton", "km/h", null);
        // The pause button opens the panel with the id "Pause" built below.
        dashboard.pauseButton = UiPrefabs.OpenButton(rect, "PauseButton", "Pause", "Pause");
        // A click sounds the horn and stops it within the same call, with no frame between on and
        // off.
        dashboard.HornButton = UiPrefabs.Button(rect, "HornButton", "Horn", () =>
        {
            TrainDashboard.Instance.HornOn();
            TrainDashboard.Instance.HornOff();
        });
        // The wipers go through the HUD events instance, not through the dashboard.
        dashboard.WipersButton = UiPrefabs.Button(rect, "WipersButton", "Wipers", () => HUDEvents.Instance.WipersSwitch());
        // Both cargo buttons start hidden.
        dashboard.LoadCargoButton = UiPrefabs.Button(rect, "LoadCargoButton", "Load cargo", null);
        dashboard.LoadCargoButton.gameObject.SetActive(false);
        dashboard.UnloadCargoButton = UiPrefabs.Button(rect, "UnloadCargoButton", "Unload cargo", null);
        dashboard.UnloadCargoButton.gameObject.SetActive(false);
        // The wrong-way label starts hidden as well.
        dashboard.wrongWayLabel = UiPrefabs.Node(rect, "WrongWayLabel").gameObject;
        dashboard.wrongWayLabel.SetActive(false);
        // The station text list holds one Text here.
        dashboard.currentStationTextList = new List<Text>();
        dashboard.currentStationTextList.Add(UiPrefabs.Add<Text>(rect, "CurrentStationText"));

        // The passenger and freight mission boxes start hidden, each with its own next station,
        // time and distance texts.
        dashboard.PasMissionInfo = UiPrefabs.Node(rect, "PasMissionInfo");
        dashboard.PasMissionInfo.gameObject.SetActive(false);
        dashboard.nextStationText = UiPrefabs.Add<Text>(dashboard.PasMissionInfo, "nextStationText");
        dashboard.timeLeftText = UiPrefabs.Add<Text>(dashboard.PasMissionInfo, "timeLeftText");
        dashboard.distanceText = UiPrefabs.Add<Text>(dashboard.PasMissionInfo, "distanceText");
        dashboard.ComfortText = UiPrefabs.Add<Text>(dashboard.PasMissionInfo, "ComfortText");
        dashboard.FreightMissionInfo = UiPrefabs.Node(rect, "FreightMissionInfo");
        dashboard.FreightMissionInfo.gameObject.SetActive(false);
        dashboard.freightNextStationText = UiPrefabs.Add<Text>(dashboard.FreightMissionInfo, "freightNextStationText");
        dashboard.freightTimeLeftText = UiPrefabs.Add<Text>(dashboard.FreightMissionInfo, "freightTimeLeftText");
        dashboard.freightDistanceText = UiPrefabs.Add<Text>(dashboard.FreightMissionInfo, "freightDistanceText");
        dashboard.freightCargoText = UiPrefabs.Add<Text>(dashboard.FreightMissionInfo, "freightCargoText");

        // The HUD buttons that open the game panels; hidden at a station with the levers.
        Transform buttons = UiPrefabs.Node(rect, "HudButtons");
        // Only Missions, Garage and Jobs are in this list; Profile, Store and Settings are built
        // in the same node but not added to it.
        dashboard.niceButtons = new List<RectTransform>();
        dashboard.niceButtons.Add(UiPrefabs.OpenButton(buttons, "MissionsButton", "Missions", "Missions").GetComponent<RectTransform>());
        dashboard.niceButtons.Add(UiPrefabs.OpenButton(buttons, "GarageButton", "Garage", "SquadGarage").GetComponent<RectTransform>());
        dashboard.niceButtons.Add(UiPrefabs.OpenButton(buttons, "JobsButton", "Jobs", "Jobs").GetComponent<RectTransform>());
        UiPrefabs.OpenButton(buttons, "ProfileButton", "Profile", "Profile");
        UiPrefabs.OpenButton(buttons, "StoreButton", "Store", "Store");
        UiPrefabs.OpenButton(buttons, "SettingsButton", "Settings", "Settings");

        // The time scale runs from normal to four times as fast.
        dashboard.TimeScaleSlider = UiPrefabs.Add<Slider>(rect, "TimeScaleSlider");
        // Steps from 1 to 4 with any value between; "slider TimeScaleSlider 2" is twice normal
        // speed.
        dashboard.TimeScaleSlider.minValue = 1f;
        dashboard.TimeScaleSlider.maxValue = 4f;

        // The camera's step buttons sit in the holder that the dashboard shows and hides.
        dashboard.CamButtonsRectTransform = UiPrefabs.Node(rect, "CamButtonsRectTransform");
        // The four camera buttons are made without labels or listeners here, as children of the
        // holder.
        dashboard.CamFirstButton = UiPrefabs.Add<Button>(dashboard.CamButtonsRectTransform, "CamFirstButton");
        dashboard.CamPrevButton = UiPrefabs.Add<Button>(dashboard.CamButtonsRectTransform, "CamPrevButton");
        dashboard.CamNextButton = UiPrefabs.Add<Button>(dashboard.CamButtonsRectTransform, "CamNextButton");
        dashboard.CamLastButton = UiPrefabs.Add<Button>(dashboard.CamButtonsRectTransform, "CamLastButton");

        // Speed, forces, time scale text, the mode button and the fuel gauge.
        UiPrefabs.Wire(dashboard);
        // FuelSlider is read only after Wire, which has to have set it; the gauge starts full.
        dashboard.FuelSlider.fillAmount = 1f;
        return dashboard;
    }

    /// <summary>A lever: SlowSlider on an object named name + "Lever", its Slider a child named name.</summary>
    static SlowSlider Lever(Transform parent, string name)
    {
        // The SlowSlider sits on the parent object and its Slider on the child, so commands set
        // the child by the lever's own name.
        SlowSlider lever = UiPrefabs.Node(parent, name + "Lever").gameObject.AddComponent<SlowSlider>();
        lever.slider = UiPrefabs.Add<Slider>(lever.transform, name);
        return lever;
    }

    static ZeroToOneSlider ZeroToOneLever(Transform parent, string name)
    {
        // Built the same way as Lever, with a ZeroToOneSlider on the parent object.
        ZeroToOneSlider lever = UiPrefabs.Node(parent, name + "Lever").gameObject.AddComponent<ZeroToOneSlider>();
        lever.slider = UiPrefabs.Add<Slider>(lever.transform, name);
        return lever;
    }

    /// <summary>
    /// The driving widgets beside the dashboard: speed limit, fuel end, engine overheat, detaching,
    /// lights.
    /// </summary>
    static void BuildWidgets(Transform root)
    {
        SpeedLimitUI speedLimit = UiPrefabs.Node(root, "SpeedLimit").gameObject.AddComponent<SpeedLimitUI>();
        // The speeding penalty is an in-app purchase item from game data.
        speedLimit.penalty = GameData.Inapp(GameData.Inapps.SpeedingPenalty);
        UiPrefabs.Wire(speedLimit);

        FuelEndUI fuelEnd = UiPrefabs.Node(root, "FuelEnd").gameObject.AddComponent<FuelEndUI>();
        // These buttons are prefabs that the fuel-end dialog instantiates, not buttons in the
        // scene.
        fuelEnd.cancelButton = UiPrefabs.ModalGrayButton;
        fuelEnd.refuelButton = UiPrefabs.ModalPriceButton;
        fuelEnd.fuelIndicatorPrefab = UiPrefabs.FuelIndicator;
        fuelEnd.emergencyRefuelTrain = GameData.Inapp(GameData.Inapps.EmergencyRefuel);
        // The fuel indicators are placed in a row, 10 units apart.
        fuelEnd.mainCanvas = UiPrefabs.Node(fuelEnd.transform, "FuelIndicators");
        fuelEnd.mainCanvas.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
        // The toggle button for the fuel panel calls the panel's own show and hide method.
        fuelEnd.OnOffPanelBtn = UiPrefabs.Button(fuelEnd.transform, "OnOffPanelBtn", "Fuel", fuelEnd.ShowHideFuelPanel);

        // Clicking the EngineOverheat object runs the quick fix, as the scene notes at the top of
        // the file say.
        EngineOverheatUI overheat = UiPrefabs.Node(root, "EngineOverheat").gameObject.AddComponent<EngineOverheatUI>();
        overheat.cancelButton = UiPrefabs.ModalGrayButton;
        overheat.okButton = UiPrefabs.ModalButton;
        overheat.fixButton = UiPrefabs.ModalPriceButton;
        overheat.fixEngine = GameData.Inapp(GameData.Inapps.FixEnginePerPercent);
        overheat.FixEnginePerPercentEmergency = GameData.Inapp(GameData.Inapps.FixEnginePerPercentEmergency);
        // The engine damage tutorial step, looked up by its id.
        overheat.engineDamageTutorial = UiPrefabs.Tutorial("EngineDamage");
        UiPrefabs.Wire(overheat);

        RectTransform detachRect = UiPrefabs.Node(root, "DetachPanel");
        // The detach panel has a fixed size of 400 by 120.
        detachRect.sizeDelta = new Vector2(400f, 120f);
        DetachPanelUI detach = detachRect.gameObject.AddComponent<DetachPanelUI>();
        detach.rectTransform = detachRect;
        detach.DetachButton = UiPrefabs.Button(detachRect, "DetachButton", "Detach", null);
        detach.OnOffSwitch = UiPrefabs.Add<Toggle>(detachRect, "DetachSwitch");
        detach.SelectorSlider = UiPrefabs.Add<Slider>(detachRect, "DetachSelector");
        // The selector snaps to whole numbers, so "slider DetachSelector 2.6" gives 3.
        detach.SelectorSlider.wholeNumbers = true;
        // The marker over the coupling the detach panel would split.
        new GameObject("TrainSplitSign").AddComponent<TrainSplitSign>();

        TrainSplitSquadGui split = UiPrefabs.Node(root, "TrainSplitSquadGui").gameObject.AddComponent<TrainSplitSquadGui>();
        // The split GUI gets a button prefab that it instantiates into its own container.
        split.detachButtonPrefab = UiPrefabs.DetachButton;
        UiPrefabs.Wire(split);

        LightsButton lights = UiPrefabs.Node(root, "Lights").gameObject.AddComponent<LightsButton>();
        // The lights button has no listener from here; the LightsButton component gets its
        // reference.
        lights.lightsButton = UiPrefabs.Button(lights.transform, "LightsButton", "Lights", null);
    }

    // ---- panels ----

    /// <summary>A scroll view whose content is the list container.</summary>
    static T Scroll<T>(Transform parent, string name) where T : ScrollRect
    {
        // The content comes from UiPrefabs.Add; the builders below read it as the list container
        // right after.
        return UiPrefabs.Add<T>(parent, name);
    }

    static UISquadGarage BuildConsistEditor(Transform panels, UIWorkshop workshop)
    {
        // The consist editor lists locos, wagons and the squad, each in a scroll view whose
        // content is the list.
        UISquadGarage editor = MenuScene.Panel<UISquadGarage>(panels, "ConsistEditor");
        editor.locosScrollRect = Scroll<ScrollRect>(editor.transform, "locosScrollRect");
        editor.locosContainer = editor.locosScrollRect.content;
        editor.wagonsScrollRect = Scroll<ScrollRect>(editor.transform, "wagonsScrollRect");
        editor.wagonsContainer = editor.wagonsScrollRect.content;
        // One HorizontalButtScrollRect is stored twice: once as itself and once as the plain squad
        // scroll rect.
        editor.squadButtScrollRect = Scroll<HorizontalButtScrollRect>(editor.transform, "squadScrollRect");
        editor.squadScrollRect = editor.squadButtScrollRect;
        editor.squadContainer = editor.squadButtScrollRect.content;
        // The fix and refuel rows; they refresh the workshop, whose prices they change.
        editor.WorkshopPopup = WorkshopPopup(editor.transform, workshop);
        // The prefabs the editor instantiates for jobs, schedules, garage slots, vehicle items and
        // dialog buttons.
        editor.consistEditorSelectedJobItemPrefab = UiPrefabs.ConsistEditorSelectedJobItem;
        editor.PasMissionScheduleHeaderBoxPrefab = UiPrefabs.PasMissionScheduleHeaderBox;
        editor.PasMissionScheduleBoxPrefab = UiPrefabs.PasMissionScheduleBox;
        editor.garageSlotPrefab = UiPrefabs.GarageSlot;
        editor.garageDisconectedDividerPrefab = UiPrefabs.GarageDisconectedDivider;
        editor.GarageVehicleItemRamkaPrefab = UiPrefabs.GarageVehicleItemRamka;
        editor.GarageVehicleItemTrescPrefab = UiPrefabs.GarageVehicleItemTresc;
        editor.modalButtonPrefab = UiPrefabs.ModalButton;
        editor.modalNoButtonPrefab = UiPrefabs.ModalGrayButton;
        editor.modalNoButtonWithPricePrefab = UiPrefabs.ModalGrayPriceButton;
        editor.modalButtonWithPricePrefab = UiPrefabs.ModalPriceButton;
        // The "Editing locked" button reports its click to the editor's own handler.
        editor.squadEditDisabled = UiPrefabs.Button(editor.transform, "SquadEditDisabled", "Editing locked", editor.squadEditDisabledClick).GetComponent<RectTransform>();

        RectTransform popupRect = UiPrefabs.Node(editor.transform, "ConnectionPopup");
        // The connection popup starts hidden, like the workshop popup.
        popupRect.gameObject.SetActive(false);
        UISquadGarageConnectionPopup popup = popupRect.gameObject.AddComponent<UISquadGarageConnectionPopup>();
        popup.connectionVehicleItemPrefab = UiPrefabs.ConnectionVehicleItem;
        // The popup calls back into this editor.
        popup.uISquadGarage = editor;
        UiPrefabs.Wire(popup);
        // Its close button calls the popup's own ClickClose.
        UiPrefabs.Button(popupRect, "CloseButton", "Close", popup.ClickClose);
        // The editor keeps the popup's RectTransform, not the component.
        editor.consistEditorConnectionPopup = popupRect;

        // The four editor buttons call the editor's own handlers.
        UiPrefabs.Button(editor.transform, "MissionInfoButton", "Mission info", editor.MissionPanelInfoClick);
        UiPrefabs.Button(editor.transform, "SaveButton", "Save", editor.SaveClick);
        UiPrefabs.Button(editor.transform, "RideButton", "Ride", editor.Ride);
        UiPrefabs.Button(editor.transform, "BackButton", "Back", editor.CancelOrBackClick);
        // Wire runs after all the fields above are set.
        UiPrefabs.Wire(editor);
        return editor;
    }

    static UIWorkshop BuildWorkshop(Transform panels)
    {
        // The workshop has the same three lists, with the workshop's own vehicle item prefab in
        // the squad list.
        UIWorkshop workshop = MenuScene.Panel<UIWorkshop>(panels, "SquadGarage");
        workshop.locosScrollRect = Scroll<ScrollRect>(workshop.transform, "locosScrollRect");
        workshop.locosContainer = workshop.locosScrollRect.content;
        workshop.wagonsScrollRect = Scroll<ScrollRect>(workshop.transform, "wagonsScrollRect");
        workshop.wagonsContainer = workshop.wagonsScrollRect.content;
        workshop.squadButtScrollRect = Scroll<HorizontalButtScrollRect>(workshop.transform, "squadScrollRect");
        workshop.squadScrollRect = workshop.squadButtScrollRect;
        workshop.squadContainer = workshop.squadButtScrollRect.content;
        workshop.garageSlotPrefab = UiPrefabs.GarageSlot;
        workshop.garageDisconectedDividerPrefab = UiPrefabs.GarageDisconectedDivider;
        workshop.GarageVehicleItemRamkaPrefab = UiPrefabs.GarageVehicleItemRamka;
        workshop.GarageVehicleItemTrescPrefab = UiPrefabs.WorkshopVehicleItemTresc;
        workshop.modalButtonPrefab = UiPrefabs.ModalButton;
        workshop.modalNoButtonPrefab = UiPrefabs.ModalGrayButton;
        workshop.modalNoButtonWithPricePrefab = UiPrefabs.ModalGrayPriceButton;
        workshop.modalButtonWithPricePrefab = UiPrefabs.ModalPriceButton;
        // The fix and refuel prices are in-app items from game data: per percent for brakes and
        // engine, per ten gallons for fuel.
        workshop.FixBrakesPerPercentInapp = GameData.Inapp(GameData.Inapps.FixBrakesPerPercent);
        workshop.FixEnginePerPercentInapp = GameData.Inapp(GameData.Inapps.FixEnginePerPercent);
        workshop.RefuelPer10GallonsInapp = GameData.Inapp(GameData.Inapps.RefuelPer10Gallons);
        // The locked-edit button calls the workshop's own handler.
        workshop.squadEditDisabled = UiPrefabs.Button(workshop.transform, "SquadEditDisabled", "Editing locked", workshop.squadEditDisabledClick).GetComponent<RectTransform>();

        // The workshop's popup refreshes the workshop itself.
        workshop.WorkshopPopup = WorkshopPopup(workshop.transform, workshop);

        UiPrefabs.Button(workshop.transform, "EditButton", "Edit consist", workshop.EditClick);
        UiPrefabs.Button(workshop.transform, "SaveButton", "Save", workshop.SaveClick);
        UiPrefabs.Button(workshop.transform, "RideButton", "Ride", workshop.Ride);
        UiPrefabs.Button(workshop.transform, "BackButton", "Back", workshop.CancelOrBackClick);
        // The fix-all and refuel-all buttons are read only after Wire, which has to have made
        // them.
        UiPrefabs.Wire(workshop);
        // Persistent listeners are added with the editor's UnityEventTools; RemoveAllListeners
        // leaves persistent listeners in place.
        UnityEventTools.AddPersistentListener(workshop.locosFixAllEnginesButton.onClick, workshop.LocosFixAllEnginesClick);
        UnityEventTools.AddPersistentListener(workshop.locosFixAllBrakesButton.onClick, workshop.LocosFixAllBrakesClick);
        UnityEventTools.AddPersistentListener(workshop.locosRefuelAllButton.onClick, workshop.LocosRefuelAllClick);
        UnityEventTools.AddPersistentListener(workshop.wagonsFixAllBrakesButton.onClick, workshop.WagonsFixAllBrakesClick);
        UnityEventTools.AddPersistentListener(workshop.onMapFixAllEnginesButton.onClick, workshop.OnMapFixAllEnginesClick);
        UnityEventTools.AddPersistentListener(workshop.onMapFixAllBrakesButton.onClick, workshop.OnMapFixAllBrakesClick);
        UnityEventTools.AddPersistentListener(workshop.onMapRefuelAllButton.onClick, workshop.OnMapRefuelAllClick);
        return workshop;
    }

    /// <summary>The popup listing one model's vehicles with their fix and refuel buttons.</summary>
    static UIWorkshopPopup WorkshopPopup(Transform panel, UIWorkshop workshop)
    {
        // The popup lists one model's vehicles, each row with its own fix and refuel buttons.
        RectTransform rect = UiPrefabs.Node(panel, "WorkshopPopup");
        // Starts hidden; the close button below hides it again.
        rect.gameObject.SetActive(false);
        UIWorkshopPopup popup = rect.gameObject.AddComponent<UIWorkshopPopup>();
        // Always the workshop, even when the popup sits under the consist editor.
        popup.panel = workshop;
        popup.workshopVehicleItemPrefab = UiPrefabs.WorkshopVehicleItem;
        UiPrefabs.Wire(popup);
        // Close only deactivates the popup object and tells no panel.
        UiPrefabs.Button(rect, "CloseButton", "Close", () => rect.gameObject.SetActive(false));
        return popup;
    }

    static UIMissions BuildMissions(Transform panels, UISquadGarage consistEditor)
    {
        // The missions panel opens the consist editor when a mission is picked.
        UIMissions missions = MenuScene.Panel<UIMissions>(panels, "Missions");
        missions.uIsquadGarage = consistEditor;
        missions.missionsScrollRect = Scroll<ScrollRect>(missions.transform, "missionsScrollRect");
        missions.missionsListContainer = missions.missionsScrollRect.content;
        missions.missionPasItemPrefab = UiPrefabs.MissionPasItem;
        missions.missionFreightItemPrefab = UiPrefabs.MissionFreightItem;
        missions.modalButtonPrefab = UiPrefabs.ModalButton;
        missions.modalGrayButtonPrefab = UiPrefabs.ModalGrayButton;
        // noMissionButton is the same modal button prefab as modalButtonPrefab.
        missions.noMissionButton = UiPrefabs.ModalButton;
        // Both tab buttons pass -1 to their display method.
        UiPrefabs.Button(missions.transform, "FreightTabButton", "Freight", () => missions.DisplayFreightMissions(-1));
        UiPrefabs.Button(missions.transform, "PassengerTabButton", "Passenger", () => missions.DisplayPasMissions(-1));
        // Prev, next and select are stored as RectTransforms on the panel.
        missions.prevCityButton = UiPrefabs.Button(missions.transform, "PrevCityButton", "<", missions.PrevPointClick).GetComponent<RectTransform>();
        missions.nextCityButton = UiPrefabs.Button(missions.transform, "NextCityButton", ">", missions.NextPointClick).GetComponent<RectTransform>();
        missions.selectMissionButton = UiPrefabs.Button(missions.transform, "SelectMissionButton", "Select", missions.SelectMissionClick).GetComponent<RectTransform>();
        UiPrefabs.Button(missions.transform, "DealerButton", "Dealer", missions.GotoDealer);
        UiPrefabs.Button(missions.transform, "DriveButton", "Drive", missions.ClickDrive);
        // The shared back button helper.
        UiPrefabs.BackButton(missions.transform);
        // Wire runs after every field above is set.
        UiPrefabs.Wire(missions);
        return missions;
    }

    static void BuildDealer(Transform panels, UISquadGarage consistEditor)
    {
        // The dealer's garage panel is the consist editor.
        UILocoWagonDealer dealer = MenuScene.Panel<UILocoWagonDealer>(panels, "LocoWagonDealer");
        dealer.garagePanel = consistEditor;
        dealer.vehicleItem = UiPrefabs.VehicleItem;
        // Both tabs call ChangePanel with "loco" or "wagon".
        UiPrefabs.Button(dealer.transform, "LocosTabButton", "Locomotives", () => dealer.ChangePanel("loco"));
        UiPrefabs.Button(dealer.transform, "WagonsTabButton", "Cars", () => dealer.ChangePanel("wagon"));
        UiPrefabs.Button(dealer.transform, "InfoButton", "Info", dealer.InfoPanelClick);
        UiPrefabs.Button(dealer.transform, "RideButton", "Ride", dealer.RideClick);
        UiPrefabs.BackButton(dealer.transform);
        UiPrefabs.Wire(dealer);
        // The prices sit on their buttons; the info rows each kind of vehicle shows.
        dealer.buyPriceUI.transform.SetParent(dealer.buyButton.transform, false);
        dealer.unlockPriceUI.transform.SetParent(dealer.unlockButton.transform, false);
        // The info rows per kind of vehicle: four for locomotives, comfort for passenger cars,
        // capacity and cargo names for freight cars; the value texts come from Wire and the lists
        // must exist by then.
        dealer.locoRows.AddRange(new[] { dealer.LocoPowerValueUI, dealer.LocoEffortValueUI, dealer.LocoSpeedValueUI, dealer.LocoMultipleValueUI }.Select(t => (RectTransform)t.transform));
        dealer.pasWagonRows.Add((RectTransform)dealer.WagonComfortValueUI.transform);
        dealer.freightWagonRows.AddRange(new[] { dealer.WagonCapacityValueUI, dealer.WagonCargoNamesUI }.Select(t => (RectTransform)t.transform));
        // Buy and unlock are persistent listeners, as in the workshop.
        UnityEventTools.AddPersistentListener(dealer.buyButton.onClick, dealer.BuyVehicleClick);
        UnityEventTools.AddPersistentListener(dealer.unlockButton.onClick, dealer.UnlockVehicleClick);
    }

    static void BuildMissionCompleted(Transform panels)
    {
        // The mission summary panel with its item prefab and the passenger perk from game data.
        UIMissionCompleted completed = MenuScene.Panel<UIMissionCompleted>(panels, "MissionCompleted");
        completed.summaryItem = UiPrefabs.SummaryItem;
        // The perk is looked up by its id in game data.
        completed.passengersPerk = GameData.Perk("TransportPassengers");
        // Enabled (interactable) by Finish at the end of the summary animation.
        Button continueButton = UiPrefabs.Add<Button>(completed.transform, "ContinueButton");
        // The label is a UIText, not a plain Text.
        UiPrefabs.Add<UIText>(continueButton.transform, "Text").text = "Continue";
        // Continue goes back through the panels manager.
        UnityEventTools.AddPersistentListener(continueButton.onClick, () => PanelsManager.Instance.Back());
        // The panel keeps the button's GameObject, not the Button.
        completed.continueButton = continueButton.gameObject;
        completed.summaryContainer = UiPrefabs.Node(completed.transform, "summaryContainer").gameObject;
        completed.summaryItemsContainer = UiPrefabs.Node(completed.summaryContainer.transform, "summaryItemsContainer");
        // Wire comes before the hiding below, which needs the objects Wire made.
        UiPrefabs.Wire(completed);
        // The summary, level-up, perfect-drive and perks objects all start hidden.
        completed.summaryContainer.SetActive(false);
        completed.levelUp.SetActive(false);
        completed.perfectDrive.SetActive(false);
        completed.additionalPerksContainer.SetActive(false);
    }

    static void BuildFreightMissionBegin(Transform panels)
    {
        // The freight start panel lists cargo boxes, each with its load and unload buttons.
        UIFreightMissionBegin begin = MenuScene.Panel<UIFreightMissionBegin>(panels, "FreightMissionBegin");
        begin.RailVehicleCargoBoxPrefab = UiPrefabs.RailVehicleCargoBox;
        begin.modalButtonPrefab = UiPrefabs.ModalButton;
        // The panel keeps the Text of its OK button, so it can change the label from "Take Cargo".
        begin.cargoButtonUIText = UiPrefabs.Button(begin.transform, "OkButton", "Take Cargo", begin.OkClick).GetComponentInChildren<Text>();
        UiPrefabs.Button(begin.transform, "BackButton", "Back", begin.BackClick);
        // Wire after the buttons, like the other panels.
        UiPrefabs.Wire(begin);
    }

    static void BuildFreightMissionCompleted(Transform panels)
    {
        // Wire runs before the continue button is made.
        UIFreightMissionCompleted completed = MenuScene.Panel<UIFreightMissionCompleted>(panels, "FreightMissionCompleted");
        UiPrefabs.Wire(completed);
        // Continue goes back through the panels manager.
        UiPrefabs.Button(completed.transform, "ContinueButton", "Continue", () => PanelsManager.Instance.Back());
    }

    static void BuildPause(Transform panels)
    {
        // The pause panel lists schedules and missions with its prefabs.
        UIPause pause = MenuScene.Panel<UIPause>(panels, "Pause");
        pause.PasMissionScheduleHeaderBoxPrefab = UiPrefabs.PasMissionScheduleHeaderBox;
        pause.PasMissionScheduleBoxPrefab = UiPrefabs.PasMissionScheduleBox;
        pause.pauseMissionItemPrefab = UiPrefabs.PauseMissionItem;
        pause.modalButtonPrefab = UiPrefabs.ModalButton;
        pause.modalButtonWithPricePrefab = UiPrefabs.ModalPriceButton;
        pause.modalCancelButtonPrefab = UiPrefabs.ModalGrayButton;
        // The dropdown list is its own object under the pause panel.
        pause.dropdownList = UiPrefabs.Node(pause.transform, "dropdownList").gameObject.AddComponent<UIDropDownList>();
        UiPrefabs.Button(pause.transform, "ResumeButton", "Resume", pause.ResumeGame);
        UiPrefabs.Button(pause.transform, "MenuButton", "Menu", pause.GoToMenu);
        UiPrefabs.Button(pause.transform, "CancelMissionButton", "Cancel mission", pause.ClickCancel);
        // Wire after the three buttons.
        UiPrefabs.Wire(pause);
    }

    static void BuildJobs(Transform panels)
    {
        // The jobs panel has its mission item prefab and a back button.
        UIJobs jobs = MenuScene.Panel<UIJobs>(panels, "Jobs");
        jobs.missionItemPrefab = UiPrefabs.JobsSingleMission;
        UiPrefabs.BackButton(jobs.transform);
        UiPrefabs.Wire(jobs);
    }

    /// <summary>
    /// The pool of tutorial arrows, and markers pointing at the HUD piece each step is about.
    /// </summary>
    static void BuildTutorialMarkers(Transform root, UIMissions missions, UISquadGarage consistEditor, TrainDashboard dashboard)
    {
        // The marker manager gets the arrow prefab; markers are its children, named after their
        // step.
        RectTransform rect = UiPrefabs.Node(root, "TutorialMarkerManager");
        // The arrows are made from this one prefab.
        rect.gameObject.AddComponent<TutorialMarkerManager>().arrowPrefab = UiPrefabs.TutorialArrow;
        // Each marker follows one object already built: the missions list, the squad list, the
        // fuel gauge, the close-doors button.
        Marker(rect, "SelectJobFromList", missions.missionsListContainer.gameObject);
        Marker(rect, "AddRailcar", consistEditor.squadContainer.gameObject);
        Marker(rect, "Fuel", dashboard.FuelSlider.gameObject);
        Marker(rect, "CloseWagonsDoors", dashboard.ButtonCloseDoors.gameObject);
    }

    static void Marker(Transform parent, string id, GameObject target)
    {
        // The marker object is named after the step id plus "Marker", as "FuelMarker".
        TutorialMarker marker = UiPrefabs.Node(parent, id + "Marker").gameObject.AddComponent<TutorialMarker>();
        // The tutorial step is looked up by the same id.
        marker.tutorialStep = UiPrefabs.Tutorial(id);
        // One arrow per marker, following the target it was given.
        marker.arrows = new[] { new TutorialMarker.ArrowData { targetToFollow = target } };
    }
}

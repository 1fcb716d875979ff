/*
 * Runs the garage screen where the player edits the train consist. It lists the profile's free
 * locomotives and wagons in grouped stacks, shows the current squad as a row between drop slots,
 * and shows a summary of the active passenger or freight mission. Opening the panel snapshots the
 * squad so a cancel can restore it, autosaves, and rebuilds all three containers. A drop onto a
 * slot goes through GarageSlotDrop: TryConnect runs the rule checks, then SeriousConnect attaches
 * the vehicle, either directly or through the connection popup. Save and Ride check the squad with
 * CheckSquad and respawn the train only when squadChanged is set or no train exists.
 */
using Jalnovio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extends SimplePanel. Open and Resume pair the base open with ShowPanel, and Pause and Close pair
/// HidePanel with the base close, so pausing hides the panel just as closing does.
/// </summary>
public class UISquadGarage : SimplePanel
{
    public RectTransform locosContainer;
    public RectTransform wagonsContainer;
    public RectTransform squadContainer;
    public ScrollRect locosScrollRect;
    public ScrollRect wagonsScrollRect;
    public ScrollRect squadScrollRect;
    public HorizontalButtScrollRect squadButtScrollRect;
    public UIWorkshopPopup WorkshopPopup;
    /// <summary>
    /// Holds the item last passed to SelectItem.
    /// </summary>
    public GarageVehicleItem draggedItem;
    /// <summary>
    /// Overlay that ShowPanel activates when the train is away from every mission point or still
    /// moving, unless cheats are on; squadEditDisabledClick reports which of the two conditions
    /// blocks editing.
    /// </summary>
    public RectTransform squadEditDisabled;
    /// <summary>
    /// HidePanel destroys every child of this container whenever the panel hides or pauses.
    /// </summary>
    public RectTransform onTopHandler;

    [Header("Mission Info Panel")]
    public RectTransform pasMissionScheduleContainer;
    public RectTransform freightMissionsContainer;
    public RectTransform noMissionsContainer;
    public RectTransform freightMissionInfoPanelContent;
    public RectTransform contentPasMissionSchedule;
    public Animator missionInfoPanelAnimator;

    [Header("Passenger Mission Info Panel Text")]
    public Text routeName;
    public Text distanceValue;
    public Text nextStationName;
    public Text profitValue;

    [Header("Mission Info Panel Prefabs")]
    public RectTransform consistEditorSelectedJobItemPrefab;
    public RectTransform PasMissionScheduleHeaderBoxPrefab;
    public RectTransform PasMissionScheduleBoxPrefab;

    [Header("Prefabs")]
    public RectTransform garageSlotPrefab;
    public RectTransform garageDisconectedDividerPrefab;
    public RectTransform GarageVehicleItemRamkaPrefab;
    public RectTransform GarageVehicleItemTrescPrefab;
    public RectTransform modalButtonPrefab;
    public RectTransform modalNoButtonPrefab;
    public RectTransform modalNoButtonWithPricePrefab;
    public RectTransform modalButtonWithPricePrefab;

    [Header("Connection Popup")]
    public RectTransform consistEditorConnectionPopup;

    /// <summary>
    /// ShowPanel sets this to true on every show. It decides whether the squad row gets its begin
    /// and end drop slots and whether the fix/refuel icons stay hidden.
    /// </summary>
    public bool editMode = false;

    /// <summary>
    /// Snapshot of the squad's vehicle list taken on show. Cancel puts it back.
    /// </summary>
    List<PlayerRailVehicle> hibernatedPlayerSquad;
    /// <summary>
    /// Trailing drop slot from the last RefreshSquadContainer in edit mode. The AddRailcar tutorial
    /// highlight follows it.
    /// </summary>
    RectTransform endGarageSlot;
    /// <summary>
    /// Current open state of the mission info panel. MissionPanelInfoClick flips it.
    /// </summary>
    bool missionInfoPanelState;

    /// <summary>
    /// Replaces the live list's contents in place, so code holding a reference to the same list
    /// sees the restored order. HibernetePlayerSquad must have run first; with a null snapshot
    /// AddRange throws ArgumentNullException.
    /// </summary>
    void RestorePlayerSquad()
    {
        GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Clear();
        GameController.Instance.currentProfile.playerSquad.playerRailVehicles.AddRange(hibernatedPlayerSquad);
    }

    void HibernetePlayerSquad()
    {
        // The new list copies only the vehicle references. Field changes made to the vehicles
        // themselves, such as missions cleared by DisconectVehicleItem, are not part of the
        // snapshot and are not undone by RestorePlayerSquad.
        hibernatedPlayerSquad = new List<PlayerRailVehicle>(GameController.Instance.currentProfile.playerSquad.playerRailVehicles);
    }

    public override void Open(Dictionary<string, object> panelParams = null)
    {
        // ShowPanel receives the parameters but does not read them.
        base.Open(panelParams);
        ShowPanel(panelParams);
    }

    public override void Resume()
    {
        // Resume goes through the same show path as Open, so coming back to this panel takes a
        // fresh snapshot, autosaves and rebuilds everything.
        base.Open();
        ShowPanel();
    }

    public override void Pause()
    {
        HidePanel();
        base.Close();
    }

    public override void Close()
    {
        HidePanel();
        base.Close();
    }

    void HidePanel()
    {
        // Resets the game state to NotSet before the panel goes inactive. ShowPanel sets it back
        // to Garage on the next show.
        GameEvents.Instance.GameStateChange(GameController.GameState.NotSet);
        gameObject.SetActive(false);
        ClearContainer(onTopHandler, 0);
    }

    public void EditClick()
    {
        // Opens the panel registered as "ConsistEditor" with an editMode flag in its parameters.
        editMode = true;
        Dictionary<string, object> panelParams = new Dictionary<string, object>(1);
        panelParams.Add("editMode", true);
        PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("ConsistEditor"), panelParams);
    }

    public void CancelOrBackClick()
    {
        // With no pending changes there is nothing to lose, so the player goes back without a
        // prompt.
        if(!GameController.Instance.currentProfile.playerSquad.squadChanged) 
        {
            PanelsManager.Instance.Back();
            return;
        }

        ModalWindow window = ModalWindow.Instance;
        window.Initialize();
        window.SetDescription("This will abandon any changes made to the consist. Continue?");

        UnityEngine.Events.UnityEvent yes = new UnityEngine.Events.UnityEvent();
        yes.AddListener(() => Cancel());
        UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
        no.AddListener(() => OnlyRefresh());

        // "Yes" uses the no-style prefab and runs Cancel to throw the changes away. "No" only
        // refreshes and keeps the edited squad.
        window.AddButton(modalNoButtonPrefab, "Yes", yes, "cancelButton");
        window.AddButton(modalButtonPrefab, "No", no, "noCancel");
        window.Show();
    }

    void Cancel()
    {
        // Restores the snapshot and clears squadChanged before going back. The flag must be false,
        // or a later Save or Ride would destroy and respawn a train that matches the restored
        // squad.
        RestorePlayerSquad();
        GameController.Instance.currentProfile.playerSquad.squadChanged = false;
        Debug.Log("squadChanged = false");
        PanelsManager.Instance.Back();
    }

    void ShowPanel(Dictionary<string, object> panelParams = null)
    {
        // Forcing editMode on means the snapshot is taken on every show.
        editMode = true;

        if (editMode)
            HibernetePlayerSquad();

        // Autosaves the profile as it is on entry.
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);

        RefreshLocosContainer();
        RefreshWagonsContainer();
        RefreshSquadContainer();
        // Scrolls the squad row to its right end, where the trailing drop slot sits.
        squadScrollRect.horizontalNormalizedPosition = 1f;

        GameEvents.Instance.GameStateChange(GameController.GameState.Garage);

        // Without cheats the overlay appears if either check fails. Example: a train within range
        // of a mission point but moving at speed 5 still gets the overlay, because IsTrainStopped
        // is false.
        if (GameController.Instance.cheatsEnabled)
            squadEditDisabled.gameObject.SetActive(false);
        else
            squadEditDisabled.gameObject.SetActive(!IsTrainOnStationArea() || !IsTrainStopped());

        // All three mission views are hidden first, so only the one chosen below is shown. A
        // passenger mission wins over freight missions when both exist.
        pasMissionScheduleContainer.gameObject.SetActive(false);
        freightMissionsContainer.gameObject.SetActive(false);
        noMissionsContainer.gameObject.SetActive(false);

        if (GameController.Instance.currentProfile.currentPasMission != null)
            DisplayPasMissionInfoPanel(GameController.Instance.currentProfile.currentPasMission);
        else if (GameController.Instance.currentProfile.CurrentMissions.Count > 0)
            DisplayFreightMissionInfoPanel();
        else
            noMissionsContainer.gameObject.SetActive(true);

        //Tutorial
        TutorialData add_railcar_data = TutorialManager.GetTutorialData("AddRailcar");
        // This runs after RefreshSquadContainer, so the second tutorial rect follows the end slot
        // created by this show rather than a destroyed one.
        add_railcar_data.rects[1].gameObjectToFollow = endGarageSlot;
        TutorialManager.ShowTutorialPopup(add_railcar_data);
    }

    public void OnlyRefresh()
    {
        RefreshLocosContainer();
        RefreshWagonsContainer();
        RefreshSquadContainer();
    }

    /// <summary>
    /// Remembers which vehicle item is being dragged.
    /// </summary>
    public void SelectItem(GarageVehicleItem item)
    {
        draggedItem = item;
    }


    public void RefreshLocosContainer()
    {
        // Rebuilds the locomotive list. Locos are sorted by modelName, and each run of consecutive
        // entries sharing the same railVehicleSO reference goes into one frame, with count
        // numbering the items inside it. Example: A, A, B gives a frame holding A with 1 and A
        // with 2, then a frame holding B with 1.
        ClearContainer(locosContainer, 0);
        RailVehicleObject prevRailVehicle = null;
        RectTransform railVehicleContainerRamka = null;
        int count = 1;

        List<PlayerRailVehicle> sortedList = GameController.Instance.currentProfile.playerLocos.OrderBy(w => w.railVehicleSO.modelName).ToList();
        foreach (PlayerRailVehicle playerVehicle in sortedList)
        {
            // Connected locos are skipped without updating prevRailVehicle, so a skipped entry
            // does not split a run of the same model.
            if (playerVehicle.IsConnected())
                continue;
            if (prevRailVehicle != playerVehicle.railVehicleSO)
            {
                railVehicleContainerRamka = InstantiateItem(GarageVehicleItemRamkaPrefab, locosContainer);
                count = 1;
            }
            else
            {
                count++;
            }

            RectTransform railVehicleContainerTresc = InstantiateItem(GarageVehicleItemTrescPrefab, railVehicleContainerRamka);
            GarageVehicleItem garageVehicleItem = railVehicleContainerTresc.GetComponent<GarageVehicleItem>();
            garageVehicleItem.playerVehicle = playerVehicle;
            garageVehicleItem.countValueUI.text = count.ToString();
            garageVehicleItem.squadGarage = this;
            garageVehicleItem.Build();

            // The fix/refuel icon appears only outside edit mode. For locos it shows if any of
            // brake, fuel or engine is not OK.
            if (editMode) {
                garageVehicleItem.ShowFixRefuelIcon(false);
            }
            else
            {
                garageVehicleItem.ShowFixRefuelIcon(!playerVehicle.IsBrakeOk() || !playerVehicle.IsFuelOk() || !playerVehicle.IsEngineOk());
            }


            prevRailVehicle = playerVehicle.railVehicleSO;
        }
    }

    public void RefreshWagonsContainer()
    {
        ClearContainer(wagonsContainer, 0);
        RailVehicleObject prevRailVehicle = null;
        PlayerWagon prevPlayerVehicle = null;
        RectTransform railVehicleContainerRamka = null;
        RectTransform railVehicleContainerTresc = null;
        int count = 1;

        // Wagons are sorted by model and then by unlockTime, and the casts assume every entry here
        // is a PlayerWagon. A new frame starts when the model changes or when the unlockTime
        // differs from the previous listed wagon. Example: X at 10, X at 10, X at 20 gives frames
        // counted 1, 2 and then 1.
        List<PlayerRailVehicle> sortedList = GameController.Instance.currentProfile.playerWagons.OrderBy(w => w.railVehicleSO.modelName).ThenBy(l => ((PlayerWagon)l).unlockTime).ToList();
        int listedWagons = 0;
        foreach (PlayerRailVehicle playerVehicle in sortedList)
        {
            // Abandoned wagons are left out here as well as connected ones.
            if (playerVehicle.IsConnected() || playerVehicle.IsAbandoned())
                continue;
            if (prevRailVehicle != playerVehicle.railVehicleSO || (prevRailVehicle == playerVehicle.railVehicleSO && ((PlayerWagon)playerVehicle).unlockTime != prevPlayerVehicle.unlockTime))
            {
                railVehicleContainerRamka = InstantiateItem(GarageVehicleItemRamkaPrefab, wagonsContainer);
                count = 1;
            }
            else
            {
                count++;
            }

            // Counts only the wagons actually listed, which excludes connected and abandoned ones.
            listedWagons++;

            railVehicleContainerTresc = InstantiateItem(GarageVehicleItemTrescPrefab, railVehicleContainerRamka);
            GarageVehicleItem garageVehicleItem = railVehicleContainerTresc.GetComponent<GarageVehicleItem>();
            garageVehicleItem.playerVehicle = playerVehicle;
            garageVehicleItem.countValueUI.text = count.ToString();
            garageVehicleItem.squadGarage = this;
            garageVehicleItem.Build();

            if (editMode) {
                garageVehicleItem.ShowFixRefuelIcon(false);
            }
            else
            {
                // For wagons the icon depends only on the brake state.
                garageVehicleItem.ShowFixRefuelIcon(!playerVehicle.IsBrakeOk());
            }

            prevPlayerVehicle = (PlayerWagon)playerVehicle;
            prevRailVehicle = playerVehicle.railVehicleSO;
        }

        // When no wagon is free to list, the SaveSquad tutorial is shown.
        if (listedWagons == 0)
            TutorialManager.ShowTutorialPopup("SaveSquad");
    }

    public void RefreshSquadContainer()
    {
        // Rebuilds the squad row in consist order. In edit mode it adds a leading slot (flagged
        // begin) only when the squad has at least one vehicle, one frame per vehicle, and always a
        // trailing slot. Example: 3 vehicles give 5 children, and an empty squad gives the single
        // trailing slot.
        ClearContainer(squadContainer, 0);

        //begin
        if (GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Count >= 1 && editMode)
        {
            RectTransform railVehicleContainerTresc = InstantiateItem(garageSlotPrefab, squadContainer);
            railVehicleContainerTresc.GetComponent<GarageSlot>().begin = true;
        }

        foreach (PlayerRailVehicle playerVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles)
        {
            RectTransform railVehicleContainerRamka = InstantiateItem(GarageVehicleItemRamkaPrefab, squadContainer);
            RectTransform railVehicleContainerTresc = InstantiateItem(GarageVehicleItemTrescPrefab, railVehicleContainerRamka);
            GarageVehicleItem garageVehicleItem = railVehicleContainerTresc.GetComponent<GarageVehicleItem>();
            garageVehicleItem.playerVehicle = playerVehicle;
            // Squad items are single vehicles, so the count badge is blanked and hidden.
            garageVehicleItem.countValueUI.text = string.Empty;
            garageVehicleItem.countValueBg.SetActive(false);
            garageVehicleItem.squadGarage = this;
            garageVehicleItem.Build();

            if (editMode) {
                garageVehicleItem.ShowFixRefuelIcon(false);
            }
            else {
                // Same rule as in the loco list: brake, fuel or engine not OK shows the icon, for
                // wagons too.
                garageVehicleItem.ShowFixRefuelIcon(!playerVehicle.IsBrakeOk() || !playerVehicle.IsFuelOk() || !playerVehicle.IsEngineOk());
            }
        }

        //end
        if (editMode)
            endGarageSlot = InstantiateItem(garageSlotPrefab, squadContainer);
    }

    public void MoveSquadContainer()
    {
        // Presses the squad scroller's right button. StopSquadContainer releases it.
        squadButtScrollRect.RightButtonDown();
    }

    public void StopSquadContainer()
    {
        squadButtScrollRect.ButtonUp();
    }

    public void MoveSquadContainerLeft()
    {
        squadButtScrollRect.LeftButtonDown();
    }

    RectTransform InstantiateItem(RectTransform item, RectTransform container)
    {
        // SetParent with its default keeps the world transform, so the local scale and position
        // are reset afterwards. Otherwise the copy would take a scale that makes up for the
        // parent's and keep the prefab's offset.
        RectTransform newItem = Instantiate(item);
        newItem.SetParent(container);
        newItem.GetComponent<RectTransform>().localScale = Vector3.one;
        newItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
        return newItem;
    }

    void ClearContainer(RectTransform container, int position)
    {
        // Destroys the children at index position and above, going from the last child down. Every
        // caller passes 0, which clears the container. Unity's Destroy takes effect at the end of
        // the frame, so items instantiated in the same frame are placed after children that are
        // still pending destruction.
        for (int i = container.childCount - 1; i >= position; i--)
        {
            Destroy(container.GetChild(i).gameObject);
        }
    }

    public void DisconectVehicleItem(GarageVehicleItem item)
    {
        // A freight wagon carrying a mission, or a passenger wagon or loco while a passenger
        // mission is active, gets a confirmation dialog and the method returns without
        // disconnecting. "Yes" cancels the mission and refreshes but does not call
        // DisconnectOneVehicle itself.
        if (item.playerVehicle.IsFreightWagon())
        {
            MissionSlot freightMission = ((PlayerWagon)item.playerVehicle).mission;
            if (freightMission != null)
            {
                ModalWindow window = ModalWindow.Instance;
                window.Initialize();
                window.SetDescription("This car is loaded, removing it will cancel the mission for its cargo. Continue?");

                UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
                no.AddListener(() => OnlyRefresh());
                UnityEngine.Events.UnityEvent yes = new UnityEngine.Events.UnityEvent();
                yes.AddListener(() => {
                    CancelFreightMission(freightMission);
                    OnlyRefresh();
                });

                window.AddButton(modalNoButtonPrefab, "No", no, "NoButton");

                // With a penalty the priced button is used and its label shows the penalty.
                // Example: a penalty of 150 gives the label "150". With no penalty the plain
                // button is used.
                if (freightMission.GetPenalty() > 0)
                {
                    window.AddButton(modalButtonWithPricePrefab, "Yes", yes, "YesButton");
                    ModalWindowButtonWithPrice modalButton = (ModalWindowButtonWithPrice)window.GetButtonById("YesButton");
                    modalButton.price.text = freightMission.GetPenalty().ToString();
                }
                else
                {
                    window.AddButton(modalButtonPrefab, "Yes", yes, "YesButton");
                }
                window.Show();
                return;
            }
        }
        else if (item.playerVehicle.IsPasWagon() || item.playerVehicle.IsLoco())
        {
            PasMission pasMission = GameController.Instance.currentProfile.currentPasMission;
            if (pasMission != null)
            {
                ModalWindow window = ModalWindow.Instance;
                window.Initialize();
                window.SetDescription("You can't modify the consist with an active Passenger mission.\nDo You want to cancel the mission?");

                UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
                no.AddListener(() => OnlyRefresh());
                UnityEngine.Events.UnityEvent yes = new UnityEngine.Events.UnityEvent();
                yes.AddListener(() => { CancelPasMission(pasMission); OnlyRefresh(); });

                window.AddButton(modalNoButtonPrefab, "No", no, "NoButton");

                if (pasMission.GetPenalty() > 0)
                {
                    window.AddButton(modalButtonWithPricePrefab, "Yes", yes, "YesButton");
                    ModalWindowButtonWithPrice modalButton = (ModalWindowButtonWithPrice)window.GetButtonById("YesButton");
                    modalButton.price.text = pasMission.GetPenalty().ToString();
                }
                else
                {
                    window.AddButton(modalButtonPrefab, "Yes", yes, "YesButton");
                }
                window.Show();
                return;
            }
        }

        // An abandoned vehicle is taken out of every squad in playerSquads that lists it, instead
        // of going through the squad's normal disconnect.
        if (item.playerVehicle.IsAbandoned())
        {
            foreach (PlayerSquad squad in GameController.Instance.currentProfile.playerSquads)
            {
                if (squad.playerRailVehicles.Contains(item.playerVehicle))
                    squad.playerRailVehicles.Remove(item.playerVehicle);
            }
        }
        else
        {
            // After the disconnect a wagon loses both its freight and passenger mission links. If
            // a passenger mission is running, its comfort is recomputed from the remaining squad.
            GameController.Instance.currentProfile.playerSquad.DisconnectOneVehicle(item.playerVehicle);

            if (!item.playerVehicle.IsLoco())
            {
                ((PlayerWagon)item.playerVehicle).mission = null;
                ((PlayerWagon)item.playerVehicle).pasMission = null;

                if (GameController.Instance.currentProfile.currentPasMission != null && item.playerVehicle.IsPasWagon())
                    GameController.Instance.currentProfile.currentPasMission.comfort = GameController.Instance.currentProfile.playerSquad.GetMaxPasSquadComfort();
            }

            // Setting squadChanged makes the next SaveClick or Ride destroy and respawn the train.
            // Unparenting the main camera keeps it from being destroyed along with the train
            // object if it was parented under it.
            GameController.Instance.currentProfile.playerSquad.squadChanged = true;
            CameraManager.Instance.mainCamera.transform.parent = null;
        }

        // Autosaves on every path that reaches here, including removal of an abandoned vehicle.
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }

    void CancelFreightMission(MissionSlot mission)
    {
        // Cancels the mission and rebuilds the squad and wagon lists. The dialog's Yes handler
        // then calls OnlyRefresh, which rebuilds all three lists again.
        mission.CancelMission();
        RefreshSquadContainer();
        RefreshWagonsContainer();
    }

    public void CancelPasMission(PasMission pasMission)
    {
        pasMission.CancelMission();
        RefreshSquadContainer();
        RefreshWagonsContainer();
    }

    /// <summary>
    /// CheckSquad runs before Back, so an invalid squad keeps the player in the garage with a
    /// dialog. After Back the train object is destroyed only if the squad changed, and a new train
    /// is spawned if the squad changed or no train exists. Example: an unchanged squad with an
    /// existing train only goes back.
    /// </summary>
    public void SaveClick()
    {
        if (!CheckSquad())
            return;
           

        PanelsManager.Instance.Back();

        if (GameController.Instance.CurrentTrainSquad != null && GameController.Instance.currentProfile.playerSquad.squadChanged)
            Destroy(GameController.Instance.CurrentTrainSquad.gameObject);

        if (!CheckSquad())
            return;

        if (GameController.Instance.currentProfile.playerSquad.squadChanged || GameController.Instance.CurrentTrainSquad == null)
        {
            GameController.Instance.SpawnTrain(GameController.Instance.currentProfile.playerSquad);
            GameController.Instance.currentProfile.playerSquad.squadChanged = false;
            Debug.Log("Squad changed = false");
        }
    }

    /// <summary>
    /// Uses the same validation and respawn rule as SaveClick, then switches to the Game state,
    /// unpauses and closes the panels instead of going back.
    /// </summary>
    public void Ride()
    {
        if (!CheckSquad())
            return;

        if (GameController.Instance.CurrentTrainSquad != null && GameController.Instance.currentProfile.playerSquad.squadChanged)
            Destroy(GameController.Instance.CurrentTrainSquad.gameObject);

        if (GameController.Instance.currentProfile.playerSquad.squadChanged || GameController.Instance.CurrentTrainSquad == null)
        {
            GameController.Instance.SpawnTrain(GameController.Instance.currentProfile.playerSquad);
            GameController.Instance.currentProfile.playerSquad.squadChanged = false;
            Debug.Log("Squad changed = false");
        }

        GameEvents.Instance.GameStateChange(GameController.GameState.Game);
        GameController.Instance.UnpauseGame();

        PanelsManager.Instance.Close();
    }

    /// <summary>
    /// Returns false and shows an Ok dialog that refreshes the lists when the squad is missing or
    /// empty, or when it has no locomotive. The empty check comes first, so an empty squad gets
    /// only the empty-consist message.
    /// </summary>
    bool CheckSquad()
    {
        if (GameController.Instance.currentProfile.playerSquad == null || GameController.Instance.currentProfile.playerSquad.playerRailVehicles == null || GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Count == 0)
        {
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();

            UnityEngine.Events.UnityEvent ok = new UnityEngine.Events.UnityEvent();
            ok.AddListener(() => { OnlyRefresh(); });
            window.SetDescription("You can't save an empty consist");
            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            return false;
        }

        if (!GameController.Instance.currentProfile.playerSquad.ContainsLoco())
        {
            UnityEngine.Events.UnityEvent ok = new UnityEngine.Events.UnityEvent();
            ok.AddListener(() => { OnlyRefresh(); });
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You need to have at least one locomotive in your consist");
            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens the workshop popup for the vehicle's model object, not for the single vehicle
    /// instance.
    /// </summary>
    public void FixRefuel(PlayerRailVehicle playerRailVehicle)
    {        
        WorkshopPopup.gameObject.SetActive(true);
        WorkshopPopup.Display(playerRailVehicle.railVehicleSO);
    }

    bool IsTrainOnStationArea()
    {
        // Returns true when no train exists, or when the main loco body is strictly closer than
        // 500 units to any passenger station point or freight mission point. Example: 499.9 units
        // passes, exactly 500 does not.
        float maxDistance = 500;
        if (GameController.Instance.CurrentTrainSquad == null)
            return true;
        Vector3 trainPos = GameController.Instance.CurrentTrainSquad.GetMainLoco.Body.transform.position;

        foreach (PasMapMissionPoint item in TrainStationPassengersManager.Instance.pasMapMissionPoints)
            if (Vector3.Distance(trainPos, item.transform.position) < maxDistance)
                return true;

        foreach (MapMissionPoint item in TracksManager.Instance.freightMissionPoints)
            if (Vector3.Distance(trainPos, item.transform.position) < maxDistance)
                return true;

        return false;
    }

    bool IsTrainStopped()
    {
        // With no train, editing counts as allowed. Otherwise the speed of the TrainEngine on the
        // squad object must be below 0.1 in magnitude, in either direction.
        TrainSquad squad = GameController.Instance.CurrentTrainSquad;
        if (squad == null)
            return true;

        if (Mathf.Abs(squad.GetComponent<TrainEngine>().currentSpeed) < 0.1f)
            return true;

        return false;
    }

    /// <summary>
    /// The station check runs before the stopped check, so a train that is both far away and moving
    /// gets only the station message. The disassemble button is added only when some mission is
    /// chosen. If both checks pass, nothing is shown.
    /// </summary>
    public void squadEditDisabledClick()
    {
        UnityEngine.Events.UnityEvent ok = new UnityEngine.Events.UnityEvent();
        ok.AddListener(() => { OnlyRefresh(); });

        if (!IsTrainOnStationArea())
        {
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You have to be at a station or a freight yard to modify the consist");

            UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
            no.AddListener(() => ShowDisassembleSquadDialog());

            if (GameController.Instance.HasAnyMissionChosen())
                window.AddButton(modalNoButtonPrefab, "Disassemble squad", no, "RemoveButton");

            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            return;
        }

        if (!IsTrainStopped())
        {
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You have to stop the train to modify the consist");

            UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
            no.AddListener(() => ShowDisassembleSquadDialog());

            if (GameController.Instance.HasAnyMissionChosen())
                window.AddButton(modalNoButtonPrefab, "Disassemble", no, "RemoveButton");

            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            return;
        }
    }

    public void ShowDisassembleSquadDialog()
    {
        // Asks before taking apart the whole train. "Yes" runs DisassembleSquad, and "No" only
        // refreshes.
        ModalWindow window = ModalWindow.Instance;
        window.Initialize();
        window.SetDescription("Do you realy want to disassemble your whole train and cancel all your missions?");

        UnityEngine.Events.UnityEvent yes = new UnityEngine.Events.UnityEvent();
        yes.AddListener(() => DisassembleSquad());

        UnityEngine.Events.UnityEvent no = new UnityEngine.Events.UnityEvent();
        no.AddListener(() => OnlyRefresh());

        // The cost is negated twice, so the label shows GetDisassembleCost unchanged. Example: a
        // cost of 300 gives price = -300 and the label "300".
        int price = GameController.Instance.currentProfile.playerSquad.GetDisassembleCost() * -1;
        // "Yes" uses the priced no-style prefab. Its price label is reached through GetButtonById
        // and then its ModalWindowButtonWithPrice component.
        window.AddButton(modalNoButtonWithPricePrefab, "Yes", yes, "RemoveButton");

        window.GetButtonById("RemoveButton").GetComponent<ModalWindowButtonWithPrice>().price.text = (price * -1).ToString();
        window.AddButton(modalButtonPrefab, "No", no, "okButton");
        window.Show();
    }

    public void DisassembleSquad()
    {
        // Takes the squad apart, then rebuilds all three lists so the freed vehicles show up in
        // the loco and wagon lists.
        GameController.Instance.currentProfile.playerSquad.Disassemble();
        OnlyRefresh();
    }

    public void MissionPanelInfoClick()
    {
        // Flips the stored state and passes the new value to the animator's "IsOpen" parameter in
        // the same step.
        missionInfoPanelAnimator.SetBool("IsOpen", missionInfoPanelState = !missionInfoPanelState);
    }

    public void DisplayFreightMissionInfoPanel()
    {
        // Empties the freight panel and adds one job item for each current mission, in list order.
        UIUtils.ClearContainer(freightMissionInfoPanelContent);
        freightMissionsContainer.gameObject.SetActive(true);

        foreach (MissionSlot item in GameController.Instance.currentProfile.CurrentMissions)
        {
            RectTransform consistEditorSelectedJobItemRTransform = InstantiateItem(consistEditorSelectedJobItemPrefab, freightMissionInfoPanelContent);
            UIConsistEditorSelectedJobItem consistEditorSelectedJobItem = consistEditorSelectedJobItemRTransform.GetComponent<UIConsistEditorSelectedJobItem>();
            consistEditorSelectedJobItem.freightMission = item;
            consistEditorSelectedJobItem.Build();
        }
    }

    public void DisplayPasMissionInfoPanel_Obsolete(PasMission pasMission)
    {
        // The schedule container is activated before the null check, so a null mission leaves the
        // schedule visible and empty. Otherwise a header box comes first, then one box per mission
        // element after relative distances are set.
        UIUtils.ClearContainer(contentPasMissionSchedule);
        pasMissionScheduleContainer.gameObject.SetActive(true);

        if (pasMission == null)
            return;

        pasMission.SetRelativeDistances();

        UIUtils.InstantiateItem(PasMissionScheduleHeaderBoxPrefab, contentPasMissionSchedule);

        foreach (PasMissionElement element in pasMission.missionElements)
        {
            RectTransform itemRTransform = InstantiateItem(PasMissionScheduleBoxPrefab, contentPasMissionSchedule);
            PasMissionScheduleBox item = itemRTransform.GetComponent<PasMissionScheduleBox>();
            item.missionElement = element;
            item.Build();
        }
    }

    public void DisplayPasMissionInfoPanel(PasMission pasMission)
    {
        // Returns before activating anything when there is no mission. SetRelativeDistances is
        // called before the route text is built.
        if (pasMission == null)
            return;

        pasMissionScheduleContainer.gameObject.SetActive(true);

        pasMission.SetRelativeDistances();
        routeName.text = pasMission.GetFormattedRouteName();
        distanceValue.text = pasMission.GetFormattedTotalNissionDistance();
        nextStationName.text = pasMission.currentMissionElement.station.stationName;

        // The perk bonus is appended only when the bonus percent is above 100 and the profit is
        // positive. Example: if the profit is 1000, the percent is 120 and the additional profit
        // is 200, the label reads "1000 +200".
        string profitText = pasMission.GetProfit().ToString();
        if (pasMission.GetPerkBonusPercent() > 100 && pasMission.GetProfit() > 0)
            profitText += " +" + pasMission.GetPerkAdditionalProfit();
        profitValue.text = profitText;
    }

    /// <summary>
    /// Checks whether a drop may go ahead, in this order: already connected, active passenger
    /// mission, mixing passenger and freight cars, mixing loco models, loco count limit, placement
    /// at the ends. Each failure shows a dialog, rebuilds the affected lists and returns false.
    /// True means the caller may connect.
    /// </summary>
    public bool TryConnect(PlayerRailVehicle vehicle, bool begin)
    {
        if (vehicle.IsConnected())
        {
            Debug.Log("Juz podczepiony");
            RefreshSquadContainer();
            return false;
        }

        //komunikat o zawieszonej misji na żądanie gracza
        UnityEngine.Events.UnityEvent ok = new UnityEngine.Events.UnityEvent();
        ok.AddListener(() => OnlyRefresh());

        //komunikat o zawieszonej misji
        if (GameController.Instance.currentProfile.currentPasMission != null)
        {
            // Any active passenger mission blocks every connection, including locos and freight
            // wagons. The dialog offers to cancel the mission, priced with its penalty when there
            // is one.
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You can't modify the consist with an active Passenger mission.\nDo You want to cancel the mission?");

            UnityEngine.Events.UnityEvent yes = new UnityEngine.Events.UnityEvent();
            yes.AddListener(() => { CancelPasMission(GameController.Instance.currentProfile.currentPasMission); OnlyRefresh(); });

            window.AddButton(modalNoButtonPrefab, "No", ok, "NoButton");

            if (GameController.Instance.currentProfile.currentPasMission.GetPenalty() > 0)
            {
                window.AddButton(modalButtonWithPricePrefab, "Yes", yes, "YesButton");
                ModalWindowButtonWithPrice modalButton = (ModalWindowButtonWithPrice)window.GetButtonById("YesButton");
                modalButton.price.text = GameController.Instance.currentProfile.currentPasMission.GetPenalty().ToString();
            }
            else
            {
                window.AddButton(modalButtonPrefab, "Yes", yes, "YesButton");
            }

            window.Show();
            return false;
        }

        // Locos skip this check. A passenger wagon is refused if the squad holds any freight
        // wagon, and a freight wagon is refused if it holds any passenger wagon.
        if ((!vehicle.IsLoco() && vehicle.IsPasWagon() && GameController.Instance.currentProfile.playerSquad.GetFreightWagonCount()>0) ||
            (!vehicle.IsLoco() && vehicle.IsFreightWagon() && GameController.Instance.currentProfile.playerSquad.GetPasWagonCount() > 0))
        {
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You can't mix Passenger and Freight cars in the same consist");
            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            RefreshWagonsContainer();
            RefreshSquadContainer();
            return false;
        }


        //komunikat o tym, ze nie wolno mieszac lokomotyw miedzy sobą
        if (vehicle.IsLoco())
        {
            // A loco is refused if the squad already holds a loco with a different model object.
            foreach (PlayerRailVehicle item in GameController.Instance.currentProfile.playerSquad.playerRailVehicles)
            {
                if (item.IsLoco() && item.railVehicleSO != vehicle.railVehicleSO)
                {
                    ModalWindow window = ModalWindow.Instance;
                    window.Initialize();
                    window.SetDescription("You can't mix locomotive types in one consist");
                    window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
                    window.Show();
                    RefreshLocosContainer();
                    RefreshSquadContainer();
                    return false;
                }
            }
        }

        //komunikat o tym, ile lokomotyw nalezy przypiac
        if (vehicle.IsLoco() && ((LocoObject)vehicle.railVehicleSO).consist <= GameController.Instance.currentProfile.playerSquad.GetLocosCount())
        {
            // The model's consist value caps how many locos the squad may hold. A value at or
            // below the current loco count refuses the drop. Example: consist 2 with 2 locos
            // attached refuses a third, with the "Up to two" text. A consist outside 1 to 4 leaves
            // the description empty.
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            string warning = string.Empty;
            switch (((LocoObject)vehicle.railVehicleSO).consist)
            {
                case 1:
                    warning = "This locomotive can not form a Multiple Unit";
                    break;
                case 2:
                    warning = "Up to two locomotives of this type may form a Multiple Unit";
                    break;
                case 3:
                    warning = "Up to three locomotives of this type may form a Multiple Unit";
                    break;
                case 4:
                    warning = "Up to four locomotives of this type may form a Multiple Unit";
                    break;
            }
            window.SetDescription(warning);
            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            RefreshLocosContainer();
            RefreshSquadContainer();
            return false;
        }

        //komunikat o mozliwych miejscach dolaczania wagonow
        Profile profile = GameController.Instance.currentProfile;
        // Once the squad has a loco, a new loco may only go to an end that is already a loco. Once
        // it has wagons, a wagon may not go to an end that is a loco. Example: with [Loco, Wagon],
        // a loco fits at the begin but not at the end, and a wagon fits at the end but not at the
        // begin.
        if ((vehicle.IsLoco() &&  begin && profile.playerSquad.ContainsLoco() && !profile.playerSquad.playerRailVehicles[0].IsLoco()) ||
           (vehicle.IsLoco() && !begin && profile.playerSquad.ContainsLoco() && !profile.playerSquad.playerRailVehicles[profile.playerSquad.playerRailVehicles.Count -1].IsLoco()) ||
           (!vehicle.IsLoco() &&  begin && profile.playerSquad.HasWagons()  &&  profile.playerSquad.playerRailVehicles[0].IsLoco()) ||
           (!vehicle.IsLoco() && !begin && profile.playerSquad.HasWagons()  &&  profile.playerSquad.playerRailVehicles[profile.playerSquad.playerRailVehicles.Count - 1].IsLoco()))
        {
            ModalWindow window = ModalWindow.Instance;
            window.Initialize();
            window.SetDescription("You must place your locomotives either at the fromt or rear of the consist");
            window.AddButton(modalButtonPrefab, "Ok", ok, "okButton");
            window.Show();
            OnlyRefresh();
            return false;
        }

        return true;
    }

    public void GarageSlotDrop(PlayerRailVehicle playerRailVehicle, bool begin)
    {
        // After TryConnect passes, the connection popup is shown when more than one disconnected
        // vehicle of this type exists. Otherwise the vehicle is connected at once.
        if (TryConnect(playerRailVehicle, begin))
        {
            if (playerRailVehicle.GetDisconectedPlayerRailVehiclesCountOfThisType() > 1)
            {
                DisplayConnectionPopup(playerRailVehicle, begin);
                consistEditorConnectionPopup.gameObject.SetActive(true);
            }
            else
            {
                consistEditorConnectionPopup.gameObject.SetActive(false);
                SeriousConnect(playerRailVehicle, begin);
            }
        }
    }



    void DisplayConnectionPopup(PlayerRailVehicle playerRailVehicle, bool begin)
    {
        consistEditorConnectionPopup.gameObject.SetActive(true);
        UISquadGarageConnectionPopup connectionPopup = consistEditorConnectionPopup.GetComponent<UISquadGarageConnectionPopup>();
        connectionPopup.Display(playerRailVehicle, begin);
    }

    public void SeriousConnect(PlayerRailVehicle vehicle, bool begin)
    {
        // Connects the vehicle at the chosen end. A passenger wagon added during a passenger
        // mission is linked to that mission, and the mission's comfort is recomputed.
        GameController.Instance.currentProfile.playerSquad.ConnectOneVehicle(vehicle, begin);

        if (GameController.Instance.currentProfile.currentPasMission != null && vehicle.IsPasWagon())
        {
            GameController.Instance.currentProfile.currentPasMission.comfort = GameController.Instance.currentProfile.playerSquad.GetMaxPasSquadComfort();
            ((PlayerWagon)vehicle).pasMission = GameController.Instance.currentProfile.currentPasMission;
        }


        // Removes the vehicle from any squad in playerSquads whose list contains it.
        foreach (PlayerSquad squad in GameController.Instance.currentProfile.playerSquads)
        {
            if (squad.playerRailVehicles.Contains(vehicle))
                squad.playerRailVehicles.Remove(vehicle);
        }

        // Autosaves and rebuilds all lists, then scrolls the squad row toward the end that got the
        // vehicle: right for the trailing slot, left for the leading one.
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);

        RefreshLocosContainer();
        RefreshWagonsContainer();
        RefreshSquadContainer();
        if (!begin)
            MoveSquadContainer();
        else
            MoveSquadContainerLeft();
    }
}

/*
 * Builds and drives the garage panel. It lists the profile's locomotives and wagons whose
 * IsConnected() is false, grouped by model, and shows the current squad (the consist) in three
 * scrollable containers. From here the player can fix brakes, fix engines and refuel, paying coins
 * per vehicle; edit the consist, with a snapshot restored on cancel; and start riding, which
 * respawns the train only if the consist changed. Every method reads and writes
 * GameController.Instance.currentProfile. ShowPanel must set editMode before the Refresh*Container
 * calls, because edit mode hides repair icons, adds squad slots and skips price updates. Purchase
 * handlers buy for each vehicle, then rebuild one container, then save the profile.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovio;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class UIWorkshop : SimplePanel
{
    /// <summary>
    /// Parents for the generated rows: unconnected locomotives, unconnected and non-abandoned
    /// wagons, and the current squad, in that order. Each is fully rebuilt on every refresh.
    /// </summary>
    public RectTransform locosContainer;
    public RectTransform wagonsContainer;
    public RectTransform squadContainer;

    public RectTransform FreightInfoPanelContent;

    public ScrollRect locosScrollRect;
    public ScrollRect wagonsScrollRect;
    public ScrollRect squadScrollRect;

    public HorizontalButtScrollRect squadButtScrollRect;


    public UIWorkshopPopup WorkshopPopup;

    /// <summary>
    /// Set by SelectItem when a vehicle row is picked up; nothing else in this class reads it.
    /// </summary>
    public UIWorkshopVehicleItem draggedItem;

    /// <summary>
    /// Overlay that blocks squad editing. ShowPanel activates it when the train is away from a
    /// station or still moving; squadEditDisabledClick explains which condition applies.
    /// </summary>
    public RectTransform squadEditDisabled;

    public RectTransform onTopHandler;

    [Header("Fix and Refuel prices on buttons")]
    public Text locosFixAllEnginesPrice;
    public Text locosFixAllBrakesPrice;
    public Text locosRefuelAllPrice;

    public Text wagonsFixAllBrakesPrice;

    public Text onMapFixAllEnginesPrice;
    public Text onMapFixAllBrakesPrice;
    public Text onMapRefuelAllPrice;

    [Header("Fix and Refuel buttons")]
    public Button locosFixAllEnginesButton;
    public Button locosFixAllBrakesButton;
    public Button locosRefuelAllButton;

    public Button wagonsFixAllBrakesButton;

    public Button onMapFixAllEnginesButton;
    public Button onMapFixAllBrakesButton;
    public Button onMapRefuelAllButton;

    [Header("Prefabs")]
    public RectTransform garageSlotPrefab;
    public RectTransform garageDisconectedDividerPrefab;
    public RectTransform GarageVehicleItemRamkaPrefab;
    public RectTransform GarageVehicleItemTrescPrefab;
    public RectTransform modalButtonPrefab;
    public RectTransform modalNoButtonPrefab;
    public RectTransform modalNoButtonWithPricePrefab;
    public RectTransform modalButtonWithPricePrefab;

    [Header("Inapps")]
    public Inapp FixBrakesPerPercentInapp;
    public Inapp FixEnginePerPercentInapp;
    public Inapp RefuelPer10GallonsInapp;

    /// <summary>
    /// True while the panel is in consist-editing mode. ShowPanel sets it from whether panel
    /// parameters were passed, and EditClick sets it before opening the editor.
    /// </summary>
    public bool editMode = false;
    /// <summary>
    /// Shallow copy of the squad's vehicle list taken on entering edit mode. Only membership and
    /// order are restored later; the vehicle objects are shared, so changes to their own state are
    /// not undone.
    /// </summary>
    List<PlayerRailVehicle> hibernatedPlayerSquad;

    /// <summary>
    /// Replaces the squad's contents with the snapshot. Clear then AddRange keeps the same list
    /// instance, so anything holding a reference to that list sees the restored contents.
    /// </summary>
    void RestorePlayerSquad()
    {
        GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Clear();
        GameController.Instance.currentProfile.playerSquad.playerRailVehicles.AddRange(hibernatedPlayerSquad);
    }

    void HibernetePlayerSquad()
    {
        hibernatedPlayerSquad = new List<PlayerRailVehicle>(GameController.Instance.currentProfile.playerSquad.playerRailVehicles);
    }

    /// <summary>
    /// Any non-null panelParams puts ShowPanel into edit mode.
    /// </summary>
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        base.Open(panelParams);
        ShowPanel(panelParams);
    }

    /// <summary>
    /// Resume calls ShowPanel with no parameters, so coming back to this panel always leaves edit
    /// mode and takes no new snapshot.
    /// </summary>
    public override void Resume()
    {
        ShowPanel();
        base.Open();
    }

    /// <summary>
    /// Pausing hides the panel the same way closing does, including resetting the game state to
    /// NotSet.
    /// </summary>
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
        GameEvents.Instance.GameStateChange(GameController.GameState.NotSet);
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Only the presence of a parameter dictionary matters to ShowPanel; the "editMode" value
    /// inside it is never read there.
    /// </summary>
    public void EditClick()
    {
        editMode = true;
        Dictionary<string, object> workshopEditorParams = new Dictionary<string, object>(1);
        workshopEditorParams.Add("editMode", true);
        PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("ConsistEditor"), workshopEditorParams);
    }

    /// <summary>
    /// Leaves at once when the squad is unchanged. Otherwise it asks first: the "Cancel" button
    /// runs Cancel (restore and back), and "No Cancel" has an empty event and just closes the
    /// dialog.
    /// </summary>
    public void CancelOrBackClick()
    {
        if (!GameController.Instance.currentProfile.playerSquad.squadChanged)
        {
            PanelsManager.Instance.Back();
        }
        else
        {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("This will abandon any changes made to the consist. Continue?");

            UnityEvent okEvent = new UnityEvent();
            okEvent.AddListener(() => { Cancel(); });

            modalWindow.AddButton(modalNoButtonPrefab, "Cancel", okEvent, "cancelButton");
            modalWindow.AddButton(modalButtonPrefab, "No Cancel", new UnityEvent(), "noCancel");
            modalWindow.Show();
        }
    }


    /// <summary>
    /// Totals repair and refuel prices over locomotives with IsConnected() false, the same set the
    /// matching click handlers buy for. Example: engine prices 30 and 0 give 30, so the button
    /// shows with "30"; two zeros hide it.
    /// </summary>
    void DisplayLocosFixAndRefuelPrices()
    {
        int fixAllEnginesPrice = 0;
        int fixAllBrakesPrice = 0;
        int refuelPrice = 0;

        foreach (PlayerRailVehicle playerLoco in GameController.Instance.currentProfile.playerLocos.Where(l => !l.IsConnected()))
        {
            fixAllEnginesPrice += playerLoco.GetFixEnginePrice(FixEnginePerPercentInapp);
            fixAllBrakesPrice += playerLoco.GetFixBrakePrice(FixBrakesPerPercentInapp);
            refuelPrice += playerLoco.GetRefuelPrice(RefuelPer10GallonsInapp);
        }

        locosFixAllEnginesButton.gameObject.SetActive(fixAllEnginesPrice > 0);
        locosFixAllBrakesButton.gameObject.SetActive(fixAllBrakesPrice > 0);
        locosRefuelAllButton.gameObject.SetActive(refuelPrice > 0);

        locosFixAllEnginesPrice.text = fixAllEnginesPrice.ToString();
        locosFixAllBrakesPrice.text = fixAllBrakesPrice.ToString();
        locosRefuelAllPrice.text = refuelPrice.ToString();
    }

    void DisplayWagonsFixAllBrakesPrice()
    {
        int fixAllBrakesPrice = 0;

        foreach (PlayerRailVehicle playerWagon in GameController.Instance.currentProfile.playerWagons.Where(w => !w.IsConnected()))
        {
            fixAllBrakesPrice += playerWagon.GetFixBrakePrice(FixBrakesPerPercentInapp);
        }

        wagonsFixAllBrakesButton.gameObject.SetActive(fixAllBrakesPrice > 0);
        wagonsFixAllBrakesPrice.text = fixAllBrakesPrice.ToString();
    }

    /// <summary>
    /// Sums over every vehicle in the current squad, wagons included, and leaves it to each
    /// vehicle's price getter to return 0 where an action does not apply.
    /// </summary>
    void DisplayOnMapFixAndRefuelPrices()
    {
        int fixAllEnginesPrice = 0;
        int fixAllBrakesPrice = 0;
        int refuelPrice = 0;

        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles)
        {
            fixAllEnginesPrice += playerRailVehicle.GetFixEnginePrice(FixEnginePerPercentInapp);
            fixAllBrakesPrice += playerRailVehicle.GetFixBrakePrice(FixBrakesPerPercentInapp);
            refuelPrice += playerRailVehicle.GetRefuelPrice(RefuelPer10GallonsInapp);
        }

        onMapFixAllEnginesButton.gameObject.SetActive(fixAllEnginesPrice > 0);
        onMapFixAllBrakesButton.gameObject.SetActive(fixAllBrakesPrice > 0);
        onMapRefuelAllButton.gameObject.SetActive(refuelPrice > 0);

        onMapFixAllEnginesPrice.text = fixAllEnginesPrice.ToString();
        onMapFixAllBrakesPrice.text = fixAllBrakesPrice.ToString();
        onMapRefuelAllPrice.text = refuelPrice.ToString();
    }

    /// <summary>
    /// Buys brake repair for each unconnected loco, quantity 100 minus its brake state: a brake at
    /// 73 buys 27 units. Coins go by ref, so the purchase works on the profile field itself. One
    /// container refresh and one save follow the whole loop.
    /// </summary>
    public void LocosFixAllBrakesClick()
    {
        Debug.Log("LocosFixAllBrakesClick()");
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerLocos.Where(l => !l.IsConnected()))
        {
            MGPaymentSystem.GetInstance().InternalPurchase<PlayerRailVehicle>(FixBrakesPerPercentInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             FixBrakeSuccessful,
                                                                             playerRailVehicle,
                                                                             FixFailed,
                                                                             100 - playerRailVehicle.GetFormattedBrakeState());
        }
        RefreshLocosContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }

    public void LocosFixAllEnginesClick()
    {
        Debug.Log("LocosFixAllEnginesClick()");
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerLocos.Where(l => !l.IsConnected()))
        {
            MGPaymentSystem.GetInstance().InternalPurchase<PlayerRailVehicle>(FixEnginePerPercentInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             FixEngineSuccessful,
                                                                             playerRailVehicle,
                                                                             FixFailed,
                                                                             100 - playerRailVehicle.GetFormattedEngineState());
        }
        RefreshLocosContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }

    /// <summary>
    /// Uses InternalPurchaseDebet with no failure callback. The cast requires every unconnected
    /// loco to be a PlayerDieselLoco; any other type throws InvalidCastException and stops the loop
    /// before the refresh and save.
    /// </summary>
    public void LocosRefuelAllClick()
    {
        Debug.Log("LocosRefuelAllClick()");
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerLocos.Where(l => !l.IsConnected()))
        {
            MGPaymentSystem.GetInstance().InternalPurchaseDebet<PlayerRailVehicle>(RefuelPer10GallonsInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             RefuelSuccessful,
                                                                             playerRailVehicle,
                                                                             ((PlayerDieselLoco)playerRailVehicle).GetRefuelQuantity()
                                                                             );
        }
        RefreshLocosContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }





    /// <summary>
    /// Same per-vehicle brake purchase as the loco version, applied to unconnected wagons, followed
    /// by a wagon-container refresh.
    /// </summary>
    public void WagonsFixAllBrakesClick()
    {
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerWagons.Where(w => !w.IsConnected()))
        {
            MGPaymentSystem.GetInstance().InternalPurchase<PlayerRailVehicle>(FixBrakesPerPercentInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             FixBrakeSuccessful,
                                                                             playerRailVehicle,
                                                                             FixFailed,
                                                                             100 - playerRailVehicle.GetFormattedBrakeState());
        }
        RefreshWagonsContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }






    /// <summary>
    /// Applies to every squad vehicle, locomotives and wagons alike, whereas the engine and refuel
    /// handlers below filter with IsLoco().
    /// </summary>
    public void OnMapFixAllBrakesClick()
    {
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles)
        {
            MGPaymentSystem.GetInstance().InternalPurchase<PlayerRailVehicle>(FixBrakesPerPercentInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             FixBrakeSuccessful,
                                                                             playerRailVehicle,
                                                                             FixFailed,
                                                                             100 - playerRailVehicle.GetFormattedBrakeState());
        }
        RefreshSquadContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }

    public void OnMapFixAllEnginesClick()
    {
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Where(v => v.IsLoco()))
        {
            MGPaymentSystem.GetInstance().InternalPurchase<PlayerRailVehicle>(FixEnginePerPercentInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             FixEngineSuccessful,
                                                                             playerRailVehicle,
                                                                             FixFailed,
                                                                             100 - playerRailVehicle.GetFormattedEngineState());
        }
        RefreshSquadContainer();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }

    /// <summary>
    /// The IsLoco() filter comes before the PlayerDieselLoco cast. After the refresh,
    /// TrainEvents.RefuelTrain is raised so listeners outside this panel react before the profile
    /// is saved.
    /// </summary>
    public void OnMapRefuelAllClick()
    {
        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Where(v => v.IsLoco()))
        {
            MGPaymentSystem.GetInstance().InternalPurchaseDebet<PlayerRailVehicle>(RefuelPer10GallonsInapp,
                                                                             ref GameController.Instance.currentProfile.profileData.coins,
                                                                             RefuelSuccessful,
                                                                             playerRailVehicle,
                                                                             ((PlayerDieselLoco)playerRailVehicle).GetRefuelQuantity()
                                                                             );
        }
        RefreshSquadContainer();
        TrainEvents.Instance.RefuelTrain();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }


    void FixBrakeSuccessful(PlayerRailVehicle playerRailVehicle)
    {
        playerRailVehicle.FixBrakes();
    }

    /// <summary>
    /// Checked again here because the same callback serves lists that are not filtered to
    /// locomotives.
    /// </summary>
    void FixEngineSuccessful(PlayerRailVehicle playerRailVehicle)
    {
        if (playerRailVehicle.IsLoco()) ((PlayerDieselLoco)playerRailVehicle).FixEngine();
    }

    void RefuelSuccessful(PlayerRailVehicle playerRailVehicle)
    {
        playerRailVehicle.Refuel();
    }

    void FixFailed()
    {

    }

    /// <summary>
    /// Relies on the snapshot from HibernetePlayerSquad, which ShowPanel only takes in edit mode.
    /// Clearing squadChanged makes Ride treat the restored consist as unchanged.
    /// </summary>
    void Cancel()
    {
        RestorePlayerSquad();
        GameController.Instance.currentProfile.playerSquad.squadChanged = false;
        PanelsManager.Instance.Back();
    }

    /// <summary>
    /// The order matters. The snapshot is taken before anything else can change the squad, and the
    /// profile is saved before rebuilding. Setting horizontalNormalizedPosition to 1 scrolls the
    /// squad row to its right end.
    /// </summary>
    void ShowPanel(Dictionary<string, object> panelParams = null)
    {
        if (panelParams == null)
            editMode = false;
        else
            editMode = true;

        if (editMode)
            HibernetePlayerSquad();

        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);

        RefreshLocosContainer();
        RefreshWagonsContainer();
        RefreshSquadContainer();
        squadScrollRect.horizontalNormalizedPosition = 1;

        GameEvents.Instance.GameStateChange(GameController.GameState.Garage);

        // With cheats on, editing is never blocked. Otherwise the overlay shows if either check
        // fails; for example, a train at a station but moving at 2 units keeps it on.
        if (GameController.Instance.cheatsEnabled)
        {
            squadEditDisabled.gameObject.SetActive(false);
        }
        else
        {
            squadEditDisabled.gameObject.SetActive(!IsTrainOnStationArea() || !IsTrainStopped());
        }

        TutorialManager.ShowTutorialPopup("EditSquad");
        TutorialManager.ShowTutorialPopup("BackToMissions");
        // The last step after the first passenger job: back on the board, freight jobs open (state 0).
        if (PlayerPrefs.GetInt("FirstPasMission") == 3)
            PlayerPrefs.SetInt("FirstPasMission", 0);
    }

    /// <summary>
    /// Rebuilds all three lists without touching editMode or the snapshot, unlike ShowPanel.
    /// </summary>
    public void OnlyRefresh()
    {
        RefreshLocosContainer();
        RefreshWagonsContainer();
        RefreshSquadContainer();
    }

    public void SelectItem(UIWorkshopVehicleItem item)
    {
        draggedItem = item;
    }

    /// <summary>
    /// Sorts by modelName, then starts a new group frame whenever railVehicleSO differs from the
    /// previous one, and numbers rows within a group. Models A, A, B give one frame with counts 1
    /// and 2, then a frame with count 1.
    /// </summary>
    public void RefreshLocosContainer()
    {
        ClearContainer(locosContainer, 0);

        RailVehicleObject previousSO = null;

        RectTransform currentCarHandler = null;
        int countByType = 1;
        foreach (PlayerRailVehicle playerLoco in GameController.Instance.currentProfile.playerLocos.OrderBy(w => w.railVehicleSO.modelName).ToList())
        {
            // A skipped connected loco does not update previousSO, so matching locos on either
            // side of it still share one frame.
            if (playerLoco.IsConnected()) continue;
            // The first listed loco always opens a frame because previousSO starts as null, so
            // currentCarHandler is assigned before any row is parented to it.
            if (previousSO != playerLoco.railVehicleSO)
            {
                currentCarHandler = InstantiateItem(GarageVehicleItemRamkaPrefab, locosContainer);
                countByType = 1;
            }
            else
                countByType++;

            RectTransform currentCarItem = InstantiateItem(GarageVehicleItemTrescPrefab, currentCarHandler);
            UIWorkshopVehicleItem workshopVehicleItem = currentCarItem.GetComponent<UIWorkshopVehicleItem>();
            workshopVehicleItem.playerVehicle = playerLoco;
            workshopVehicleItem.countValueUI.text = countByType.ToString();
            workshopVehicleItem.squadGarage = this;
            workshopVehicleItem.Build();
            if (!editMode)
                workshopVehicleItem.ShowFixRefuelIcon(!playerLoco.IsBrakeOk() || !playerLoco.IsFuelOk() || !playerLoco.IsEngineOk());
            else
                workshopVehicleItem.ShowFixRefuelIcon(false);

            previousSO = playerLoco.railVehicleSO;
        }

        // Edit mode skips the price refresh, so the loco price labels keep their last values while
        // editing.
        if (!editMode)
            DisplayLocosFixAndRefuelPrices();
    }

    /// <summary>
    /// Groups by model and also by unlockTime, so wagons of one model unlocked at different times
    /// go in separate frames. Model W with times 5, 5, 9 gives counts 1 and 2, then 1.
    /// </summary>
    public void RefreshWagonsContainer()
    {
        ClearContainer(wagonsContainer, 0);

        RailVehicleObject previousSO = null;
        PlayerWagon previousPlayerWagon = null;

        RectTransform currentCarHandler = null;

        int countByType = 1;

        // ThenBy casts every entry in playerWagons to PlayerWagon, so the list must hold only that
        // type or InvalidCastException is thrown.
        foreach (PlayerRailVehicle playerWagon in GameController.Instance.currentProfile.playerWagons.OrderBy(w => w.railVehicleSO.modelName).ThenBy(l => ((PlayerWagon)l).unlockTime).ToList())
        {
            if (playerWagon.IsConnected() || playerWagon.IsAbandoned()) continue;

            // previousPlayerWagon is dereferenced only when previousSO equals the current model,
            // which needs a previous wagon to have been processed; by then it has been set.
            if (previousSO != playerWagon.railVehicleSO || (previousSO == playerWagon.railVehicleSO && ((PlayerWagon)playerWagon).unlockTime != previousPlayerWagon.unlockTime))
            {
                currentCarHandler = InstantiateItem(GarageVehicleItemRamkaPrefab, wagonsContainer);
                countByType = 1;
            }

            else
                countByType++;

            RectTransform currentCarItem = InstantiateItem(GarageVehicleItemTrescPrefab, currentCarHandler);
            UIWorkshopVehicleItem workshopVehicleItem = currentCarItem.GetComponent<UIWorkshopVehicleItem>();
            workshopVehicleItem.playerVehicle = playerWagon;
            workshopVehicleItem.countValueUI.text = countByType.ToString();
            workshopVehicleItem.squadGarage = this;
            workshopVehicleItem.Build();
            if (!editMode)
                workshopVehicleItem.ShowFixRefuelIcon(!playerWagon.IsBrakeOk());
            else
                workshopVehicleItem.ShowFixRefuelIcon(false);

            previousPlayerWagon = (PlayerWagon)playerWagon;
            previousSO = playerWagon.railVehicleSO;
        }

        if (!editMode)
        {
            DisplayWagonsFixAllBrakesPrice();
        }
    }



    /// <summary>
    /// Each squad vehicle gets its own frame with the count badge hidden, in list order. In edit
    /// mode a begin slot is added before the vehicles only if the squad is non-empty, and an end
    /// slot is always added after them, so an empty squad shows a single slot.
    /// </summary>
    public void RefreshSquadContainer()
    {
        ClearContainer(squadContainer, 0);
        if(GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Count >= 1)
        {
            if (editMode)
            {
                RectTransform beginItem = InstantiateItem(garageSlotPrefab, squadContainer);
                beginItem.GetComponent<GarageSlot>().begin = true;
            }
        }

        foreach (PlayerRailVehicle playerRailVehicle in GameController.Instance.currentProfile.playerSquad.playerRailVehicles)
        {
            RectTransform ramka = InstantiateItem(GarageVehicleItemRamkaPrefab, squadContainer);
            RectTransform currentCarItem = InstantiateItem(GarageVehicleItemTrescPrefab, ramka);
            UIWorkshopVehicleItem workshopVehicleItem = currentCarItem.GetComponent<UIWorkshopVehicleItem>();
            workshopVehicleItem.playerVehicle = playerRailVehicle;
            workshopVehicleItem.countValueUI.text = string.Empty;
            workshopVehicleItem.countValueBg.SetActive(false);

            workshopVehicleItem.squadGarage = this;
            workshopVehicleItem.Build();
            if (!editMode)
                workshopVehicleItem.ShowFixRefuelIcon(!playerRailVehicle.IsBrakeOk() || !playerRailVehicle.IsFuelOk() || !playerRailVehicle.IsEngineOk());
            else
                workshopVehicleItem.ShowFixRefuelIcon(false);
        }

        if (editMode)
            InstantiateItem(garageSlotPrefab, squadContainer);
        else
        {
            DisplayOnMapFixAndRefuelPrices();
        }
    }

    /// <summary>
    /// Press-and-hold scrolling: the Down calls start movement that continues until
    /// StopSquadContainer calls ButtonUp.
    /// </summary>
    public void MoveSquadContainer()
    {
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

    /// <summary>
    /// SetParent keeps the world transform by default, which can leave odd scale and offset under a
    /// scaled canvas. Resetting local scale and position makes the layout place the item instead.
    /// </summary>
    RectTransform InstantiateItem(RectTransform item, RectTransform container)
    {
        RectTransform instantiated = Instantiate(item);
        instantiated.SetParent(container);
        instantiated.GetComponent<RectTransform>().localScale = Vector3.one;
        instantiated.GetComponent<RectTransform>().localPosition = Vector3.zero;
        return instantiated;
    }

    /// <summary>
    /// Walks from the last child down to index position. Destroy is deferred until the end of the
    /// frame, so children stay counted during the loop, and new items built in the same frame sit
    /// next to them until then.
    /// </summary>
    void ClearContainer(RectTransform container, int position)
    {
        for (int i = container.childCount - 1; i >= position; i--)
        {
            Destroy(container.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// A loaded freight wagon, or a passenger wagon or loco during a passenger mission, only gets a
    /// confirmation dialog. Confirming cancels the mission through the Cancel*Mission methods, and
    /// this call returns without disconnecting the vehicle. A freight wagon with no mission does
    /// not reach the passenger-mission check.
    /// </summary>
    public void DisconectVehicleItem(UIWorkshopVehicleItem item)
    {
        if (item.playerVehicle.IsFreightWagon())
        {
            MissionSlot freightMission = ((PlayerWagon)item.playerVehicle).mission;
            if (freightMission != null)
            {
                ModalWindow modalWindow = ModalWindow.Instance;
                modalWindow.Initialize();
                modalWindow.SetDescription("This car is loaded, removing it will cancel the mission for its cargo. Continue?");

                UnityEvent okEvent = new UnityEvent();
                okEvent.AddListener(() => { CancelFreightMission(freightMission); });

                modalWindow.AddButton(modalNoButtonPrefab, "No", new UnityEvent(), "NoButton");

                // The priced Yes button is used only for a positive penalty; it shows that amount
                // as text.
                if (freightMission.GetPenalty() > 0)
                {
                    modalWindow.AddButton(modalButtonWithPricePrefab, "Yes", okEvent, "YesButton");
                    ((ModalWindowButtonWithPrice)modalWindow.GetButtonById("YesButton")).price.text = freightMission.GetPenalty().ToString();
                }
                else
                    modalWindow.AddButton(modalButtonPrefab, "Yes", okEvent, "YesButton");
                modalWindow.Show();
                return;
            }
        }
        else if (item.playerVehicle.IsPasWagon() || item.playerVehicle.IsLoco())
        {
            PasMission pasMission = GameController.Instance.currentProfile.currentPasMission;
            if (pasMission != null)
            {
                ModalWindow modalWindow = ModalWindow.Instance;
                modalWindow.Initialize();
                modalWindow.SetDescription("You can't modify the consist with an active Passenger mission.\nDo You want to cancel the mission?");

                UnityEvent okEvent = new UnityEvent();
                okEvent.AddListener(() => { CancelPasMission(pasMission); });

                modalWindow.AddButton(modalNoButtonPrefab, "No", new UnityEvent(), "NoButton");

                if (pasMission.GetPenalty() > 0)
                {
                    modalWindow.AddButton(modalButtonWithPricePrefab, "Yes", okEvent, "YesButton");
                    ((ModalWindowButtonWithPrice)modalWindow.GetButtonById("YesButton")).price.text = pasMission.GetPenalty().ToString();
                }
                else
                    modalWindow.AddButton(modalButtonPrefab, "Yes", okEvent, "YesButton");
                modalWindow.Show();
                return;
            }
        }
        // An abandoned vehicle is removed from every squad in playerSquads that holds it.
        // squadChanged is not set and the camera is not detached on this path.
        if (item.playerVehicle.IsAbandoned())
        {
            foreach (PlayerSquad playerSquad in GameController.Instance.currentProfile.playerSquads)
            {
                if (playerSquad.playerRailVehicles.Contains(item.playerVehicle))
                    playerSquad.playerRailVehicles.Remove(item.playerVehicle);
            }
        }
        else
        {
            // For wagons, both mission links are cleared. If a passenger mission is active and a
            // passenger wagon left, its comfort is recomputed from the remaining squad.
            GameController.Instance.currentProfile.playerSquad.DisconnectOneVehicle(item.playerVehicle);
            if (!item.playerVehicle.IsLoco())
            {
                ((PlayerWagon)item.playerVehicle).mission = null;
                ((PlayerWagon)item.playerVehicle).pasMission = null;
                if (GameController.Instance.currentProfile.currentPasMission != null && item.playerVehicle.IsPasWagon())
                {
                    GameController.Instance.currentProfile.currentPasMission.comfort = GameController.Instance.currentProfile.playerSquad.GetMaxPasSquadComfort();
                }
            }
            GameController.Instance.currentProfile.playerSquad.squadChanged = true;

            // Unparents the main camera. If it were a child of the train object, Ride's Destroy of
            // that object would also destroy the camera.
            CameraManager.Instance.mainCamera.transform.parent = null;
        }
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile);
    }

    /// <summary>
    /// Refreshes the squad and wagon lists only; the loco list is left as it was.
    /// </summary>
    void CancelFreightMission(MissionSlot mission)
    {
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

    public void SaveClick()
    {
        if (!CheckSquad()) return;
        PanelsManager.Instance.Back();
    }

    /// <summary>
    /// Runs CheckSquad first. The old train is destroyed only when the squad changed, and a new one
    /// is spawned when it changed or no train exists. Then the game state becomes Game, the game is
    /// unpaused and the panel closes.
    /// </summary>
    public void Ride()
    {
        if (!CheckSquad()) return;

        if (GameController.Instance.CurrentTrainSquad != null)
        {
            if (GameController.Instance.currentProfile.playerSquad.squadChanged)
            {
                // The old train object is destroyed once the consist is validated, and only when
                // the consist has changed.
                Destroy(GameController.Instance.CurrentTrainSquad.gameObject);
            }
        }

        if (GameController.Instance.currentProfile.playerSquad.squadChanged || GameController.Instance.CurrentTrainSquad == null)
        {
            Debug.Log("Consist changed, respawn!");
            GameController.Instance.SpawnTrain(GameController.Instance.currentProfile.playerSquad);
            GameController.Instance.currentProfile.playerSquad.squadChanged = false;
        }
        else
        {
            Debug.Log("Consist has not changed!");
        }

        GameEvents.Instance.GameStateChange(GameController.GameState.Game);
        GameController.Instance.UnpauseGame();
        PanelsManager.Instance.Close();
    }

    /// <summary>
    /// The null and empty checks run before ContainsLoco, so that call never sees a missing list.
    /// Each failure shows its own dialog and returns false.
    /// </summary>
    bool CheckSquad()
    {
        if (GameController.Instance.currentProfile.playerSquad == null || GameController.Instance.currentProfile.playerSquad.playerRailVehicles == null || GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Count == 0)
        {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("You can't save an empty consist");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "okButton");
            modalWindow.Show();
            return false;
        }
        if (!GameController.Instance.currentProfile.playerSquad.ContainsLoco())
        {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("You need to have at least one locomotive in your consist");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "okButton");
            modalWindow.Show();
            return false;
        }


        return true;
    }

    /// <summary>
    /// Opens the per-vehicle popup with the model's data. The header is set after Display, so that
    /// text is what shows.
    /// </summary>
    public void FixRefuel(PlayerRailVehicle playerRailVehicle)
    {
        WorkshopPopup.gameObject.SetActive(true);
        WorkshopPopup.Display(playerRailVehicle.railVehicleSO);
        WorkshopPopup.header.text = playerRailVehicle.railVehicleSO.modelName;
    }

    /// <summary>
    /// Assumes CurrentTrainSquad exists and measures from its main loco's body. It checks passenger
    /// points and then freight points, returning on the first one strictly closer than 500: 499.9
    /// counts and 500 does not.
    /// </summary>
    bool IsTrainOnStationArea()
    {
        float stationRange = 500;

        Vector3 mainLocoPosition = GameController.Instance.CurrentTrainSquad.GetMainLoco.Body.transform.position;

        foreach (PasMapMissionPoint travelPoint in TrainStationPassengersManager.Instance.pasMapMissionPoints)
        {
            if (Vector3.Distance(mainLocoPosition, travelPoint.transform.position) < stationRange)
            {
                return true;
            }
        }

        foreach (MapMissionPoint freightTerminalPoint in TracksManager.Instance.freightMissionPoints)
        {
            if (Vector3.Distance(mainLocoPosition, freightTerminalPoint.transform.position) < stationRange)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A missing train counts as stopped. Taking the absolute value treats reversing the same way:
    /// a speed of -0.05 is stopped and 0.2 is not.
    /// </summary>
    bool IsTrainStopped()
    {
        TrainSquad actualTrainSquad = GameController.Instance.CurrentTrainSquad;
        if (actualTrainSquad == null)
            return true;

        if (Mathf.Abs(actualTrainSquad.GetComponent<TrainEngine>().currentSpeed) < 0.1f) return true;

        return false;
    }

    /// <summary>
    /// The station check wins; only when it passes is the stop check reported. When both pass, the
    /// click does nothing. The Disassemble option is offered only in the off-station case.
    /// </summary>
    public void squadEditDisabledClick()
    {
        if (!IsTrainOnStationArea())
        {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("You have to be at a station or a freight yard to service your train");

            UnityEvent confirmEvent = new UnityEvent();
            confirmEvent.AddListener(() => { ShowDisassembleSquadDialog(); });
            modalWindow.AddButton(modalNoButtonPrefab, "Disassemble", confirmEvent, "RemoveButton");
            
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "okButton");
            modalWindow.Show();
        }
        else if (!IsTrainStopped())
        {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("You have to stop the train to service your train");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "okButton");
            modalWindow.Show();
        }
    }

    public void ShowDisassembleSquadDialog()
    {
        ModalWindow modalWindow = ModalWindow.Instance;
        modalWindow.Initialize();
        modalWindow.SetDescription("Do you realy want to disassemble your whole train and cancel all your missions?");

        UnityEvent confirmEvent = new UnityEvent();
        confirmEvent.AddListener(() => { DisassembleSquad(); });

        // The sign flips twice. A disassemble cost of 150 becomes -150 here and is shown as "150"
        // on the button.
        int price = GameController.Instance.currentProfile.playerSquad.GetDisassembleCost() * -1;
        modalWindow.AddButton(modalNoButtonWithPricePrefab, "Yes", confirmEvent, "RemoveButton");
        modalWindow.GetButtonById("RemoveButton").GetComponent<ModalWindowButtonWithPrice>().price.text = (price * -1).ToString();

        modalWindow.AddButton(modalButtonPrefab, "No", new UnityEvent(), "okButton");
        modalWindow.Show();
    }

    /// <summary>
    /// Rebuilds all three lists after disassembly so freed vehicles reappear in the loco and wagon
    /// containers.
    /// </summary>
    public void DisassembleSquad()
    {
        GameController.Instance.currentProfile.playerSquad.Disassemble();
        OnlyRefresh();
    }
}

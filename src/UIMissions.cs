/*
 * Runs a mission board that lists passenger or freight jobs for one station or mission point at a
 * time. The player can step between points, pick a job, confirm it and then drive off. Opening or
 * resuming shows the board in freight mode when the squad has any freight wagon and raises the
 * Missions game state; pausing or closing hides it and sets the state to NotSet. A click on a list
 * item stores the job in pasMission or freightMission and clears the other one. SelectMissionClick
 * then runs the matching check, and a Yes in its modal window takes the job and starts the ride
 * through uIsquadGarage. The FirstPasMission preference decides which point is shown and whether
 * any jobs are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMissions : SimplePanel {

    /// <summary>
    /// ClickDrive needs this to start a ride; while it is null, ClickDrive only logs an error and
    /// returns.
    /// </summary>
    public UISquadGarage uIsquadGarage = null;

	public RectTransform missionsListContainer;

    public ToggleGroup toggleGroup;

	public RectTransform missionPasItemPrefab;

    public RectTransform missionFreightItemPrefab;

    public RectTransform modalButtonPrefab;

    public RectTransform modalGrayButtonPrefab;

    public Animator passengerTabs;

    public RectTransform selectMissionButton;

    public RectTransform prevCityButton;

    public RectTransform nextCityButton;

    public Jalnovio.UIText MissionPointNameUI;

    public RectTransform noMissionButton;

    /// <summary>
    /// At most one of pasMission and freightMission is set after a click, since each click handler
    /// and each list rebuild clears the other field.
    /// </summary>
    private PasMission pasMission;

    private MissionSlot freightMission;

    public ScrollRect missionsScrollRect;

    private float scrollRectReturnSpeed = 0.3f;

    /// <summary>
    /// Index into the controller's pasMissionPointList; NextPointClick and PrevPointClick wrap it
    /// at both ends.
    /// </summary>
    private int currentPasMissionPointIndex;

    /// <summary>
    /// The point index the freight board is held to while FirstPasMission is neither 0 nor 3.
    /// </summary>
    private int startFreightMissionPointIndex = 5;

    private int currentFreightMissionPointIndex = 5;

    /// <summary>
    /// Set by whichever list was built last, and tells NextPointClick and PrevPointClick which
    /// index and which point list to step.
    /// </summary>
    private bool pasMissionMode;

    private LTDescr currentLT;

    /// <summary>
    /// Holds the passenger missions built into the current list; it is cleared on every rebuild and
    /// read by AllMissionsAvailable.
    /// </summary>
    private List<PasMission> allPassMissions = new List<PasMission>();

    private List<MissionSlot> slots = new List<MissionSlot>();

    /// <summary>
    /// Working copy of the point's slots, reordered before the freight items are built.
    /// </summary>
    private List<MissionSlot> sortedSlots = new List<MissionSlot>();

    public override void Open(Dictionary<string, object> panelParams = null) {
        base.Open(panelParams);
        ShowPanel();
    }

    /// <summary>
    /// Resume rebuilds the board like a fresh open: ShowPanel passes -1, so the nearest point is
    /// chosen again rather than the one last viewed.
    /// </summary>
    public override void Resume() {
        base.Open(null);
        ShowPanel();
    }

    /// <summary>
    /// Pause does the same work as Close, so a paused board is hidden and the game state is reset
    /// to NotSet.
    /// </summary>
    public override void Pause() {
        HidePanel();
        base.Close();
    }

    public override void Close() {
        HidePanel();
        base.Close();
    }

    private void HidePanel() {
        Singleton<GameEvents>.Instance.GameStateChange(GameController.GameState.NotSet);
        gameObject.SetActive(false);
    }

    private void ShowPanel() {
        // Any freight wagon in the squad opens the freight list; otherwise the passenger list
        // opens. The player can switch later by calling the other Display method.
        if (Singleton<GameController>.Instance.currentProfile.playerSquad.GetFreightWagonCount() > 0) {
            DisplayFreightMissions(-1);
        }
        else {
            DisplayPasMissions(-1);
        }

        EnableSelectMissionButton(false);

        Singleton<GameEvents>.Instance.GameStateChange(GameController.GameState.Missions);

        // The point arrows are shown only while FirstPasMission is 0; with any other value both
        // are hidden, because the Display methods hold the board to a fixed point.
        prevCityButton.gameObject.SetActive(PlayerPrefs.GetInt("FirstPasMission") == 0);
        nextCityButton.gameObject.SetActive(PlayerPrefs.GetInt("FirstPasMission") == 0);

        if(PlayerPrefs.GetInt("FirstPasMission") != 0) {
             TutorialManager.ShowTutorialPopup("SelectJobFromList");
        } else {
             TutorialManager.ShowTutorialPopup("NextMission");
        }
    }

    /// <summary>
    /// Stops at the first listed mission the squad lacks wagons for. An empty list returns true.
    /// </summary>
    private bool AllMissionsAvailable() {
        for (int i = 0; i < allPassMissions.Count; i++) {
            if (!allPassMissions[i].DoesPlayerHaveWagons()) {
                return false;
            }
        }

        return true;
    }

	/// <summary>
	/// SetParent keeps the world transform by default, so the clone can arrive with a stray scale
	/// or offset; resetting both places it cleanly inside the container.
	/// </summary>
	private RectTransform InstantiateItem(RectTransform item, RectTransform container) {		
        RectTransform missionItem = Instantiate(item);
		missionItem.SetParent(container);
        missionItem.GetComponent<RectTransform>().localScale = Vector3.one;
        missionItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
        return missionItem;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old items stay under the container
    /// until then.
    /// </summary>
    private void ClearContainer() {
        foreach (Transform child in missionsListContainer.transform) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Builds the passenger list for one station. An argument of -1 picks the station nearest the
    /// world origin. For example, with FirstPasMission at 0 and argument 4, station 4 is named,
    /// announced through CitySelected and listed. With FirstPasMission at 1, index 9 is used
    /// whatever the argument was.
    /// </summary>
    public void DisplayPasMissions(int pasMissionPointIndex) {
        missionsScrollRect.verticalNormalizedPosition = 1f;
        pasMissionMode = true;

        passengerTabs.SetBool("IsFreight", false);

        freightMission = null;

        Singleton<GameEvents>.Instance.SelectMissionPoints(null, true);

        // Only the values 0 and 3 let the caller's index or the nearest-point lookup take effect;
        // every other value locks the board to index 9.
        if (PlayerPrefs.GetInt("FirstPasMission") != 0 && PlayerPrefs.GetInt("FirstPasMission") != 3) {
            pasMissionPointIndex = 9;
        } else if(pasMissionPointIndex == -1) {
            pasMissionPointIndex = TrainStationPassengersManager.Instance.GetNearestPasMissionPointIndex(Vector3.zero);
        }
        currentPasMissionPointIndex = pasMissionPointIndex;

        PasMissionPointObject pasMissionPointSO = Singleton<GameController>.Instance.pasMissionPointList[pasMissionPointIndex];

        MissionPointNameUI.text = pasMissionPointSO.stationName;
        Singleton<GameEvents>.Instance.CitySelected(pasMissionPointSO);

        ClearContainer();

        Debug.Log(" DisplayPasMissions FirstPasMission = " + PlayerPrefs.GetInt("FirstPasMission"));

        // With cheats on, the flag is reset to 0 only after the station was chosen. This call
        // still uses any locked index, but the early return below and later calls see 0.
        if (Singleton<GameController>.Instance.cheatsEnabled) {
            PlayerPrefs.SetInt("FirstPasMission", 0);
        }

        // At 2 the station name is set and the old items are gone, but no missions are created or
        // listed.
        if(PlayerPrefs.GetInt("FirstPasMission") == 2) {
            return;
        }

        TrainStationPassengersManager.Instance.CreatePasMissions();

        allPassMissions.Clear();

        // Only missions whose first mission point is the shown station are kept.
        List<PasMission> missionsList = Singleton<GameController>.Instance.currentProfile.pasMissions.Where(m => m.GetFirstMissionPointSO() == pasMissionPointSO).ToList();

        foreach (PasMission missionData in missionsList) {
            // The mission already in progress is recognised by an equal route and is left out of
            // the list.
            if (Singleton<GameController>.Instance.currentProfile.currentPasMission != null &&
                Singleton<GameController>.Instance.currentProfile.currentPasMission.route == missionData.route) {
                //Not show
                Debug.Log("Skip selected pas mission");
                continue;
            }

			RectTransform missionItem = InstantiateItem(missionPasItemPrefab, missionsListContainer);

            MissionPasItem item = missionItem.GetComponent<MissionPasItem>();

            item.pasMission = missionData;

            item.toggle.group = toggleGroup;
            item.panel = this;
			item.Build();

            allPassMissions.Add(missionData);
        }

    }

    /// <summary>
    /// A null argument clears the selection and the map highlight. Otherwise the mission's stations
    /// are sent to SelectMissionPoints with true, the value this class uses in passenger mode.
    /// </summary>
    public void pasMissionClick(PasMission mission) {
        pasMission = mission;
        freightMission = null;

        if (pasMission == null) {
            EnableSelectMissionButton(false);
            Singleton<GameEvents>.Instance.SelectMissionPoints(null, true);
        }
        else {
            EnableSelectMissionButton(true);
            Singleton<GameEvents>.Instance.SelectMissionPoints(mission.GetPasStationObjects(), true);
        }
    }

    /// <summary>
    /// Highlights two map points, the job's source and its destination, and passes false, the
    /// freight-mode value.
    /// </summary>
    public void FreigtMissionClick(MissionSlot mission) {
        freightMission = mission;
        pasMission = null;

        if(freightMission == null) {
            EnableSelectMissionButton(false);
            Singleton<GameEvents>.Instance.SelectMissionPoints(null, false);
        } else {
            EnableSelectMissionButton(true);
            List<IMissionPointObject> missionPoints = new List<IMissionPointObject>();
            missionPoints.Add(mission.missionPoint);
            missionPoints.Add(mission.destination);
            Singleton<GameEvents>.Instance.SelectMissionPoints(missionPoints, false);
        }
    }

    /// <summary>
    /// Steps forward with wrap-around: with 12 points, index 11 becomes 12, which is reset to 0,
    /// and the list is rebuilt for point 0.
    /// </summary>
    public void NextPointClick() {
        if (pasMissionMode) {
            currentPasMissionPointIndex++;

            if (currentPasMissionPointIndex >= Singleton<GameController>.Instance.pasMissionPointList.Count) {
                currentPasMissionPointIndex = 0;
            }

            DisplayPasMissions(currentPasMissionPointIndex);
        }
        else {
            currentFreightMissionPointIndex++;

            if (currentFreightMissionPointIndex >= Singleton<GameController>.Instance.missionPointList.Count) {
                currentFreightMissionPointIndex = 0;
            }

            DisplayFreightMissions(currentFreightMissionPointIndex);
        }
    }

    /// <summary>
    /// Steps back with wrap-around: with 12 points, index 0 becomes -1 and is set to 11.
    /// </summary>
    public void PrevPointClick() {
        if (pasMissionMode) {
            currentPasMissionPointIndex--;

            if (currentPasMissionPointIndex < 0) {
                currentPasMissionPointIndex = Singleton<GameController>.Instance.pasMissionPointList.Count-1;
            }

            DisplayPasMissions(currentPasMissionPointIndex);
        }
        else {
            currentFreightMissionPointIndex--;

            if (currentFreightMissionPointIndex < 0) {
                currentFreightMissionPointIndex = Singleton<GameController>.Instance.missionPointList.Count-1;
            }

            DisplayFreightMissions(currentFreightMissionPointIndex);
        }
    }

    /// <summary>
    /// With nothing selected, an explanatory modal is shown. Otherwise the passenger or the freight
    /// check runs, depending on which field holds the job.
    /// </summary>
    public void SelectMissionClick() {
        if(pasMission == null && freightMission == null) {
            ModalWindow modalWindow = ModalWindow.Instance;
            modalWindow.Initialize();
            modalWindow.SetDescription("Select a mission from the list.");
            modalWindow.AddButton(noMissionButton, "OK", null, string.Empty);
            modalWindow.Show();
        } else {
            if(pasMission != null && freightMission == null) {
                CheckPasMission();
            } else if (freightMission != null && pasMission == null) {
                CheckFreightMission();
            }
        }
    }

    /// <summary>
    /// The checks run in order and only the first failing one is reported: active freight jobs, a
    /// squad that is not passenger-only, a passenger mission already running, and no passenger car.
    /// Only when all pass does the dialog offer Yes, which calls SelectPasMission; No has an empty
    /// event.
    /// </summary>
    private void CheckPasMission() {
        ModalWindow modalWindow = ModalWindow.Instance;
        modalWindow.Initialize();
        if(Singleton<GameController>.Instance.currentProfile.CurrentMissions != null && Singleton<GameController>.Instance.currentProfile.CurrentMissions.Count > 0) {
            modalWindow.SetDescription("You can't start a Passenger mission while you have active Freight missions");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "OkButton");
            modalWindow.Show();
        } else if (!Singleton<GameController>.Instance.currentProfile.playerSquad.OnlyPasWagons()) {
            modalWindow.SetDescription("You need a Passenger train to perform this mission");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "OkButton");
            modalWindow.Show();
        } else if(Singleton<GameController>.Instance.currentProfile.currentPasMission != null) {
            modalWindow.SetDescription("You can perform only one Passenger mission at a time.");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "OkButton");
            modalWindow.Show();
        } else if(Singleton<GameController>.Instance.currentProfile.playerSquad.GetPasWagonCount() <= 0) {
            modalWindow.SetDescription("You need at least one Passenger car in your consist to pick a Passenger mission");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "OkButton");
            modalWindow.Show();
        } else {
            modalWindow.SetDescription("Do you want to pick the selected mission?");
            UnityEvent yesAction = new UnityEvent();
            yesAction.AddListener(delegate () {
                SelectPasMission();
            });
            modalWindow.AddButton(modalGrayButtonPrefab, "No", new UnityEvent(), "NoButton");
            modalWindow.AddButton(modalButtonPrefab, "Yes", yesAction, "YesButton");
            modalWindow.Show();
        }
    }

    /// <summary>
    /// Hands the mission to the passenger manager, switches to the Game state, sends analytics and
    /// a GPS route, and then starts driving.
    /// </summary>
    private void SelectPasMission() {
        TrainStationPassengersManager.Instance.SelectPasMission(pasMission, true);

        Singleton<GameEvents>.Instance.GameStateChange(GameController.GameState.Game);
        // A flag of 1 moves to 2, so later passenger lists at the locked station stay empty and
        // the freight list shows no jobs.
        if(PlayerPrefs.GetInt("FirstPasMission") == 1) {
            PlayerPrefs.SetInt("FirstPasMission", 2);
        }

        MissionSelectAnalitics(pasMission.GetProfit(), pasMission.GetTotalMissionDistance().ToString(), pasMission.GetFirstSationName(), pasMission.GetLastSationName(), "Passenger");
        Singleton<GameEvents>.Instance.GPSToPasMissionDestination(pasMission);
        ClickDrive();
    }

    /// <summary>
    /// Any exception from the analytics call is caught and ignored, so the mission is still taken
    /// if logging fails.
    /// </summary>
    private void MissionSelectAnalitics(int profit, string distance, string source, string destination, string missionType) {
        try {
            MGAnalytics.LogEvent("MissionSelected", new KeyValuePair<string, object>("missionType", missionType),
                                        new KeyValuePair<string, object>("profit", profit),
                                        new KeyValuePair<string, object>("totalDistance", distance),
                                        new KeyValuePair<string, object>("source", source),
                                        new KeyValuePair<string, object>("destination", destination));
        }
        catch (Exception) {
        }
    }

    private void CheckFreightMission() {
        // Creates the list when it is missing, because SelectFreightMission adds to it without a
        // null check.
        if (Singleton<GameController>.Instance.currentProfile.CurrentMissions == null) {
            Singleton<GameController>.Instance.currentProfile.CurrentMissions = new List<MissionSlot>();
        }

        ModalWindow modalWindow = ModalWindow.Instance;
        modalWindow.Initialize();

        // A running passenger mission blocks every freight job, and the method returns before the
        // siding check.
        if(Singleton<GameController>.Instance.currentProfile.currentPasMission != null) {
            modalWindow.SetDescription("You can't start any Freight mission while you have a Passenger mission active");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "OkButton");
            modalWindow.Show();
            return;
        }

        // Only the null test matters here; the track numbers are looked up again when the mission
        // is taken.
        int trackNoTmp;

        // Both ends need a free siding, one where the cargo is picked up and one where it is
        // delivered, or the job cannot be offered.
        if (TracksManager.Instance.GetFreeTrack(freightMission.missionPoint, out trackNoTmp) == null ||
                TracksManager.Instance.GetFreeTrack(freightMission.destination, out trackNoTmp) == null) {
            modalWindow.SetDescription("No free siding available for further cargo");
            modalWindow.AddButton(modalButtonPrefab, "Ok", new UnityEvent(), "okButton");
            modalWindow.Show();
        } else {
            modalWindow.SetDescription("Do you want to pick the selected mission?");
            UnityEvent yesAction = new UnityEvent();
            yesAction.AddListener(delegate () {
                SelectFreightMission();
            });
            modalWindow.AddButton(modalGrayButtonPrefab, "No", new UnityEvent(), "NoButton");
            modalWindow.AddButton(modalButtonPrefab, "Yes", yesAction, "YesButton");
            modalWindow.Show();
        }
    }

    /// <summary>
    /// Takes the confirmed freight job: it becomes a current mission, leaves its point's job list
    /// in state TrainEmpty, and is bound to a free track at each end.
    /// </summary>
    private void SelectFreightMission() {
        Singleton<GameController>.Instance.currentProfile.CurrentMissions.Add(freightMission);

        // Removing the slot from its point keeps the rebuild below from listing the job again.
        freightMission.missionPoint.slots.Remove(freightMission);
        freightMission.missionState = MissionSlot.MissionState.TrainEmpty;

        int trackNo;

        // The same trackNo variable is reused for both ends, so each value is copied into the
        // mission before the next lookup overwrites it.
        TrainSpawnPoint trainPoint = TracksManager.Instance.GetFreeTrack(freightMission.missionPoint, out trackNo);
        trainPoint.GetComponent<TrainStartMissionPoint>().SetSlot(freightMission);
        freightMission.sourceTrackNo = trackNo;

        TrainSpawnPoint endPoint = TracksManager.Instance.GetFreeTrack(freightMission.destination, out trackNo);
        endPoint.GetComponent<TrainEndMissionPoint>().SetInactiveEndMissionSlot(freightMission);
        freightMission.destinationTrackNo = trackNo;

        MissionSelectAnalitics(freightMission.GetProfit(), freightMission.GetFormattedDistanceToFreightStationInKM(), 
                                                freightMission.GetSourceStationName(), freightMission.GetDestinationStationName(), "Freight");

        Singleton<GameEvents>.Instance.DisplayFreightMission(freightMission);
        Singleton<GameEvents>.Instance.GPSToFreightMissionDestination(freightMission);
        // The rebuild drops the picked job from the list. It also clears pasMission, and the
        // taken job is deselected, so pressing Select again cannot take it a second time.
        DisplayFreightMissions(currentFreightMissionPointIndex);
        freightMission = null;
    }

    private MissionPointObject GetNearestFreightMissionPoint() {
        return null;
    }

    

    /// <summary>
    /// In a ScrollRect, a verticalNormalizedPosition of 1 is the top of the content and 0 is the
    /// bottom.
    /// </summary>
    private void SetScrollPosition(float val) {
        missionsScrollRect.verticalNormalizedPosition = val;
    }

    private void OnCompleteScroll() {
        missionsScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Builds the freight list for one mission point. The index comes from the lock, the
    /// nearest-point lookup (for -1) or the argument, and is stored in
    /// currentFreightMissionPointIndex so that the arrows step on from it.
    /// </summary>
    public void DisplayFreightMissions(int freightMissionPointIndexArg) {
        missionsScrollRect.verticalNormalizedPosition = 1f;
        pasMissionMode = false;

        passengerTabs.SetBool("IsFreight", true);

        pasMission = null;
        Singleton<GameEvents>.Instance.SelectMissionPoints(null, false);

        // Same override as the passenger list: outside states 0 and 3 the board is locked to
        // startFreightMissionPointIndex. Otherwise the point asked for is shown, as in
        // DisplayPasMissions (a point clicked on the map too).
        if (PlayerPrefs.GetInt("FirstPasMission") != 0 && PlayerPrefs.GetInt("FirstPasMission") != 3) {
            currentFreightMissionPointIndex = startFreightMissionPointIndex;
        } else if(freightMissionPointIndexArg == -1) {
            currentFreightMissionPointIndex = TracksManager.Instance.GetNearestFreightMissionPointIndex(Vector3.zero);
        } else {
            currentFreightMissionPointIndex = freightMissionPointIndexArg;
        }

		sortedSlots.Clear();

        MissionPointObject missionPointSO = Singleton<GameController>.Instance.missionPointList[currentFreightMissionPointIndex];

        MissionPointNameUI.text = missionPointSO.pointName;
        Singleton<GameEvents>.Instance.CitySelected(missionPointSO);

        ClearContainer();

        Debug.Log(" DisplayFreightMissions FirstPasMission = " + PlayerPrefs.GetInt("FirstPasMission"));

        // Freight jobs are listed only while FirstPasMission is 0; any other value leaves the list
        // empty after the point name is set.
        if(PlayerPrefs.GetInt("FirstPasMission") != 0) {
            return;
        }

        missionPointSO.CheckJobs();

        foreach (MissionSlot missionData in missionPointSO.slots) {
            sortedSlots.Add(missionData);
        }

        // Jobs the squad has wagons for come first, because false sorts before true, and each
        // group is ordered by product name. For example, coal (can), apples (cannot) and bricks
        // (can) become bricks, coal, apples.
        sortedSlots = sortedSlots.OrderBy(n => !n.DoesPlayerHaveWagonsForMission(true))
                                 .ThenBy(m => m.product.productName)
                                 .ToList();

        foreach (MissionSlot missionData in sortedSlots) {
            RectTransform missionItem = InstantiateItem(missionFreightItemPrefab, missionsListContainer);
            MissionFreightItem item = missionItem.GetComponent<MissionFreightItem>();

            item.freightMission = missionData;
            item.toggle.group = toggleGroup;
            item.panel = this;
            item.Build();
        }
    }

    private void EnableSelectMissionButton(bool enable) {
    }

    /// <summary>
    /// Opens the dealer panel looked up by its id through PanelsManager.
    /// </summary>
    public void GotoDealer() {
		PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("LocoWagonDealer"));
    }

    /// <summary>
    /// Shared by the passenger flow and any UI hooked to it; it only starts the ride through the
    /// garage panel.
    /// </summary>
    public void ClickDrive() {
        if(uIsquadGarage == null) {
            Debug.LogError("uIsquadGarage in UIMissions = null");
            return;
        }

        uIsquadGarage.Ride();
    }
}

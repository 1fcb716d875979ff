// The game scene's older and debug pieces, added by HudScene.Build: the legacy dealer, wagon
// dealer, garage, passenger jobs and profile panels, the debug panel with its switch, the test
// helpers, the fade screen and a tutorial trigger on the main line.
//
// Object names for commands (panels are named by their ids):
//   ExtraButtons: OldDealerButton, WagonDealerButton, OldGarageButton, PasJobsButton,
//     OldProfileButton (open the panels below), DebugButton (EnableGameDebugMode: shows or hides
//     DebugPanel)
//   OldDealer (UIDealerPanel): prevLocoButton, nextLocoButton, BuyButton, BackButton
//   WagonDealer (UIWagonDealerPanel): prevWagonButton, nextWagonButton, BuyButton, Buy10Button,
//     BackButton
//   OldGarage (UIGaragePanel): prevLocoButton, nextLocoButton, LocosWagonsSlot, BackButton
//   PasJobs (UIPasJobs): missionsListContainer (PasJobsSingleMission(Clone): toggles),
//     SelectMissionButton, BackButton
//   ProfileObsolete (UIProfileObsolete): PerksTabButton, AssistantsTabButton, InviteButton,
//     TwitterButton, FacebookButton, LeaderboardButton, LoginButton, CloseButton
//   DebugPanel (DebugPanel: positionLabel, teleportDropdown), EndMissionTest (Home key),
//   LoadSceneTest and TestMapLoader (disabled: "set LoadSceneTest enabled true"), FadeScreen
//   (screen), TutorialTrigger (on the main line at TutorialTriggerZ, step "Signals")
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;
using UnityEditor.Events;

/// <summary>
/// Builds the legacy panels, the debug helpers, the fade screen and the tutorial trigger.
/// </summary>
public static class HudExtras
{
    /// <summary>Track z of the tutorial trigger, before the first signal.</summary>
    public const float TutorialTriggerZ = 500f;

    public const string TriggerTutorialId = "Signals";

    public static void Build(Transform root, Transform panels)
    {
        Transform buttons = UiPrefabs.Node(root, "ExtraButtons");
        UiPrefabs.OpenButton(buttons, "OldDealerButton", "Old dealer", "OldDealer");
        UiPrefabs.OpenButton(buttons, "WagonDealerButton", "Wagon dealer", "WagonDealer");
        UiPrefabs.OpenButton(buttons, "OldGarageButton", "Old garage", "OldGarage");
        UiPrefabs.OpenButton(buttons, "PasJobsButton", "Passenger jobs", "PasJobs");
        UiPrefabs.OpenButton(buttons, "OldProfileButton", "Old profile", "ProfileObsolete");

        BuildOldDealer(panels);
        BuildWagonDealer(panels);
        BuildOldGarage(panels);
        BuildPasJobs(panels);
        BuildProfileObsolete(panels);

        // The debug panel starts hidden; the switch reads that state when it wakes.
        DebugPanel debugPanel = UiPrefabs.Node(root, "DebugPanel").gameObject.AddComponent<DebugPanel>();
        UiPrefabs.Wire(debugPanel);
        debugPanel.gameObject.SetActive(false);
        EnableGameDebugMode debugMode = UiPrefabs.Node(root, "EnableGameDebugMode").gameObject.AddComponent<EnableGameDebugMode>();
        debugMode.debugPanel = debugPanel.gameObject;
        UiPrefabs.Button(buttons, "DebugButton", "Debug", debugMode.EnableDebugMode);

        UiPrefabs.Node(root, "EndMissionTest").gameObject.AddComponent<EndMissionTest>();
        // The scene loaders are switched off until enabled ("set LoadSceneTest enabled true").
        LoadSceneTest loadScene = UiPrefabs.Node(root, "LoadSceneTest").gameObject.AddComponent<LoadSceneTest>();
        loadScene.lvlName = MenuScene.SceneName;
        loadScene.enabled = false;
        UiPrefabs.Node(root, "TestMapLoader").gameObject.AddComponent<TestMapLoader>().enabled = false;

        FadeScreen fade = UiPrefabs.Node(root, "FadeScreen").gameObject.AddComponent<FadeScreen>();
        fade.screen = UiPrefabs.Add<Image>(fade.transform, "screen");
        fade.screen.color = Color.black;

        BuildTutorialTrigger();
    }

    static void BuildOldDealer(Transform panels)
    {
        UIDealerPanel dealer = MenuScene.Panel<UIDealerPanel>(panels, "OldDealer");
        UiPrefabs.Wire(dealer);
        UnityEventTools.AddPersistentListener(dealer.prevLocoButton.onClick, dealer.PrevLoco);
        UnityEventTools.AddPersistentListener(dealer.nextLocoButton.onClick, dealer.NextLoco);
        UiPrefabs.Button(dealer.transform, "BuyButton", "Buy", dealer.BuySelectedLoco);
        UiPrefabs.BackButton(dealer.transform);
    }

    static void BuildWagonDealer(Transform panels)
    {
        UIWagonDealerPanel dealer = MenuScene.Panel<UIWagonDealerPanel>(panels, "WagonDealer");
        UiPrefabs.Wire(dealer);
        UnityEventTools.AddPersistentListener(dealer.prevWagonButton.onClick, dealer.PrevWagon);
        UnityEventTools.AddPersistentListener(dealer.nextWagonButton.onClick, dealer.NextWagon);
        UiPrefabs.Button(dealer.transform, "BuyButton", "Buy", dealer.BuySelectedWagon);
        UiPrefabs.Button(dealer.transform, "Buy10Button", "Buy 10", dealer.Buy10);
        UiPrefabs.BackButton(dealer.transform);
    }

    static void BuildOldGarage(Transform panels)
    {
        UIGaragePanel garage = MenuScene.Panel<UIGaragePanel>(panels, "OldGarage");
        UiPrefabs.Wire(garage);
        UnityEventTools.AddPersistentListener(garage.prevLocoButton.onClick, garage.PrevLoco);
        UnityEventTools.AddPersistentListener(garage.nextLocoButton.onClick, garage.NextLoco);
        UiPrefabs.Node(garage.transform, "LocosWagonsSlot").gameObject.AddComponent<LocosWagonsSlot>();
        UiPrefabs.BackButton(garage.transform);
    }

    static void BuildPasJobs(Transform panels)
    {
        UIPasJobs jobs = MenuScene.Panel<UIPasJobs>(panels, "PasJobs");
        GameObject item = Engine.CreatePrefab("PasJobsSingleMission");
        item.AddComponent<RectTransform>();
        PasJobsSingleMission row = item.AddComponent<PasJobsSingleMission>();
        row.toggle = item.AddComponent<Toggle>();
        UiPrefabs.Wire(row);
        jobs.pasMissionItemPrefab = (RectTransform)item.transform;
        jobs.pasMissionScheduleHeaderItemPrefab = UiPrefabs.PasMissionScheduleHeaderBox;
        jobs.pasMissionScheduleItemPrefab = UiPrefabs.PasMissionScheduleBox;
        jobs.modalButtonPrefab = UiPrefabs.ModalButton;
        UiPrefabs.Wire(jobs);
        UiPrefabs.Button(jobs.transform, "SelectMissionButton", "Select", jobs.SelectMissionClick);
        UiPrefabs.BackButton(jobs.transform);
    }

    static void BuildProfileObsolete(Transform panels)
    {
        UIProfileObsolete profile = MenuScene.Panel<UIProfileObsolete>(panels, "ProfileObsolete");
        UiPrefabs.Wire(profile);
        UiPrefabs.Button(profile.transform, "PerksTabButton", "Perks", () => profile.ChangePanel("profile"));
        UiPrefabs.Button(profile.transform, "AssistantsTabButton", "Assistants", () => profile.ChangePanel("assistants"));
        UiPrefabs.Button(profile.transform, "InviteButton", "Invite friends", profile.PressInviteFriendsButton);
        UiPrefabs.Button(profile.transform, "TwitterButton", "Twitter", profile.PressTwitterButton);
        UiPrefabs.Button(profile.transform, "FacebookButton", "Facebook", profile.PressFacebookButton);
        UiPrefabs.Button(profile.transform, "LeaderboardButton", "Leaderboard", profile.PressLeaderboardButton);
        UiPrefabs.Button(profile.transform, "LoginButton", "Log in", profile.LoginToFacebook);
        UiPrefabs.Button(profile.transform, "CloseButton", "Close", profile.ClosePanel);
    }

    /// <summary>
    /// A trigger across the main line (in the world that follows the floating origin) showing
    /// the step TriggerTutorialId, found by TutorialManager like the other steps.
    /// </summary>
    static void BuildTutorialTrigger()
    {
        if (UiPrefabs.Tutorial(TriggerTutorialId) == null)
        {
            TutorialData data = ScriptableObject.CreateInstance<TutorialData>();
            data.name = TriggerTutorialId;
            data.id = TriggerTutorialId;
            data.rects = new System.Collections.Generic.List<TutorialRect>();
            Resources.Register(UiPrefabs.TutorialsFolder + TriggerTutorialId, data);
        }

        GameObject go = new GameObject("TutorialTrigger");
        go.transform.SetParent(GameObject.Find("MovableObjects").transform, false);
        go.transform.position = new Vector3(0f, 0f, TutorialTriggerZ) - MGStreamManager.positionOffset;
        BoxCollider trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = new Vector3(0f, 3f, 0f);
        trigger.size = new Vector3(6f, 6f, 2f);
        go.AddComponent<TutorialTrigger>().tutorialID = TriggerTutorialId;
    }
}

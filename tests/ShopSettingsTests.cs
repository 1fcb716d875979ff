/*
 * Drives the dealers, the store, perks, settings, credits, the tutorial, debug helpers and the
 * panel state through Host commands on fresh save folders. Here Run does not check replies; it
 * returns the last one so a chain can end in a "get" whose result is asserted, and refused steps
 * show up only through later assertions. Play boots, presses Play, waits and closes the first
 * mission board, returning the profile so tests can set and read profileData directly. Active
 * resolves a name to a GameObject, or to a Component's object, and reports activeInHierarchy.
 */
using System;
using System.IO;
using Jalnovio;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 6, jobs 10-17 from the start: dealer, store, perks and the profile screen, settings,
/// credits, tutorial, debug helpers and the game-state bookkeeping.
/// </summary>
public class ShopSettingsTests
{
    /// <summary>A new profile on the map, its first mission board closed.</summary>
    static Profile Play(string saves = null)
    {
        // A caller may pass its own folder so it can boot again later on the same saves, as the
        // store test does.
        Host.Boot(saves ?? StartTests.NewSaveFolder());
        // The replies are not checked; a later Current or assertion shows whether the start
        // worked.
        Host.Execute("click PlayButton");
        Host.Execute("seconds 4");
        Host.Execute("click BackButton");
        return GameController.Instance.currentProfile;
    }

    static string Run(params string[] lines)
    {
        string last = null;
        foreach (string line in lines)
        {
            last = Host.Execute(line);
        }
        return last;
    }

    static bool Active(string name)
    {
        object found = Host.Resolve(name);
        // A null result throws NullReferenceException and anything other than a GameObject or
        // Component throws InvalidCastException, so a bad name fails the test.
        return (found as GameObject ?? ((Component)found).gameObject).activeInHierarchy;
    }

    [Fact]
    public void DealerShowsDataInUnitsBuysWithCoinsUnlocksWithGemsAndRefusesShortfall()
    {
        Profile profile = Play();
        Run("click MissionsButton", "click DealerButton");
        // Level 1: every vehicle locked, neither button offered.
        Assert.Equal("Dealer", Host.Execute("get GameController gameState"));
        // At level 1 every vehicle is locked, so neither the buy nor the unlock button is active.
        Assert.False(Active("buyButton") || Active("unlockButton"));
        Assert.Equal("Required level: 0", Host.Execute("get requiredLevelUI:Text text"));

        profile.profileData.playerExperience = 100;
        // Experience 100 raises the level, and SetMetrics 1 switches the readouts to miles, so the
        // speed shows as MPH.
        Run("call GameSettings SetMetrics 1", "click LocosTabButton");
        Assert.Equal("62 MPH", Host.Execute("get LocoSpeedValueUI:Text text"));
        Assert.Equal("20000", Host.Execute("get buyPriceUI:Text text"));
        Host.Execute("click buyButton");
        // The buy pays the 20000 shown, and the test expects 5000 left and one loco owned.
        Assert.Equal(5000, profile.profileData.coins);
        Assert.Single(profile.playerLocos);

        // DF3300 needs level 3: 80 gems, the profile has 25.
        Host.Execute("toggle VehicleItem(Clone)#2 on");
        Assert.Equal("Required level: 3", Host.Execute("get requiredLevelUI:Text text"));
        // With too few gems the unlock changes neither the gems nor the locos.
        Host.Execute("click unlockButton");
        Assert.Equal(25, profile.profileData.gems);
        Assert.Single(profile.playerLocos);

        // The flat wagon (level 3, 20 gems) is unlocked with gems, then bought with coins.
        int wagons = profile.playerWagons.Count;
        int saves = profile.lastSaveID;
        // Unlocking the flat wagon takes 20 of the 25 gems, adds one wagon and saves at once.
        Run("click WagonsTabButton", "toggle VehicleItem(Clone)#4 on", "click unlockButton");
        Assert.Equal(5, profile.profileData.gems);
        Assert.Equal(wagons + 1, profile.playerWagons.Count);
        Assert.True(profile.lastSaveID > saves);
        Assert.False(Active("requiredLevelUI"));
        Host.Execute("click buyButton");
        // Buying after the unlock costs 2200 coins, adds a second wagon and shows a count of 2.
        Assert.Equal(5000 - 2200, profile.profileData.coins);
        Assert.Equal(wagons + 2, profile.playerWagons.Count);
        Assert.Equal("2", Host.Execute("get VehicleItem(Clone)#4:VehicleItem vehicleCountUI.text"));

        // A freight wagon with no named products shows no cargo names.
        GameController.Instance.wagonList[0].products.Clear();
        // Switching tabs rebuilds the rows, so the cleared product list shows as an empty string.
        Assert.Equal("", Run("click LocosTabButton", "click WagonsTabButton", "get WagonCargoNamesUI:Text text"));
    }

    [Fact]
    public void LegacyDealersChargeTheCoinPriceForEveryVehicle()
    {
        Profile profile = Play();
        // The first buy is refused for lack of coins; at 65000 a buy leaves 5000, so the loco
        // costs 65000 − 5000 = 60000.
        Run("click OldDealerButton", "click nextLocoButton", "click BuyButton");
        Assert.Single(profile.playerLocos);
        profile.profileData.coins = 65000;
        Host.Execute("click BuyButton");
        Assert.Equal(2, profile.playerLocos.Count);
        Assert.Equal(5000, profile.profileData.coins);

        // Ten single purchases of a 1500-coin hopper: three paid, the rest refused.
        int wagons = profile.playerWagons.Count;
        // Buy10 makes ten single purchases: at 1500 each, three fit into 5000, leaving 500, and
        // the other seven are refused.
        Run("click BackButton", "click WagonDealerButton", "click Buy10Button");
        Assert.Equal(wagons + 3, profile.playerWagons.Count);
        Assert.Equal(500, profile.profileData.coins);

        // The old garage shows its loco again when a panel opened over it goes back.
        Run("click BackButton", "click OldGarageButton", "click OldDealerButton", "click BackButton", "frames 1");
        // Back over the old garage must bring a loco onto layer 24 again.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<TrainLocomotivePseudoPhysic>(), l => l.gameObject.layer == 24);
    }

    [Fact]
    public void StoreGemPackIsUnpaidUnlessTheTestMakesTheStorePay()
    {
        string saves = StartTests.NewSaveFolder();
        Profile profile = Play(saves);
        // An unpaid purchase leaves the gems at 25.
        Run("click StoreButton", "call Gems100:GemsBox OnPointerClick null");
        Assert.Equal(25, profile.profileData.gems);
        // The command path cannot call the store's test switch, and reaching its field by
        // reflection through a member path is refused as well.
        Assert.StartsWith("error", Host.Execute("call AppStore SetAnswerPaidForTests true"));
        // Nor through reflection: its answer field is out of reach of a member path.
        int store = Array.IndexOf(typeof(Transform).Assembly.GetTypes(), typeof(AppStoreStandIn.AppStore));
        Assert.StartsWith("error", Host.Execute("call GameController transform.GetType.Assembly.GetTypes[" + store
            + "].DeclaredFields[1].SetValue null \"GameController gameObject.activeSelf\""));
        Host.Execute("call Gems100:GemsBox OnPointerClick null");
        Assert.Equal(25, profile.profileData.gems);

        // Only the direct C# call makes the store answer as paid; the 550 pack then gives 25 + 550
        // = 575 gems.
        AppStoreStandIn.AppStore.SetAnswerPaidForTests(true);
        Host.Execute("call Gems550:GemsBox OnPointerClick null");
        Assert.Equal(575, profile.profileData.gems);

        // Booting again on the same folder still shows 575 gems, so the purchase was saved.
        Host.Boot(saves);
        Host.Execute("click PlayButton");
        Assert.Equal(575, GameController.Instance.currentProfile.profileData.gems);
    }

    [Fact]
    public void PerkPointsRaiseAPerkToItsMaximumAndTheFactorsFollow()
    {
        Profile profile = Play();
        // Asset names need not be the dictionary keys.
        foreach (PerkObject perk in PerksManager.Instance.perksSO)
        {
            // Setting each asset's name to its perkName makes any lookup by asset name agree with
            // the perks dictionary keys.
            perk.name = perk.perkName;
        }
        profile.profileData.perkPoints = 5;
        profile.profileData.playerExperience = 150;
        Host.Execute("click ProfileButton");
        Assert.Equal("5", Host.Execute("get perkPointsValueUI:Text text"));
        Assert.Equal("2", Host.Execute("get levelValueUI:Text text"));
        Assert.Equal("0.25", Host.Execute("get expSlider:Slider value"));

        // Good Record (fines) is the 4th row: three levels, then full.
        for (int i = 0; i < 4; i++)
        {
            // The fourth click is refused at the maximum of 3, so only three of the five points
            // are spent.
            Host.Execute("click addPointButton#4");
        }
        Assert.Equal(3, profile.perks["Fines"]);
        Assert.Equal("3", Host.Execute("get PerkItem(Clone)#4:PerkItem levelUI.text"));
        Assert.Equal("2", Host.Execute("get perkPointsValueUI:Text text"));
        Assert.Equal(0.4f, PerksManager.Instance.GetFinesFactor(), 3);

        // Careful Driver: two points spent, the third refused for lack of points.
        Run("click addPointButton#2", "click addPointButton#2", "click addPointButton#2");
        Assert.Equal(2, profile.perks["Damage"]);
        Assert.Equal(0, profile.profileData.perkPoints);
        Assert.Equal(0.7f, PerksManager.Instance.GetDamageFactor(), 3);

        // A speeding fine of 200 coins is cut to 80.
        Host.Execute("click BackButton");
        // Reporting 40 as the speed breaks the limit; with the fines factor 0.4 the 200-coin fine
        // costs 200 × 0.4 = 80.
        GameEvents.Instance.SpeedChanged(40f);
        Host.Execute("seconds 1.5");
        Assert.Equal(5000 - 80, profile.profileData.coins);
    }

    [Fact]
    public void SettingsKeepSoundAndMusicAndReadoutsFollowTheUnits()
    {
        Host.Boot(StartTests.NewSaveFolder());
        // Reopening the panel shows the saved slider values, and the sound value carries into the
        // game.
        Run("click SettingsButton", "slider soundSlider 0.3", "slider musicSlider 0.6", "click BackButton", "click SettingsButton");
        Assert.Equal("0.3", Host.Execute("get soundSlider:Slider value"));
        Assert.Equal("0.6", Host.Execute("get musicSlider:Slider value"));
        Assert.False(Active("iCloudButton"));

        Run("click BackButton", "click PlayButton", "seconds 4", "click BackButton");
        Assert.Equal(0.3f, GameSettings.GetInstance().GetSoundValue());
        // The signal's 30 mph limit, shown in km/h, then in mph.
        Assert.Equal("48", Host.Execute("get SpeedLimit:SpeedLimitUI text.text"));
        Host.Execute("call GameSettings SetMetrics 1");
        Assert.Equal("30", Host.Execute("get SpeedLimit:SpeedLimitUI text.text"));
        // After switching to miles the dashboard's units_km flag reads False.
        Assert.Equal("False", Host.Execute("get TrainDashboard units_km"));
        // The game's settings panel has no bottom bar.
        Host.Execute("click SettingsButton");
        Assert.False(Active("bottomBar"));
    }

    [Fact]
    public void CreditsShowTheVersionAndOpenTheConfiguredLinks()
    {
        Host.Boot(StartTests.NewSaveFolder());
        Host.Execute("click CreditsButton");
        Assert.Equal("v 1.0", Host.Execute("get version:Text text"));
        // Console output is captured to read the OpenURL lines the buttons write, and it is
        // restored in finally even if a click throws.
        TextWriter console = Console.Out;
        StringWriter opened = new StringWriter();
        Console.SetOut(opened);
        try
        {
            Run("click DevPageButton", "click HomePageButton", "click SupportEmailButton", "click FanpageButton", "click RateButton");
        }
        finally
        {
            Console.SetOut(console);
        }
        EnvironmentConfiguration config = GameController.Instance.environmentConfiguration;
        // The email button opens a mailto: link, and the rate button opens the Android rating
        // link.
        foreach (string url in new[] { config.devPage, config.homepage, "mailto:" + config.supportEmail, config.fanpageUrl, config.rateUrlAndroid })
        {
            Assert.Contains("OpenURL: " + url + Environment.NewLine, opened.ToString());
        }
    }

    [Fact]
    public void TutorialStepsShowOnceMoveTheArrowsAndTheFirstPassengerJobSteps()
    {
        Host.Boot(StartTests.NewSaveFolder());
        Run("click PlayButton", "seconds 4");
        // FirstPasMission counts the steps of the first passenger job: 1 on the board, 2 once a
        // job is taken, 3 after cancelling.
        Assert.Equal(1, PlayerPrefs.GetInt("FirstPasMission"));
        Assert.Equal("GameObject TutorialArrow(Clone)", Host.Execute("get SelectJobFromListMarker:TutorialMarker arrows[0].arrow"));

        Run("toggle MissionPasItem(Clone) on", "click SelectMissionButton", "click Yes");
        Assert.Equal(2, PlayerPrefs.GetInt("FirstPasMission"));

        // Another step takes the arrow back to the pool; the shown step does not come again.
        Host.Execute("click ProfileButton");
        // Another step returns the arrow to the pool, which then holds a single arrow, and showing
        // the first step again does not bring its arrow back.
        Assert.Equal("null", Host.Execute("get SelectJobFromListMarker:TutorialMarker arrows[0].arrow"));
        Assert.Single(TutorialMarkerManager.Instance.arrows);
        TutorialManager.ShowTutorialPopup("SelectJobFromList");
        Assert.Equal("null", Host.Execute("get SelectJobFromListMarker:TutorialMarker arrows[0].arrow"));

        Run("click BackButton", "click PauseButton", "click CancelMissionButton", "click Yes");
        Assert.Equal(3, PlayerPrefs.GetInt("FirstPasMission"));

        // The player's train runs through the trigger on the line.
        Assert.False(TutorialManager.AlreadyDisplayed(HudExtras.TriggerTutorialId));
        // Thirty-five seconds at full throttle carry the train through the trigger, which marks
        // its tutorial as shown.
        Run("click ResumeButton", "slider Throttle 1", "seconds 35");
        Assert.True(TutorialManager.AlreadyDisplayed(HudExtras.TriggerTutorialId));

        // With cheats on, opening Missions sets FirstPasMission back to 0.
        Run("set GameController cheatsEnabled true", "click MissionsButton");
        Assert.Equal(0, PlayerPrefs.GetInt("FirstPasMission"));
    }

    [Fact]
    public void DebugHelpersTeleportEndTheJobAndLoadScenes()
    {
        Profile profile = Play();
        Host.Execute("click DebugButton");
        Assert.True(Active("DebugPanel"));
        Assert.Equal("Riverside", Host.Execute("get teleportDropdown:Dropdown options[3].text"));
        Run("set teleportDropdown:Dropdown value 3");
        // Teleporting to option 3 moves the stream offset to (-4, 0, MapScene.StationZ[3]), within
        // 0.01.
        Assert.True(Vector3.Distance(new Vector3(-4f, 0f, MapScene.StationZ[3]), MGStreamManager.positionOffset) < 0.01f);
        Host.Execute("click DebugButton");
        Assert.False(Active("DebugPanel"));

        // Home ends the freight job taken with cheats on and pays it.
        Run("set GameController cheatsEnabled true", "click MissionsButton", "click FreightTabButton",
            "toggle MissionFreightItem(Clone) on", "click SelectMissionButton", "click Yes", "click BackButton");
        // The profit is read before Home ends the job, and the coins must rise by exactly that
        // amount from 5000.
        int profit = profile.CurrentMissions[0].GetProfit();
        Host.Execute("key Home");
        Assert.Contains("[MissionCompleted]", Host.Panels());
        Assert.Equal(5000 + profit, profile.profileData.coins);
        // Continue refuses a click until the panel's animation ends, as a pointer's would be.
        Assert.Equal("False", Host.Execute("get ContinueButton:Button interactable"));
        // Host refuses a click on a button that is not interactable and reports it, so the panel
        // stays open.
        Assert.Equal("refused: ContinueButton is not interactable", Host.Execute("click ContinueButton"));
        Assert.Contains("[MissionCompleted]", Host.Panels());

        // The old profile panel's tabs and close.
        Run("seconds 10", "click ContinueButton", "click OldProfileButton", "click AssistantsTabButton");
        Assert.True(Active("assistantsPanel") && !Active("perksPanel"));
        Host.Execute("click CloseButton");
        Assert.Equal("", Host.Panels());

        int errors = 0;
        // Counts only errors whose text mentions a build index, and the handler is removed right
        // after the load attempts.
        Application.LogCallback count = (text, stack, type) => errors += type == LogType.Error && text.Contains("build index") ? 1 : 0;
        Application.logMessageReceived += count;
        Run("set TestMapLoader end 12", "set TestMapLoader enabled true", "frames 1");
        Application.logMessageReceived -= count;
        // Ending the loader at 12 must log exactly three such errors, and LoadSceneTest then lands
        // on the menu.
        Assert.Equal(3, errors);
        Run("set LoadSceneTest enabled true", "frames 1");
        Assert.Contains("[Menu]", Host.Panels());
    }

    [Fact]
    public void PanelsPauseTheGameAndSetItsStateAndTheScreenFades()
    {
        Play();
        Assert.Equal(1f, Time.timeScale);
        Host.Execute("click MissionsButton");
        // An open panel pauses time, and the state names follow the panel, with NotSet once it is
        // closed.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Missions", Host.Execute("get GameController gameState"));
        Host.Execute("click BackButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("NotSet", Host.Execute("get GameController gameState"));
        Host.Execute("click GarageButton");
        Assert.Equal("Garage", Host.Execute("get GameController gameState"));
        Host.Execute("click BackButton");

        Run("call FadeScreen FadeOut 0.5", "seconds 1");
        Assert.Equal(FadeScreen.FadeStatus.FadedOut, FadeScreen.Instance.currentStatus);
        // Faded out, the screen's alpha is 1; faded in, the screen image is disabled.
        Assert.Equal(1f, FadeScreen.Instance.screen.color.a);
        Run("call FadeScreen FadeIn 0.5", "seconds 1");
        Assert.Equal(FadeScreen.FadeStatus.FadedIn, FadeScreen.Instance.currentStatus);
        Assert.False(FadeScreen.Instance.screen.enabled);
    }

    [Fact]
    public void OldPassengerJobsBoardRefusesWithTheGamesOwnTexts()
    {
        Profile profile = Play();
        // A freight job is taken with cheats on, so the old passenger board has an active freight
        // mission to refuse on.
        Run("set GameController cheatsEnabled true", "click MissionsButton", "click FreightTabButton",
            "toggle MissionFreightItem(Clone) on", "click SelectMissionButton", "click Yes", "click BackButton");
        Run("click PasJobsButton", "click SelectMissionButton");
        // The refusal text is read from the dialog's description directly.
        Assert.Equal("You can't start a Passenger mission while you have active Freight missions", Host.Execute("get description:Text text"));
    }
}

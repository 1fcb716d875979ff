/*
 * Plays the game end to end through a text command host: each test boots a new save folder, clicks
 * and sets controls by name, runs the game for given seconds or frames, and then checks both the
 * panel dump from Host.Panels and live objects reached through the current profile. The helpers
 * build on one another: Boot enters the map, FreightConsist swaps the coaches for freight wagons,
 * OpenBoard seeds the random generator before the board opens, TakeJob picks and confirms a job,
 * and DriveIn, DriveAndLoad and DriveToDestination move the train between sidings. The static log
 * field holds the output helper of the test being run, so Run echoes every command and reply into
 * that test's output. Steps within a test depend on their order, since each command acts on
 * whatever panel or train state the previous one left.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Freight and passenger jobs, the pause screen, the GPS and the mission map, run from the start
/// with typed commands as a player gives them (see README: Missions).
/// </summary>
public class MissionTests
{
    /// <summary>
    /// Read anew on every access, so after leaving for the menu and pressing Play again it returns
    /// the profile loaded from disk, not the object held before.
    /// </summary>
    static Profile Profile
    {
        get { return GameController.Instance.currentProfile; }
    }

    /// <summary>
    /// Static so the static helpers can write to it; each test's constructor sets it, as xUnit
    /// builds a new class instance for every test.
    /// </summary>
    static Xunit.Abstractions.ITestOutputHelper log;

    public MissionTests(Xunit.Abstractions.ITestOutputHelper output)
    {
        log = output;
    }

    static string Run(string command)
    {
        // Every command goes through Host.Execute, and the command and its reply are both logged,
        // so a failing test shows the whole exchange up to the failure.
        string r = Host.Execute(command);
        log.WriteLine("> " + command + "\n" + r);
        return r;
    }

    static float Number(string command)
    {
        // The invariant culture keeps the parse independent of the machine's locale; a reply that
        // is not a number makes float.Parse throw, which fails the test at that command.
        return float.Parse(Run(command), CultureInfo.InvariantCulture);
    }

    static float Distance()
    {
        // The GPS searches its path on a worker thread: wait (wall clock, no frames) for it to end.
        System.Threading.SpinWait.SpinUntil(() => Host.Execute("get MGNavigation isComputing") == "False", 10000);
        // The bool from SpinUntil is not checked, so after the 10000 ms limit the distance is read
        // whatever the state of the search; the test that needs the search to end asserts on
        // SpinUntil itself.
        return Number("call MGNavigation GetPlayerDistanceToTarget");
    }

    /// <summary>A new profile in the map (the board is open), with freight jobs on the board.</summary>
    static string Boot(bool freightBoard = true)
    {
        // A new save folder for every boot is what gives each test a new profile; the folder path
        // is returned to the caller.
        string saves = StartTests.NewSaveFolder();
        Host.Boot(saves);
        Run("click PlayButton");
        // Setting FirstPasMission to 0 before the map settles makes the board show freight jobs;
        // with false the passenger tutorial job stays on the board, which the passenger tests
        // select as MissionPasItem(Clone).
        if (freightBoard)
        {
            Run("call PlayerPrefs SetInt FirstPasMission 0");
        }
        // Four seconds of play let the map load and the board open before any test reads the
        // panels.
        Run("seconds 4");
        return saves;
    }

    /// <summary>The loco with three hopper wagons (or others) bought for it in place of the two coaches.</summary>
    static void FreightConsist(string wagon = "Hopper", int count = 3)
    {
        // RemoveRange 1 2 drops the two coaches at indices 1 and 2 and keeps the locomotive at
        // index 0.
        Run("call GameController currentProfile.playerSquad.playerRailVehicles.RemoveRange 1 2");
        // Bought wagons are addressed in playerWagons from index 2, after the two entries already
        // there; for example, count 3 connects playerWagons[2], [3] and [4].
        for (int i = 2; i < 2 + count; i++)
        {
            Run("call GameController BuyWagon Data/Wagons/" + wagon);
            Run("call GameController currentProfile.playerSquad.ConnectOneVehicle \"GameController currentProfile.playerWagons[" + i + "]\" false");
        }
        // The consist is changed in the profile only; SpawnTrain is called last, once every wagon
        // is connected.
        Run("call GameController currentProfile.playerSquad.SpawnTrain");
    }

    static void OpenBoard()
    {
        // The board is closed first so that the click below opens it again, drawing its jobs with
        // the seed just set.
        Run("call PanelsManager Close");
        // The board draws its jobs at random as it opens: one seed gives every run the same jobs.
        Random.InitState(7);
        Run("click MissionsButton");
    }

    static List<MissionFreightItem> BoardItems()
    {
        // Every live board row in the scene, in no set order; callers filter and sort it
        // themselves.
        return Object.FindObjectsOfType<MissionFreightItem>().ToList();
    }

    /// <summary>Picks the shortest job the hoppers can carry on the board and confirms it.</summary>
    static MissionSlot TakeJob()
    {
        // Only jobs the current wagons can carry count, and of those the shortest by distance is
        // taken; First throws when none fits, which fails the test.
        MissionFreightItem item = BoardItems().Where(i => i.freightMission.DoesPlayerHaveWagonsForMission(true))
            .OrderBy(i => i.freightMission.distance).First();
        // Setting the toggle selects the row without a click; Select then asks for confirmation,
        // and Yes takes the job.
        item.toggle.isOn = true;
        Run("click SelectMissionButton");
        Run("click Yes");
        // The returned slot is the same object the siding components and CurrentMissions hold,
        // which is why the tests compare it by reference.
        return item.freightMission;
    }

    static GameObject Siding(MissionPointObject point, int trackNo)
    {
        // Finds a point's siding object by its track number; the tests read the start and end
        // components and the trigger collider from it.
        return TracksManager.Instance.GetTrackAtPoint(point, trackNo);
    }

    static int PointIndex(MissionPointObject point)
    {
        // The index in missionPointList is the number SetYardRoute takes; a point not in the list
        // gives -1, as List.IndexOf does.
        return GameController.Instance.missionPointList.IndexOf(point);
    }

    /// <summary>Sets the terminal's switches and drives in until the train stands at the buffer.</summary>
    static void DriveIn(int point, int trackNo, bool forward)
    {
        // Sets the point's switches towards the given track; DriveToDestination passes -1 here to
        // route onto the main line.
        Run("call MapScene SetYardRoute " + point + " " + trackNo);
        // Reverser on drives forward and off drives backward, so DriveIn with forward false backs
        // the train out.
        Run("toggle Reverser " + (forward ? "on" : "off"));
        Run("slider Throttle 0.6");
        // The first five seconds get the train moving before the loop tests for zero speed;
        // otherwise a standing train would end the loop at once.
        Run("seconds 5");
        // Up to 60 more steps of five seconds (300 s in all) until the speed reads exactly 0, at
        // the buffer; if the train never stops, the loop simply ends and the test goes on.
        for (int i = 0; i < 60 && Number("get TrainEngine currentSpeed") != 0f; i++)
        {
            Run("seconds 5");
        }
        // Throttle to zero and one more second, so the train stands still before the next command.
        Run("slider Throttle 0");
        Run("seconds 1");
    }

    /// <summary>Drives to the job's start siding, loads every wagon and confirms.</summary>
    static void DriveAndLoad(MissionSlot job, int wagons = 3)
    {
        // Closes the board so the cab controls below can be reached.
        Run("call PanelsManager Close");
        DriveIn(PointIndex(job.missionPoint), job.sourceTrackNo, true);
        // LoadCargoButton opens the loading panel; the lowercase loadCargoButton inside it loads
        // one wagon per click, two seconds apart (one click leaves cargoMass - 60 tons in the
        // loading test).
        Run("click LoadCargoButton");
        for (int i = 0; i < wagons; i++)
        {
            Run("click loadCargoButton");
            Run("seconds 2");
        }
        // Confirms the load; before every wagon is loaded the station answers with a "still some
        // cargo left" dialog instead.
        Run("click OkButton");
    }

    /// <summary>From the start siding: back out onto the main line, then on to the end siding.</summary>
    static void DriveToDestination(MissionSlot job)
    {
        // Reverses along the start siding until the train stops, sets the point's switches to -1
        // for the main line, then drives forward into the end siding.
        DriveIn(PointIndex(job.missionPoint), job.sourceTrackNo, false);
        Run("call MapScene SetYardRoute " + PointIndex(job.missionPoint) + " -1");
        DriveIn(PointIndex(job.destination), job.destinationTrackNo, true);
    }

    static string Dialog()
    {
        // Host.Panels gives one panel per line; the modal window's line carries its description
        // and Price fields. With no dialog open the result is an empty string, so Contains asserts
        // fail instead of throwing on null.
        return Host.Panels().Split('\n').FirstOrDefault(l => l.StartsWith("[ModalWindow]")) ?? "";
    }

    // ---- 1. enter the map ----

    [Fact]
    public void EnterMapOpensBoardForNewProfileRestoresTakenJobAndAutosaves()
    {
        Boot();
        Assert.Contains("[Missions]", Host.Panels());
        // The train of a new profile is the object named NewTrain.
        Assert.Equal("GameObject NewTrain", Run("get GameController CurrentTrainSquad.gameObject"));
        FreightConsist();
        OpenBoard();
        MissionSlot job = TakeJob();

        // Saved, then the game is left for the menu and entered again: the profile comes from disk.
        Run("key S");
        // Saved with the S key, then left through pause and menu; Play loads the profile again
        // from the save folder.
        Run("click PauseButton");
        Run("click MenuButton");
        Run("click PlayButton");
        Run("seconds 4");
        // With a job already taken the board does not open on entering the map, unlike the first
        // entry of a new profile.
        Assert.DoesNotContain("[Missions]", Host.Panels());
        // Single also proves the job was restored once and not duplicated.
        MissionSlot restored = Profile.CurrentMissions.Single();
        Assert.Equal(job.id, restored.id);
        TrainStartMissionPoint start = Siding(restored.missionPoint, restored.sourceTrackNo).GetComponent<TrainStartMissionPoint>();
        // The restored slot is tied to its start siding again, by reference.
        Assert.Same(restored, start.missionSlot);
        // The start marker blinks: its active state read now and again two seconds later must
        // differ.
        bool marker = start.marker.activeSelf;
        Run("seconds 2");
        Assert.NotEqual(marker, start.marker.activeSelf);
        // The end siding's trigger stays off until the cargo is loaded; the loading test sees it
        // turned on.
        Assert.False(Siding(restored.destination, restored.destinationTrackNo).GetComponent<BoxCollider>().enabled);
        Assert.Equal("True", Run("get FreightMissionInfo activeSelf"));
        // The GPS already routes from the spawn point to the start siding, between 440 and 470
        // away.
        Assert.InRange(Distance(), 440f, 470f);

        // Autosave: thirty seconds of play raise lastSaveID by exactly one.
        int saves = Profile.lastSaveID;
        Run("seconds 30");
        Assert.Equal(saves + 1, Profile.lastSaveID);
    }

    // ---- 2. take a freight job ----

    [Fact]
    public void TakeFreightJobFromBoard()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        // Next shows the following point (Ashford Colliery, with 16 rows), and Prev returns to
        // Kingsport Yard, the point the board opened on.
        Run("click NextCityButton");
        Assert.Equal("Ashford Colliery", Run("get MissionPointNameUI:UIText text"));
        Assert.Equal(16, BoardItems().Count);
        Run("click PrevCityButton");
        Assert.Equal("Kingsport Yard", Run("get MissionPointNameUI:UIText text"));
        // TakeJobDialog selects a job the wagons can carry and clicks Select; the confirmation
        // asks whether to pick it.
        Assert.Contains("[ModalWindow] description=\"Do you want to pick", TakeJobDialog());
        Run("click Yes");
        MissionSlot job = Profile.CurrentMissions.Single();
        // A new job waits empty for loading and becomes the selected freight mission.
        Assert.Equal(MissionSlot.MissionState.TrainEmpty, job.missionState);
        Assert.Equal(job.id, Profile.selectedFreightMissionID);
        // A taken job leaves the board.
        Assert.DoesNotContain(BoardItems(), i => i.freightMission == job);
        TrainStartMissionPoint start = Siding(job.missionPoint, job.sourceTrackNo).GetComponent<TrainStartMissionPoint>();
        Assert.Same(job, start.missionSlot);
        // The start siding drives its marker by invoking ActivateMarker, so a pending invoke means
        // the marker is set to blink.
        Assert.True(start.IsInvoking("ActivateMarker"));
        Assert.Same(job, Siding(job.destination, job.destinationTrackNo).GetComponent<TrainEndMissionPoint>().missionSlot);

        // The job just taken is no longer selected: Select again does not take it twice.
        Run("click SelectMissionButton");
        Assert.Contains("Select a mission from the list.", Dialog());
        Run("click OK");
        Assert.Single(Profile.CurrentMissions);
        // Drive leaves the board for the cab; one second later the GPS runs with the route to the
        // start siding.
        Run("click DriveButton");
        Run("seconds 1");
        Assert.True(MGNavigation.IsActive());
        Assert.InRange(Distance(), 440f, 470f);
    }

    static string TakeJobDialog()
    {
        // Ordering by the negated check puts rows the wagons can carry first (false sorts before
        // true) and still falls back to any row when none fits, so the refusals in the next test
        // get a dialog. The confirming click is left to the caller.
        MissionFreightItem item = BoardItems().OrderBy(i => !i.freightMission.DoesPlayerHaveWagonsForMission(true)).First();
        item.toggle.isOn = true;
        Run("click SelectMissionButton");
        return Dialog();
    }

    [Fact]
    public void FreightJobRefusedWithoutSelectionWithoutFreeSidingAndBesidePassengerJob()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        Run("click SelectMissionButton");
        Assert.Contains("Select a mission from the list.", Dialog());
        Run("click OK");

        // Kingsport Yard has two sidings: two jobs from there take both.
        TakeJob();
        TakeJob();
        // A third job from the same point is refused once both sidings are taken, and the count
        // stays at two.
        Assert.Contains("No free siding available for further cargo", TakeJobDialog());
        Assert.Equal(2, Profile.CurrentMissions.Count);

        // A second boot without the freight board: the passenger job is taken first, then
        // FirstPasMission 0 and the Freight tab bring freight rows, and any freight pick is
        // refused.
        Boot(false);
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Run("click Yes");
        Run("call PlayerPrefs SetInt FirstPasMission 0");
        Run("call PanelsManager Open Missions");
        Run("click FreightTabButton");
        Assert.Contains("You can't start any Freight mission while you have a Passenger mission active", TakeJobDialog());
        Assert.Empty(Profile.CurrentMissions);
    }

    // ---- 3. load cargo ----

    [Fact]
    public void LoadCargoAtStartSiding()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        MissionSlot job = TakeJob();
        Run("call PanelsManager Close");
        DriveIn(PointIndex(job.missionPoint), job.sourceTrackNo, true);
        // Standing at the start siding makes this job the profile's missionNow.
        Assert.Same(job, Profile.missionNow);
        Run("click LoadCargoButton");
        // The panel shows remaining over total tons, both equal to cargoMass before any loading.
        Assert.Contains("cargoTypeUIText=\"Grain " + job.cargoMass + " / " + job.cargoMass + " Tons\"", Host.Panels());
        Run("click OkButton");
        // Confirming before anything is loaded is refused with a dialog.
        Assert.Contains("There's still some cargo left to load!", Dialog());
        Run("click Ok");

        // lastSaveID is read now to check afterwards that confirming the load saved.
        int saves = Profile.lastSaveID;
        for (int i = 0; i < 3; i++)
        {
            Run("click loadCargoButton");
            Run("seconds 2");
            if (i == 0)
            {
                // A panel over the loading and back: the station keeps what is already loaded.
                Run("call PanelsManager Open Settings");
                Run("call PanelsManager Back");
                // One wagon loaded leaves 60 tons fewer to load: for a cargoMass of 180 the panel
                // reads 120 / 180.
                Assert.Contains("cargoTypeUIText=\"Grain " + (job.cargoMass - 60) + " / " + job.cargoMass + " Tons\"", Host.Panels());
            }
        }
        Run("click OkButton");
        Assert.Equal(MissionSlot.MissionState.TrainLoaded, job.missionState);
        // The train drives with the cargo's mass from the moment it is loaded, as after a reload.
        float loaded = Profile.playerSquad.GetTotalMass();
        // Compared to three decimals, once right after loading and again after thirty seconds of
        // play.
        Assert.Equal(loaded, Number("get GameController CurrentTrainSquad.totalMass"), 3);
        Run("seconds 30");
        Assert.Equal(loaded, Number("get GameController CurrentTrainSquad.totalMass"), 3);
        List<PlayerWagon> wagons = Profile.playerSquad.playerRailVehicles.OfType<PlayerWagon>().ToList();
        // Together the wagons hold the whole cargo, and each one points back to the job.
        Assert.Equal(job.cargoMass, wagons.Sum(w => w.currentProductAmount), 3);
        Assert.All(wagons, w => Assert.Same(job, w.mission));
        // Loading frees the start siding, turns on the end siding's trigger and hides the load
        // button.
        Assert.Null(Siding(job.missionPoint, job.sourceTrackNo).GetComponent<TrainStartMissionPoint>().missionSlot);
        Assert.True(Siding(job.destination, job.destinationTrackNo).GetComponent<BoxCollider>().enabled);
        Assert.Equal("False", Run("get LoadCargoButton activeSelf"));
        // Confirming the load saved the game at least once.
        Assert.True(Profile.lastSaveID > saves);
    }

    [Fact]
    public void CargoPanelWithoutJobAtHandStaysHidden()
    {
        Boot();
        // With no job at hand the open call itself succeeds, but the cargo panel is not shown.
        Assert.StartsWith("called", Run("call PanelsManager Open FreightMissionBegin"));
        Assert.DoesNotContain("[FreightMissionBegin]", Host.Panels());
    }

    [Fact]
    public void TriggerBorderMiddleWidensOnlyPastItsOwnLength()
    {
        // Built on its own, without Boot: only four child transforms and an alignment transform
        // are given.
        FreightTriggerBorder border = new GameObject("Border").AddComponent<FreightTriggerBorder>();
        border.start = new GameObject("Start").transform;
        border.end = new GameObject("End").transform;
        border.mid = new GameObject("Mid").transform;
        border.icon = new GameObject("Icon").transform;
        Transform alignment = new GameObject("Alignment").transform;
        // The alignment's z scale plays the siding length; mid's x scale stays 1 below 14 and
        // widens to 1.6 beyond it, so 3.5 and 10 give 1 and 20 gives 1.6.
        foreach (float length in new[] { 3.5f, 10f, 20f })
        {
            alignment.localScale = new Vector3(1f, 1f, length);
            border.AlignTo(alignment, new GameObject("Parent").transform, null);
            Assert.Equal(length < 14f ? 1f : 1.6f, border.mid.localScale.x, 3);
        }
    }

    // ---- 4. deliver ----

    [Fact]
    public void DeliverCargoForRewardAndWagonsStayLocked()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        MissionSlot job = TakeJob();
        DriveAndLoad(job);
        int gems = Profile.profileData.gems;
        // The expected payout, base profit plus perk bonus, is computed before driving.
        int profit = job.GetProfit() + job.GetPerkAdditionalProfit();
        // The wagon list is kept so the wagons can still be checked after they leave the consist.
        List<PlayerWagon> wagons = Profile.playerSquad.playerRailVehicles.OfType<PlayerWagon>().ToList();

        DriveToDestination(job);
        int coins = Profile.profileData.coins;
        Run("click UnloadCargoButton");
        Assert.Contains("[MissionCompleted]", Host.Panels());
        // The coins are read after ten seconds on the results panel.
        Run("seconds 10");
        Assert.Equal(coins + profit, Profile.profileData.coins);
        // 3 crystals for a drive without speeding fines; the first job lifts the profile to
        // level 2: 10 more.
        Assert.Equal(gems + (job.trafficFines == 0 ? 3 : 0) + 10, Profile.profileData.gems);
        Assert.Equal(2, Profile.GetPlayerLevel());
        // Level 2 brings one perk point.
        Assert.Equal(1, Profile.profileData.perkPoints);
        Assert.Empty(Profile.CurrentMissions);
        // After delivery only the locomotive DU1800 is left in the consist, while the delivered
        // wagons stay locked.
        Assert.Equal(new[] { "DU1800" }, Profile.playerSquad.playerRailVehicles.Select(v => v.railVehicleSO.name));
        Assert.All(wagons, w => Assert.True(w.lockedAfterFreightMission));

        // A panel over the results and back: shown again, not paid again.
        Run("call PanelsManager Open Settings");
        Run("call PanelsManager Back");
        Assert.Contains("[MissionCompleted]", Host.Panels());
        Assert.Equal(coins + profit, Profile.profileData.coins);
        // Back closes the results; within 121 seconds of play the wagons' lock has lapsed.
        Run("call PanelsManager Back");
        Run("seconds 121");
        Assert.All(wagons, w => Assert.False(w.lockedAfterFreightMission));
    }

    [Fact]
    public void FourWagonJobUnloadsOnlyWithAllItsWagonsInTheSiding()
    {
        Boot();
        // Four flatcars, for a job whose cargoCount is 4.
        FreightConsist("Flatcar", 4);
        OpenBoard();
        MissionFreightItem item = BoardItems().Where(i => i.freightMission.cargoCount == 4).OrderBy(i => i.freightMission.distance).First();
        item.toggle.isOn = true;
        Run("click SelectMissionButton");
        Run("click Yes");
        MissionSlot job = item.freightMission;
        DriveAndLoad(job, 4);
        // All four wagons count for the job.
        Assert.Equal(4, job.GetMissionWagonsCount());
        // Backs out and routes the point onto the main line by hand, instead of
        // DriveToDestination, which would drive straight to the buffer.
        DriveIn(PointIndex(job.missionPoint), job.sourceTrackNo, false);
        Run("call MapScene SetYardRoute " + PointIndex(job.missionPoint) + " -1");

        // Creeps into the end siding and stops with three of the four flatcars in it: no unloading.
        TrainEndMissionPoint end = Siding(job.destination, job.destinationTrackNo).GetComponent<TrainEndMissionPoint>();
        Run("call MapScene SetYardRoute " + PointIndex(job.destination) + " " + job.destinationTrackNo);
        Run("toggle Reverser on");
        // Holds the speed near 4, coasting with half brake above it and 0.3 throttle below,
        // checked every half second, until three wagons stand on the end track.
        while (end.wagonsOnTrack < 3)
        {
            bool fast = Number("get TrainEngine currentSpeed") > 4f;
            Run("slider Throttle " + (fast ? "0" : "0.3"));
            Run("slider CompoundServiceBrake " + (fast ? "0.5" : "0"));
            Run("seconds 0.5");
        }
        Run("slider Throttle 0");
        Run("slider CompoundServiceBrake 1");
        // Full brake and twenty seconds, so the train settles with three wagons on the track.
        Run("seconds 20");
        Assert.Equal(3, end.wagonsOnTrack);
        Assert.Equal("False", Run("get UnloadCargoButton activeSelf"));

        Run("slider CompoundServiceBrake 0");
        // Then drives on to the buffer: with all four wagons on the track the unload button
        // appears.
        DriveIn(PointIndex(job.destination), job.destinationTrackNo, true);
        Assert.Equal(4, end.wagonsOnTrack);
        Assert.Equal("True", Run("get UnloadCargoButton activeSelf"));
    }

    // ---- 5. cancel a freight job ----

    [Fact]
    public void CancelFreightJobFreeBeforeLoadingAndFifthOfProfitAfter()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        TakeJob();
        Run("call PanelsManager Close");
        int coins = Profile.profileData.coins;
        Run("click PauseButton");
        Run("click CancelMissionButton");
        // Before loading, the cancel dialog shows a price of 0 and no coins are taken.
        Assert.Contains("Price=\"0\"", Dialog());
        Run("click Yes");
        Assert.Empty(Profile.CurrentMissions);
        Assert.Equal(coins, Profile.profileData.coins);
        // With no job left, the pause screen shows its no-missions view.
        Assert.Equal("True", Run("get Pause:UIPause noMissionsContainer.gameObject.activeSelf"));

        OpenBoard();
        MissionSlot job = TakeJob();
        DriveAndLoad(job);
        // After loading, the penalty is a fifth of the base profit, truncated to int: a profit of
        // 1234 gives 246.
        int penalty = (int)(job.GetProfit() * 0.2f);
        coins = Profile.profileData.coins;
        Run("click PauseButton");
        Run("click CancelMissionButton");
        Assert.Contains("Price=\"" + penalty + "\"", Dialog());
        Run("click Yes");
        Assert.Equal(coins - penalty, Profile.profileData.coins);
        Assert.Empty(Profile.CurrentMissions);
        // Cancelling empties the wagons, clears the end siding and stops the GPS.
        Assert.All(Profile.playerSquad.playerRailVehicles.OfType<PlayerWagon>(), w => Assert.True(w.IsEmpty()));
        Assert.Null(Siding(job.destination, job.destinationTrackNo).GetComponent<TrainEndMissionPoint>().missionSlot);
        Assert.False(MGNavigation.IsActive());
    }

    // ---- 6. passenger job ----

    static void StopAt(float z)
    {
        // Drives at half throttle, checking every second, until the front axle is within 110 of z,
        // then brakes fully for twenty seconds so the train stands before the doors open.
        Run("slider CompoundServiceBrake 0");
        Run("slider Throttle 0.5");
        while (FrontZ() < z - 110f)
        {
            Run("seconds 1");
        }
        Run("slider Throttle 0");
        Run("slider CompoundServiceBrake 1");
        Run("seconds 20");
    }

    static void StopWithDoors()
    {
        // Doors open, nine seconds, doors closed: after this at a platform the mission's
        // currentMissionElement moves on to the next station.
        Run("click OpenDoorsButton");
        Run("seconds 9");
        Run("click CloseDoorsButton");
    }

    [Fact]
    public void PassengerRouteStopsAtEachPlatformAndPaysByDistanceCarsAndComfort()
    {
        Boot(false);
        // The single passenger row is selected by its toggle; Boot(false) left the tutorial job on
        // the board.
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Run("click Yes");
        PasMission mission = Profile.currentPasMission;
        Assert.Equal("Kingsport Central-Ashford-Millbrook", mission.GetFormattedRouteName());
        // Every wagon of the profile is tied to the passenger mission.
        Assert.All(Profile.playerWagons.OfType<PlayerWagon>(), w => Assert.Same(mission, w.pasMission));
        int profit = mission.GetProfit();
        // Profit is the route distance in miles times 5, 0.4 and 1.2, truncated: 100 miles gives
        // (int)(100 * 5 * 0.4 * 1.2) = 240.
        Assert.Equal((int)(UnitsUtils.Km_to_Miles(mission.GetTotalMissionDistance()) * 5f * 0.4f * 1.2f), profit);

        // Standing at the first platform: station mode, the doors.
        Run("seconds 2");
        // The train spawns at the first platform, so the doors button shows at once.
        Assert.Equal("True", Run("get OpenDoorsButton activeSelf"));
        StopWithDoors();
        Assert.Equal("Ashford", mission.currentMissionElement.station.stationName);
        Assert.Equal("Ashford", Run("get nextStationText:UnityEngine.UI.Text text"));
        // Drives to Ashford's platform; its arrival time lies between 30 s and the time since the
        // mission began.
        StopAt(MapScene.StationZ[0]);
        Assert.InRange(mission.currentMissionElement.arrivedTime, 30, mission.timeFromBegin);
        StopWithDoors();
        Assert.Equal("Millbrook", mission.currentMissionElement.station.stationName);
        // The stops have saved the game more than three times by now.
        Assert.True(Profile.lastSaveID > 3);

        int coins = Profile.profileData.coins;
        // Comfort bonus: the comfort above 45 as a percentage of profit, truncated; profit 240 at
        // comfort 70 gives (int)(240 * 25 / 100) = 60, and comfort below 45 makes it negative.
        int comfort = (int)(profit * (mission.comfort - 45) / 100f);
        // Perk bonus: the part of the TransportPassengers factor above 1, applied to profit and
        // truncated; a factor of 1.1 on 240 gives 24.
        int perk = (int)(profit * (PerksManager.Instance.GetPerkFactor("TransportPassengers") - 1));
        StopAt(MapScene.StationZ[1]);
        StopWithDoors();
        Assert.Contains("[MissionCompleted]", Host.Panels());
        Assert.Null(Profile.currentPasMission);
        Run("seconds 10");
        Assert.Equal(coins + profit + comfort + perk, Profile.profileData.coins);
        // Finishing the tutorial passenger job sets FirstPasMission to 3.
        Assert.Equal(3, PlayerPrefs.GetInt("FirstPasMission"));

        // The tutorial steps after it (dealer, consist editor, workshop) open the freight board.
        foreach (string c in new[] { "click ContinueButton", "click MissionsButton", "click FreightTabButton" })
            Run(c);
        // At that tutorial step the freight tab is still empty.
        Assert.Empty(BoardItems());
        foreach (string c in new[] { "click DealerButton", "click buyButton", "click BackButton", "click BackButton",
            "click GarageButton", "click EditButton", "click SaveButton", "click BackButton" })
            Run(c);
        // The dealer, consist editor and workshop steps bring FirstPasMission back to 0, after
        // which the board fills with freight jobs and the next-city button shows.
        Assert.Equal(0, PlayerPrefs.GetInt("FirstPasMission"));
        OpenBoard();
        Run("click FreightTabButton");
        Assert.NotEmpty(BoardItems());
        Assert.Equal("True", Run("get NextCityButton activeSelf"));
    }

    [Fact]
    public void PassengerRouteWithoutTimetableHasNoScheduledTime()
    {
        Boot(false);
        PasRouteObject route = (PasRouteObject)Object.Instantiate(GameController.Instance.pasRoutesList[0]);
        // A copy of the first route, so nulling its timetable leaves the game's route list
        // untouched.
        route.timeTable = null;
        PasMission mission = new PasMission(route);
        mission.Init();
        // Without a timetable the total mission time is 0, while ToString still reports a
        // timetable count of 1.
        Assert.Equal(0, mission.GetTotalMissionTime());
        Assert.Contains("timeTable count: 1", mission.ToString());
    }

    [Fact]
    public void PassengerJobRefusedWithFreightCarOrWithoutPassengerCar()
    {
        Boot(false);
        // A hopper joined to the coaches means the train no longer counts as a passenger train.
        Run("call GameController BuyWagon Data/Wagons/Hopper");
        Run("call GameController currentProfile.playerSquad.ConnectOneVehicle \"GameController currentProfile.playerWagons[2]\" false");
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Assert.Contains("You need a Passenger train to perform this mission", Dialog());
        Run("click Ok");

        // RemoveRange 1 3 leaves only the locomotive, now with no passenger car at all.
        Run("call GameController currentProfile.playerSquad.playerRailVehicles.RemoveRange 1 3");
        Run("click SelectMissionButton");
        Assert.Contains("You need at least one Passenger car in your consist to pick a Passenger mission", Dialog());
        Assert.Null(Profile.currentPasMission);
    }

    // ---- 7. cancel a passenger job (and its restore on entering the map) ----

    [Fact]
    public void CancelPassengerJobFreeAtFirstStationFifthAfterEvenWhenRestored()
    {
        Boot(false);
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Run("click Yes");
        int coins = Profile.profileData.coins;
        Run("click PauseButton");
        Run("click CancelMissionButton");
        Assert.DoesNotContain("price", Dialog());
        Run("click Yes");
        Assert.Null(Profile.currentPasMission);
        // Cancelling before the first stop costs nothing.
        Assert.Equal(coins, Profile.profileData.coins);

        Run("call PanelsManager Close");
        // With FirstPasMission at 3 the board is opened again and the passenger job taken a second
        // time.
        Run("call PlayerPrefs SetInt FirstPasMission 3");
        Run("click MissionsButton");
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Run("click Yes");
        Run("seconds 2");
        StopWithDoors();
        // The penalty is computed after the first stop: a fifth of the profit, truncated.
        int penalty = (int)(Profile.currentPasMission.GetProfit() * 0.2f);
        // Saved and reloaded: the restored mission keeps its next station and that station's
        // platform marker, and the penalty still applies.
        Run("key S");
        Run("click PauseButton");
        Run("click MenuButton");
        Run("click PlayButton");
        Run("seconds 4");
        PasMission restored = Profile.currentPasMission;
        Assert.Equal("Ashford", restored.currentMissionElement.station.stationName);
        GameObject marker = TrainStationPassengersManager.Instance.GetStationGO(restored.currentMissionElement.station)
            .GetComponentInChildren<PassengerStationActivator>().platforms[0].marker;
        Assert.True(marker.activeSelf);
        Assert.Equal("True", Run("get PasMissionInfo activeSelf"));
        Run("click PauseButton");
        // The pause screen names Millbrook, the route's end.
        Assert.Contains("stationNameUI=\"Millbrook\"", Host.Panels());
        Run("click CancelMissionButton");
        Assert.Contains("Price=\"" + penalty + "\"", Dialog());
        Run("click Yes");
        Assert.Equal(coins - penalty, Profile.profileData.coins);
        Assert.Null(Profile.currentPasMission);
        // Cancelling hides the platform marker.
        Assert.False(marker.activeSelf);
    }

    // ---- 8. pause screen ----

    [Fact]
    public void PauseStopsTimeShowsJobAndResumesOrGoesToMenu()
    {
        Boot();
        Run("call PanelsManager Close");
        // The time scale slider's choice outlasts the pause.
        Run("slider TimeScaleSlider 2");
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal("2.0x", Run("get TrainDashboard timeScaleText.text"));
        Run("click PauseButton");
        // Pause sets the time scale to 0, and Resume restores the chosen 2, not 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("True", Run("get Pause:UIPause noMissionsContainer.gameObject.activeSelf"));
        Run("click ResumeButton");
        Assert.Equal(2f, Time.timeScale);
        Assert.DoesNotContain("[Pause]", Host.Panels());
        // Back to 1, so the driving below runs at normal speed.
        Run("slider TimeScaleSlider 1");

        FreightConsist();
        OpenBoard();
        MissionSlot job = TakeJob();
        Run("call PanelsManager Close");
        Run("click PauseButton");
        string pause = Host.Panels();
        Assert.Contains("destinationUI=\"" + job.destination.pointName + "\"", pause);
        Assert.Contains("cargoUI=\"Grain\"", pause);
        // Before loading, the distance is shown rounded in km and no time is left to show.
        Assert.Contains("distanceUI=\"" + Mathf.RoundToInt(job.distance) + " km\"", pause);
        Assert.Contains("timeLeftUI=\" - \"", pause);
        Assert.Contains("missionInfoUI=\"Kingsport Yard - " + job.destination.pointName + " - Grain\"", pause);
        Run("click ResumeButton");

        // SetMetrics 1 switches the displayed distance to miles.
        Run("call GameSettings SetMetrics 1");
        DriveAndLoad(job);
        Run("seconds 10");
        Run("click PauseButton");
        pause = Host.Panels();
        Assert.Contains("distanceUI=\"" + Mathf.RoundToInt(UnitsUtils.Km_to_Miles(job.distance)) + " Miles\"", pause);
        int timeLeft = job.missionTimeLeft;
        // After ten seconds of play the clock has run down about ten seconds from missionTime.
        Assert.InRange(timeLeft, job.missionTime - 11, job.missionTime - 9);
        Assert.Contains("timeLeftUI=\"" + TimeUtils.FormatTime(timeLeft) + "\"", pause);
        // Five seconds more while paused leave the time left unchanged: the clock stops with the
        // game.
        Run("seconds 5");
        Assert.Equal(timeLeft, job.missionTimeLeft);

        Run("click MenuButton");
        Assert.Contains("[Menu]", Host.Panels());
    }

    // ---- 9. GPS ----

    [Fact]
    public void GpsRoutesOverLanesFollowsTheTrainArrivesReroutesAndSwitchesToMap()
    {
        Boot();
        FreightConsist();
        OpenBoard();
        MissionSlot job = TakeJob();
        // With the board open the GPS draws in map mode at the map line width; with it closed it
        // draws for the cab at its own width.
        Assert.Equal("MAP", Run("call MGNavigation GetCurrentDrawMode"));
        Assert.Equal(Navigation().mapLineWidth, LineRendererWidth());
        Run("call PanelsManager Close");
        Assert.Equal("VEHICLE", Run("call MGNavigation GetCurrentDrawMode"));
        Assert.Equal(Navigation().lineWidth, LineRendererWidth());

        // Stopped on the main line past the yard's switch (off the route), a new route goes back
        // over the switch (Main1, Main0, the lead), not from Main1 straight into the lead.
        foreach (string command in new[] { "slider Throttle 0.5", "seconds 28", "slider Throttle 0", "slider CompoundServiceBrake 1",
            "seconds 20", "slider CompoundServiceBrake 0" })
        {
            Run(command);
        }
        // Called only to wait for the new search to end.
        Distance();
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.MainLaneName(1))));
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.MainLaneName(0))));
        // Teleported back to the spawn point, the route runs over point 5's lead into the start
        // siding.
        Run("set NewTrainTeleport RespPosition 0,0," + MapScene.PlayerSpawnZ);
        Run("call NewTrainTeleport teleport");
        Run("seconds 1");
        float start = Distance();
        Assert.InRange(start, 440f, 470f);
        // Siding lanes are named from 1, so sourceTrackNo 0 is Track1.
        MGAiLane siding = MapScene.Lane(MapScene.YardLaneName(5, "Track" + (job.sourceTrackNo + 1)));
        Assert.True(MGNavigation.ContainsLane(siding));
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.YardLaneName(5, "Lead"))));

        // Driving shortens the route by the way driven, and it ends at the siding's buffer.
        float z = FrontZ();
        Run("call MapScene SetYardRoute 5 " + job.sourceTrackNo);
        Run("slider Throttle 0.5");
        Run("seconds 20");
        Assert.InRange(Distance(), start - (FrontZ() - z) - 10f, start - (FrontZ() - z) + 10f);
        DriveIn(5, job.sourceTrackNo, true);
        // At the siding's buffer the GPS turns off.
        Assert.False(MGNavigation.IsActive());

        // Loaded: routed to the destination back over the yard's switch (the lead, Main0, on).
        Run("click LoadCargoButton");
        for (int i = 0; i < 3; i++)
        {
            Run("click loadCargoButton");
            Run("seconds 2");
        }
        Run("click OkButton");
        // Once loaded, the GPS is on again, routing to the destination.
        Assert.True(MGNavigation.IsActive());
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.MainLaneName(0))));
        DriveIn(5, job.sourceTrackNo, false);
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.MainLaneName(0))));
        // After backing out, the distance is the z gap from the front axle to the end siding's
        // buffer, from 10 less to 30 more.
        Assert.InRange(Distance(), SidingEnd(job) - FrontZ() - 10f, SidingEnd(job) - FrontZ() + 30f);
        // The dashboard text is the distance divided by 1000 and by realUnitsRatio, truncated:
        // 4600 at a ratio of 2 gives "2 km".
        Assert.Equal((int)(Distance() / 1000f / GameController.Instance.environmentConfiguration.realUnitsRatio) + " km",
            Run("get freightDistanceText:UnityEngine.UI.Text text"));
    }

    [Fact]
    public void GpsOutlivesAFailedSearchWalksAOneLaneRouteAndKeepsItsRouteAndInstance()
    {
        Boot(false);
        // Lanes not logged yet: the search of a taken job throws on its thread and still ends, and
        // with the lanes back the route is drawn again.
        List<MGAiLane> lanes = new List<MGAiLane>(Navigation().mLanes);
        Run("call MGNavigation mLanes.Clear");
        Run("toggle MissionPasItem(Clone) on");
        Run("click SelectMissionButton");
        Run("click Yes");
        // Here the wait itself is asserted: the failed search must still end within ten seconds.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => Host.Execute("get MGNavigation isComputing") == "False", 10000));
        // The lanes are put back after the failure, before the next route is drawn.
        Navigation().mLanes.AddRange(lanes);
        Run("seconds 2");
        StopWithDoors();

        // To Ashford: one edge (Main0 to Main1); the line follows the train's own lane too.
        Assert.InRange(Distance(), MapScene.StationZ[0] - FrontZ() - 10f, MapScene.StationZ[0] - FrontZ() + 10f);
        Assert.True(MGNavigation.ContainsLane(MapScene.Lane(MapScene.MainLaneName(0))));
        Assert.True(Number("get GPSLine:LineRenderer positionCount") > 2);

        // A distance asked from another point starts there and leaves the drawn route as it was.
        float route = Number("call MGNavigation GetPathLength");
        Assert.Equal(3600f, Number("call MGNavigation GetDistance 0,0,3000 0,0,100"));
        Assert.Equal(route, Number("call MGNavigation GetPathLength"));

        // A second copy (a scene loaded again) destroys itself, not the singleton.
        Object.Instantiate(Navigation().gameObject);
        // One frame lets the copy start up and destroy itself.
        Run("frames 1");
        Assert.True(MGNavigation.IsActive());
    }

    static float FrontZ()
    {
        // The front axle's z; the tests treat z as the position along the line when comparing with
        // stations and siding ends.
        return GameController.Instance.CurrentTrainSquad.GetMainLoco.AxleFront.Controller.info.position.z;
    }

    static float SidingEnd(MissionSlot job)
    {
        // The end siding's buffer position, from MapScene.
        return MapScene.SidingEndPosition(PointIndex(job.destination), job.destinationTrackNo).z;
    }

    static MGNavigation Navigation()
    {
        // Finds one live instance; the copy test checks afterwards that the GPS still runs.
        return Object.FindObjectOfType<MGNavigation>();
    }

    static float LineRendererWidth()
    {
        // The line's start width, which differs between map mode and cab mode.
        return GameObject.Find("GPSLine").GetComponent<LineRenderer>().startWidth;
    }

    // ---- 10. map ----

    [Fact]
    public void MapPansZoomsGlidesAndAClickedPointFillsTheBoard()
    {
        Boot();
        List<Vector2> moves = new List<Vector2>();
        List<float> zooms = new List<float>();
        // The handlers are removed in finally, so a failed assert does not leave them on the
        // static events for later tests.
        GameEvents.OnMoveMapCamera += moves.Add;
        GameEvents.OnZoomMapCamera += zooms.Add;
        try
        {
            Vector3 camera = CameraManager.Instance.mapCamera.transform.position;
            // One touch: a drag pans the map.
            Run("call Input set_touchCount 1");
            // The first two numbers are the position and the next two the delta, as the drag
            // shows: a delta of 5,0 gives a move of (5, 0).
            Run("call MissionsMap:MapPinchRect OnPointerDown 300,200,0,0,0");
            Run("call MissionsMap:MapPinchRect OnDrag 305,200,5,0,0");
            Assert.Equal(new Vector2(5f, 0f), moves.Last());
            // The camera moved 10 to the left for a 5 px drag to the right: twice the delta,
            // opposite in sign.
            Assert.Equal(camera.x - 10f, CameraManager.Instance.mapCamera.transform.position.x, 3);
            Run("call MissionsMap:MapPinchRect OnPointerUp 305,200,0,0,0");
            // Releasing starts a glide: the last move is smaller than the drag but still at least
            // 1.
            Assert.InRange(moves.Last().x, 1f, 4.9f);
            Run("call Input set_touchCount 0");

            // Two fingers from 100 to 120 px apart.
            Run("call Input set_touchCount 2");
            Run("call MissionsMap:MapPinchRect OnPointerDown 200,200,0,0,1");
            Run("call MissionsMap:MapPinchRect OnDrag 320,200,20,0,2");
            Assert.Equal(-1100f, zooms.Last());
            Run("call Input set_touchCount 0");
            // One frame with no touches ends the pinch before the next gesture.
            Run("frames 1");

            // A purely vertical fling glides on (not 0/0).
            Run("call Input set_touchCount 1");
            Run("call MissionsMap:MapPinchRect OnDrag 300,200,0,8,3");
            Run("call MissionsMap:MapPinchRect OnPointerUp 300,200,0,0,3");
            Run("call Input set_touchCount 0");
            // x stays exactly 0, and y glides between 1 and 7.9 after an 8 px vertical drag.
            Assert.Equal(0f, moves.Last().x);
            Assert.InRange(moves.Last().y, 1f, 7.9f);
        }
        finally
        {
            GameEvents.OnMoveMapCamera -= moves.Add;
            GameEvents.OnZoomMapCamera -= zooms.Add;
        }

        // Clicking a map point shows it on the board; Oakfield Steel Works has 16 rows, and there
        // are 16 map points in all.
        Run("call MapPoint_Millbrook:UIMissionPoint OnPointerClick 0,0");
        Assert.Equal("Millbrook", Run("get MissionPointNameUI:UIText text"));
        Run("call MapPoint_OakfieldSteelWorks:UIMissionPoint OnPointerClick 0,0");
        Assert.Equal("Oakfield Steel Works", Run("get MissionPointNameUI:UIText text"));
        Assert.Equal(16, BoardItems().Count);
        Assert.Equal(16, GameController.Instance.uiMissionPoints.Count);

        // A chosen city brings the map camera over its point; a chosen job colours its two markers.
        Run("click NextCityButton");
        // The point shown after Next is found by its name, and the map camera stands over it in x
        // and z.
        Vector3 point = TracksManager.Instance.freightMissionPoints.Find(p => p.missionPoint.pointName == Run("get MissionPointNameUI:UIText text")).transform.position;
        Vector3 mapCamera = CameraManager.Instance.mapCamera.transform.position;
        Assert.Equal(new Vector2(point.x, point.z), new Vector2(mapCamera.x, mapCamera.z));
        Run("click PrevCityButton");
        // Selecting a job colours the source point active; 14 of the 16 markers stay inactive,
        // leaving only the job's two points coloured.
        Run("toggle MissionFreightItem(Clone) on");
        Assert.Equal(GameController.Instance.activeMissionPointColor, GameObject.Find("MapPoint_OakfieldSteelWorks").GetComponent<Image>().color);
        Assert.Equal(14, GameController.Instance.uiMissionPoints.Count(m => m.GetComponent<Image>().color.Equals(GameController.Instance.inactiveMissionPointColor)));
    }

    [Fact]
    public void DraggedGarageItemSnapsBackWhenNotDropped()
    {
        Boot();
        Run("call PanelsManager Close");
        Run("call PanelsManager Open ConsistEditor");
        // The first draggable garage item in the consist editor.
        DragHandeler item = Object.FindObjectsOfType<DragHandeler>().First();
        Vector3 position = item.transform.position;
        // While dragged, the item is held in the static itemBeingDragged and stops blocking
        // raycasts, so drop targets under it can receive the pointer.
        Run("call GarageVehicleItemTresc(Clone):DragHandeler OnBeginDrag 10,10");
        Assert.Same(item.gameObject, DragHandeler.itemBeingDragged);
        Assert.False(item.GetComponent<CanvasGroup>().blocksRaycasts);
        Run("call GarageVehicleItemTresc(Clone):DragHandeler OnDrag 250,120");
        // The item follows the pointer position exactly.
        Assert.Equal(new Vector3(250f, 120f, 0f), item.transform.position);
        // Ending the drag with no drop target puts the item back at its start position, blocks
        // raycasts again and clears the static.
        Run("call GarageVehicleItemTresc(Clone):DragHandeler OnEndDrag 250,120");
        Assert.Equal(position, item.transform.position);
        Assert.True(item.GetComponent<CanvasGroup>().blocksRaycasts);
        Assert.Null(DragHandeler.itemBeingDragged);
    }
}

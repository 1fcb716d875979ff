/*
 * Drives the started game through Host commands and checks the player's train squad: splitting and
 * coupling vehicles, the yard turntable, AI trains on the second track, the loco's lights, sounds,
 * smoke and cab, saving and teleporting the position, and the freight start and end points. Every
 * test starts with Play, which boots a fresh save folder and leaves the three-vehicle train at the
 * spawn point. Run fails on any command whose answer starts with "error", and RunUntil steps the
 * engine frame by frame while waiting for a state. Event handlers are added before a wait and
 * removed in finally blocks, so later tests never see them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The train's squad jobs from the start: detach and couple, turntable, AI trains on the second
/// track, the loco's lights, sounds, smoke and cab, saving the position, and the freight points.
/// </summary>
public class TrainSquadTests
{
    static TrainSquad Train
    {
        get { return GameController.Instance.CurrentTrainSquad; }
    }

    static Profile CurrentProfile
    {
        get { return GameController.Instance.currentProfile; }
    }

    /// <summary>Boots, plays a new profile and closes the mission board: the train stands at the
    /// spawn point, three vehicles (loco, two coaches).</summary>
    static string Play(string saves = null)
    {
        // With no folder given, a new empty one is used and a new profile is created; passing the
        // folder from an earlier Play boots again and loads that saved profile.
        saves = saves ?? StartTests.NewSaveFolder();
        Host.Boot(saves);
        Host.Execute("click PlayButton");
        Host.Execute("seconds 4");
        Host.Execute("click BackButton");
        return saves;
    }

    static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            string result = Host.Execute(command);
            // The failed command and its answer go into the assertion message, so a failure shows
            // which step was refused.
            Assert.False(result.StartsWith("error"), command + ": " + result);
        }
    }

    static float Number(string command)
    {
        // Host answers are text; they are parsed with the invariant culture so decimal points read
        // the same in every locale.
        return float.Parse(Host.Execute(command), CultureInfo.InvariantCulture);
    }

    /// <summary>Runs frames until the condition holds; false after the given seconds.</summary>
    static bool RunUntil(Func<bool> condition, float seconds)
    {
        // The loop runs seconds / FrameTime frames; with a FrameTime of 0.02, 30 seconds gives
        // 1500 frames, and the condition is checked before each one.
        for (int i = 0; i < seconds / Host.FrameTime; i++)
        {
            if (condition())
            {
                return true;
            }
            Engine.RunFrames(1, Host.FrameTime);
        }
        // The condition is checked once more after the last frame, so a state reached on that
        // final frame still counts.
        return condition();
    }

    static TrainSquad FreeSquad()
    {
        // Returns the first squad in the Free state, or null when none exists; the tests use this
        // to find coaches left standing after a split.
        return UnityEngine.Object.FindObjectsOfType<TrainSquad>().FirstOrDefault(s => s.state == TrainSquad.SquadState.Free);
    }

    static float FrontZ(TrainSquad squad)
    {
        // Distance along the map is read as the z of the first axle's position, which is how every
        // test here measures how far a squad has moved.
        return squad.GetFirstAxle.Controller.info.position.z;
    }

    /// <summary>F shows a button at each coupling; the first splits the loco from the coaches.</summary>
    static void DetachLoco()
    {
        Run("key F", "click DetachButton(Clone)");
    }

    // ---- detach and couple ----

    [Fact]
    public void FKeyButtonDetachesCoachesAsStandingFreeSquadWithOwnProfileEntry()
    {
        Play();
        Run("key F");
        // With three vehicles there are two couplings, so F gives split indexes 0 and 1; the first
        // button is the one clicked next.
        Assert.Equal(new List<int> { 0, 1 }, UnityEngine.Object.FindObjectOfType<TrainSplitSquadGui>().wagonSplitIndex);
        Run("click DetachButton(Clone)");

        TrainSquad coaches = FreeSquad();
        Assert.Single(Train.vechicles);
        Assert.Equal(TrainSquad.SquadState.Controlled, Train.state);
        Assert.Equal(2, coaches.vechicles.Count);
        Assert.Single(CurrentProfile.playerSquad.playerRailVehicles);
        // After the split the profile holds the loco alone in playerSquad and a single extra squad
        // in playerSquads with the two coaches.
        Assert.Equal(2, Assert.Single(CurrentProfile.playerSquads).playerRailVehicles.Count);

        float standing = FrontZ(coaches);
        Run("slider Throttle 1", "seconds 5");
        // The freed coaches must not move while the loco drives off: their front z stays equal to
        // three decimal places, while the loco gains more than 20.
        Assert.Equal(standing, FrontZ(coaches), 3);
        Assert.True(FrontZ(Train) > standing + 20);
    }

    [Fact]
    public void DetachPanelSplitsAtSelectedVehicleAndIgnoresTheLast()
    {
        Play();
        // The selector's maximum is vehicle count minus one, here 3 - 1 = 2.
        Assert.Equal(2f, Host.FindComponent<UnityEngine.UI.Slider>("DetachSelector").maxValue);
        Run("slider DetachSelector 2");
        // Splitting at index 2, the last vehicle, changes nothing: three vehicles remain and no
        // free squad appears.
        Train.SplitSquad(2);
        Assert.Equal(3, Train.vechicles.Count);
        Assert.Null(FreeSquad());

        Run("slider DetachSelector 1", "click DetachButton");
        Assert.Equal(2, Train.vechicles.Count);
        Assert.Single(FreeSquad().vechicles);
        // Splitting at 1 leaves two vehicles, and the maximum drops to 2 - 1 = 1 to match.
        Assert.Equal(1f, Host.FindComponent<UnityEngine.UI.Slider>("DetachSelector").maxValue);
    }

    [Fact]
    public void ReversingOntoDetachedCoachesCouplesThemKeepingMomentum()
    {
        Play();
        DetachLoco();
        // Drives away, brakes to a stop, then reverses at half throttle back towards the coaches
        // left standing.
        Run("slider Throttle 1", "seconds 6", "slider Throttle 0", "slider CompoundServiceBrake 1", "seconds 8",
            "slider CompoundServiceBrake 0", "toggle Reverser off", "slider Throttle 0.5");
        TrainSquad coaches = FreeSquad();
        float before = 0f;
        float after = 0f;
        float massBefore = Train.totalMass;
        float massCoaches = coaches.totalMass;
        // The sound event fires before the coupling, so it records the loco's speed just before;
        // the attach event records the speed just after.
        TrainEvents.AttachTrainSoundAction sound = go => before = Train.GetComponent<TrainEngine>().currentSpeed;
        TrainEvents.AttachPlayerTrainAction attach = (a, b) => after = a.GetComponent<TrainEngine>().currentSpeed;
        TrainEvents.OnAttachTrainSound += sound;
        TrainEvents.OnAttachPlayerTrain += attach;
        // The handlers stay attached only while waiting for the third vehicle, and finally removes
        // them even when the wait fails.
        try
        {
            Assert.True(RunUntil(() => Train.vechicles.Count == 3, 30f));
        }
        finally
        {
            TrainEvents.OnAttachTrainSound -= sound;
            TrainEvents.OnAttachPlayerTrain -= attach;
        }
        // One more frame lets the coupling settle before the checks.
        Engine.RunFrames(1, Host.FrameTime);

        Assert.True(before < -1f);
        // Momentum is kept: after equals massBefore times before, divided by the total mass plus
        // 0.1. For a loco of 100 at -2 and coaches of 80, after is -200 / 180.1, about -1.11.
        Assert.Equal(massBefore * before / (massBefore + massCoaches + 0.1f), after, 3);
        // The coaches' squad object has been destroyed, so Unity's overloaded == compares it equal
        // to null.
        Assert.True(coaches == null);
        Assert.Empty(CurrentProfile.playerSquads);
        // The profile's vehicle list must follow the order of the coupled train, matched through
        // each vehicle's mission slot.
        Assert.Equal(Train.vechicles.Select(v => v.GetComponent<TrainWagonMissionSlot>().playerVehicle),
            CurrentProfile.playerSquad.playerRailVehicles);
    }

    [Fact]
    public void CouplingIsRefusedForWagonsLockedAfterFreightMission()
    {
        Play();
        DetachLoco();
        // Marks every detached coach as locked after a freight mission before the loco reverses
        // onto them.
        foreach (PlayerRailVehicle coach in CurrentProfile.playerSquads[0].playerRailVehicles)
        {
            ((PlayerWagon)coach).lockedAfterFreightMission = true;
        }
        int hits = 0;
        TrainEvents.TrainHitObstacleAction hit = () => hits++;
        TrainEvents.OnTrainHitObstacle += hit;
        try
        {
            Run("slider Throttle 1", "seconds 6", "slider Throttle 0", "slider CompoundServiceBrake 1", "seconds 8",
                "slider CompoundServiceBrake 0", "toggle Reverser off", "slider Throttle 0.5");
            // Instead of a coupling, the loco is expected to raise the obstacle-hit event within
            // 30 seconds.
            Assert.True(RunUntil(() => hits > 0, 30f));
        }
        finally
        {
            TrainEvents.OnTrainHitObstacle -= hit;
        }
        Assert.Single(Train.vechicles);
        Assert.Equal(2, FreeSquad().vechicles.Count);
        Assert.Single(CurrentProfile.playerSquads);
        // The refused coupling leaves the loco stopped, with speed within 0.01 of zero, and both
        // squads as they were.
        Assert.InRange(Train.GetComponent<TrainEngine>().currentSpeed, -0.01f, 0.01f);
    }

    // ---- turntable ----

    [Fact]
    public void TurntableTurnsStoppedLocoAndSendsItBackToCoupleAtItsFront()
    {
        Play();
        DetachLoco();
        // Setting the two yard switches sends the loco into the turntable track.
        Run("set Switch_KingsportYardEntry:RailwaySwitch connection.currentInternalIndex 1",
            "set Switch_KingsportYardTracks:RailwaySwitch connection.currentInternalIndex 2",
            "slider Throttle 0.5", "seconds 20");
        // Twenty seconds in, the loco is still moving, so the turn button is hidden.
        Assert.Equal("False", Host.Execute("get TurntablePanel:TurntablePanel turnButton.gameObject.activeSelf"));
        Run("seconds 20", "slider Throttle 0", "seconds 2");
        // Once stopped, the loco's back axle must stand on the turntable lane and the turntable
        // must see the squad inside.
        Assert.Equal("Lane_KingsportYardTurntable", Train.GetMainLoco.AxleBack.Controller.info.spline.name);
        Assert.Equal("True", Host.Execute("get Turntable:PoorTurntable squadInside"));
        // The save counter is kept so the test can check that a turn writes a new save.
        int saves = CurrentProfile.lastSaveID;

        Run("click TurnButton", "seconds 1.5");
        // After 1.5 seconds the table has turned 180 degrees, and the front axle now runs against
        // its lane's direction.
        Assert.Equal(180f, Number("get Turntable:PoorTurntable turntableTransform.localEulerAngles.y"), 2);
        Assert.True(Train.GetFirstAxle.Controller.info.revertedSplineDirection);
        Assert.Equal(TrainSquad.SquadState.Controlled, Train.state);
        Assert.True(CurrentProfile.lastSaveID > saves);

        Run("slider Throttle 0.5");
        Assert.True(RunUntil(() => Train.vechicles.Count == 3, 60f));
        // The loco returns and couples to the front of the coaches, so in the squad's vehicle list
        // it is now the third entry.
        Assert.IsType<TrainLocomotivePseudoPhysic>(Train.vechicles[2]);
        Assert.Equal(Train.vechicles.Select(v => v.GetComponent<TrainWagonMissionSlot>().playerVehicle),
            CurrentProfile.playerSquad.playerRailVehicles);
    }

    // ---- AI trains ----

    [Fact]
    public void AiTrainStartsAheadOnSecondTrackRunsTowardsPlayerAndLeavesWhenFar()
    {
        Play();
        // Asked while the train stands at the spawn point, the manager records error 1 and
        // releases no train.
        Run("call TrainAiManager singleReleaseButtonClick");
        Assert.Equal(1, TrainAiManager.Instance.lastError);

        Run("slider Throttle 1");
        TrainEngineAI ai = null;
        // The AI loco is searched for every frame until one exists, for up to 30 seconds.
        Assert.True(RunUntil(() => (ai = UnityEngine.Object.FindObjectOfType<TrainEngineAI>()) != null, 30f));
        // Once an AI train is released, lastError goes back to 0.
        Assert.Equal(0, TrainAiManager.Instance.lastError);
        TrainSquad squad = ai.getSquad;
        Assert.Equal(TrainSquad.SquadState.AI, squad.state);
        Assert.IsType<TrainLocomotivePseudoPhysic>(squad.vechicles[0]);
        Assert.InRange(squad.vechicles.Count, 4, 10);
        // The AI train runs on a lane whose name ends in B and starts 80 to 110 ahead of the
        // player's front.
        Assert.EndsWith("B", squad.GetFirstAxle.Controller.info.spline.name);
        Assert.InRange(FrontZ(squad) - FrontZ(Train), 80f, 110f);

        float z = FrontZ(squad);
        Run("seconds 1");
        // It moves towards the player: within 0.5, its front z falls by 15 in one second.
        Assert.Equal(z - 15f, FrontZ(squad), 0.5f);

        RailVehicle loco = squad.vechicles[0];
        Assert.True(RunUntil(() => ai == null, 40f));
        // When it is far enough away the AI squad is removed, and its loco is back in the
        // generator's locos list.
        Assert.Contains(loco, TrainAiRandomSquadGenerator.Instance.locos);
    }

    [Fact]
    public void AiTrainIsRefusedOnSingleTrackAndWhenPlayerIsSlow()
    {
        Play();
        Run("set Switch_KingsportYardEntry:RailwaySwitch connection.currentInternalIndex 1", "slider Throttle 1");
        // Through the yard entry switch the train drives past z 410 onto the yard lead, where
        // there is a single track.
        Assert.True(RunUntil(() => FrontZ(Train) > 410f, 40f));
        Run("call TrainAiManager singleReleaseButtonClick");
        Assert.Equal("Lane_KingsportYardLead", Train.GetFirstAxle.Controller.info.spline.name);
        // On the yard lead the request sets lastError to 6.
        Assert.Equal(6, TrainAiManager.Instance.lastError);

        Run("slider Throttle 0", "slider CompoundServiceBrake 1", "seconds 6");
        // While braking, the speed stays between 0.1 and 10, and the request then sets lastError
        // to 3.
        Assert.InRange(Math.Abs(Train.GetComponent<TrainEngine>().currentSpeed), 0.1f, 10f);
        Assert.Equal(3, TrainAiManager.Instance.lastError);
    }

    // ---- lights, wipers, sounds, smoke, cab ----

    static AudioSource Sound(RailVehicle loco, string clip)
    {
        // Finds the loco's audio source by its clip name; First throws when no source plays that
        // clip.
        return loco.Body.GetComponentsInChildren<AudioSource>().First(a => a.clip.name == clip);
    }

    [Fact]
    public void LocoLightsWipersSoundsSmokeAndLeversFollowTheHud()
    {
        Play();
        Run("seconds 1");
        RailVehicle loco = Train.GetMainLoco;
        GameObject dim = loco.Body.transform.Find("LightsDim").gameObject;
        GameObject full = loco.Body.transform.Find("LightsFull").gameObject;
        UnityEngine.UI.Graphic lightsButton = Host.FindButton("LightsButton").targetGraphic;
        // The lights button steps off, dim, full, off; the button is tinted while any light is on
        // and white when off.
        Run("click LightsButton");
        Assert.True(dim.activeSelf);
        Assert.NotEqual(Color.white, lightsButton.color);
        Run("click LightsButton");
        Assert.False(dim.activeSelf);
        Assert.True(full.activeSelf);
        Run("click LightsButton");
        Assert.False(full.activeSelf);
        Assert.Equal(Color.white, lightsButton.color);

        Animator wipers = loco.GetComponent<LocoWipers>().wipersAnimator;
        Run("click WipersButton");
        Assert.True(wipers.GetBool("WipersOn"));
        Run("click WipersButton");
        Assert.False(wipers.GetBool("WipersOn"));

        Assert.True(Sound(loco, "Engine").isPlaying);
        Run("click HornButton");
        Assert.True(Sound(loco, "Horn").isPlaying);
        Run("seconds 1");
        Assert.False(Sound(loco, "Horn").isPlaying);

        ParticleSystem smoke = loco.Body.transform.Find("Exhaust").GetComponent<ParticleSystem>();
        Transform throttle = loco.Body.transform.Find("Cab/Levers/Throttle");
        Run("slider Throttle 1", "seconds 1");
        // The exhaust gives 18 particles per second during acceleration and 6 at steady speed; the
        // throttle lever tilts to 60 degrees at full throttle.
        Assert.Equal(18f, smoke.emissionRate, 0);
        Assert.True(Sound(loco, "Turbo").isPlaying);
        Assert.Equal(60f, throttle.localEulerAngles.x, 1);
        Run("seconds 10");
        Assert.Equal(6f, smoke.emissionRate, 0);
        Assert.True(Sound(loco, "Ride").isPlaying);
        float mph = Mathf.Abs(Train.GetComponent<TrainEngine>().currentFloatSpeedMPH);
        // The needle turns 2 degrees per mph: at 30 mph it reads 60 degrees.
        Assert.Equal(2f * mph, loco.Body.transform.Find("Cab/SpeedNeedle").localEulerAngles.z, 0);

        Run("toggle Reverser off", "seconds 1");
        // With the reverser off, the reverser lever is back at 0 degrees.
        Assert.Equal(0f, loco.Body.transform.Find("Cab/Levers/Reverser").localEulerAngles.x, 1);

        // The camera's mode button: outside, the levers hide and the step buttons move the
        // camera along the train; back in the driver's view the levers show again.
        CamSwitch cam = Camera.main.GetComponent<CamSwitch>();
        GameObject handle = throttle.Find("Handle").gameObject;
        Run("click CamChangeModeButton");
        Assert.Equal(CamSwitch.CamMode.OUTSIDE, cam.camMode);
        Assert.False(handle.activeSelf);
        Run("click CamLastButton");
        // In the outside view, Last puts the camera on the third vehicle and Prev steps back to
        // the second.
        Assert.Equal(Train.vechicles[2].Body.transform, cam.transform.parent);
        Run("click CamPrevButton");
        Assert.Equal(Train.vechicles[1].Body.transform, cam.transform.parent);
        Run("click CamChangeModeButton");
        Assert.Equal(CamSwitch.CamMode.DRIVER, cam.camMode);
        Assert.True(handle.activeSelf);
    }

    [Fact]
    public void EngineSoundComesBackWhenRefuelledAfterAPauseWithoutFuel()
    {
        Play();
        RailVehicle loco = Train.GetMainLoco;
        ((PlayerDieselLoco)CurrentProfile.playerSquad.playerRailVehicles[0]).SetCurrentFuelAmount(1f);
        // Out of fuel the sources stay off over a pause; the window's refuel turns them on.
        Run("slider Throttle 1", "seconds 4", "click cancel", "click PauseButton", "click ResumeButton", "seconds 1");
        Assert.False(Sound(loco, "Engine").isPlaying);
        Run("seconds 5", "click refuel", "seconds 1");
        // Refuelling from the window starts the engine sound again.
        Assert.True(Sound(loco, "Engine").isPlaying);
    }

    [Fact]
    public void SecondLocoIsSlaveWithoutCabControlsAndLights()
    {
        Play();
        // A second loco is built from the first loco type, refuelled, added to the profile and
        // connected before the train is respawned.
        PlayerDieselLoco second = new PlayerDieselLoco((DieselLocoObject)GameController.Instance.locoList[0]);
        second.Refuel();
        CurrentProfile.playerLocos.Add(second);
        CurrentProfile.playerSquad.ConnectOneVehicle(second, false);
        CurrentProfile.playerSquad.SpawnTrain();
        // Two frames let the respawned train set up master and slave roles.
        Run("frames 2");

        Assert.Equal(2, Train.onlyLocomotives.Count);
        TrainLocomotivePseudoPhysic master = Train.onlyLocomotives[0];
        TrainLocomotivePseudoPhysic slave = Train.onlyLocomotives[1];
        Assert.True(master.GetComponent<LocoMultiple>().masterLoco);
        Assert.False(slave.GetComponent<LocoMultiple>().masterLoco);
        Assert.False(slave.GetComponent<LocoControlPanel>().enabled);
        Assert.False(slave.GetComponent<LocoWipers>().wipersAnimator.enabled);
        // The slave's cab has no levers and no speed needle; only the master keeps a throttle.
        Assert.Null(slave.Body.transform.Find("Cab/Levers"));
        Assert.Null(slave.Body.transform.Find("Cab/SpeedNeedle"));
        Assert.NotNull(master.Body.transform.Find("Cab/Levers/Throttle"));

        Run("click LightsButton");
        Assert.True(master.Body.transform.Find("LightsDim").gameObject.activeSelf);
        // The lights button acts only on the master loco.
        Assert.False(slave.Body.transform.Find("LightsDim").gameObject.activeSelf);
    }

    // ---- save and restore ----

    [Fact]
    public void SavedPositionIsWhereTheTrainStandsInTheNextRun()
    {
        string saves = Play();
        // After driving and braking, S saves the position; the axle info is copied so the next run
        // cannot change the saved values.
        Run("slider Throttle 1", "seconds 15", "slider Throttle 0", "slider CompoundServiceBrake 1", "seconds 10", "key S");
        RailwayLaneController.TransformInfo saved = new RailwayLaneController.TransformInfo(Train.GetFirstAxle.Controller.info);
        // The train must stand more than 50 past the spawn z, so the check cannot pass by
        // respawning at the spawn point.
        Assert.True(saved.position.z > MapScene.PlayerSpawnZ + 50f);

        Play(saves);
        RailwayLaneController.TransformInfo restored = Train.GetFirstAxle.Controller.info;
        Assert.Equal(saved.spline.name, restored.spline.name);
        // The next run restores the same lane and the same position along it, to two decimal
        // places.
        Assert.Equal(saved.roadPosition, restored.roadPosition, 2);

        // Lane indexes this map no longer has (the scene changed since the save): the train is put
        // on the nearest track instead.
        Run("set GameController currentProfile.playerSquad.transformInfo.saveLaneIndex 99",
            "set GameController currentProfile.playerSquad.transformInfo.splineIndex 9999",
            "call GameController currentProfile.playerSquad.SpawnTrain");
        Assert.Equal(saved.spline.name, Train.GetFirstAxle.Controller.info.spline.name);
        // With lane indexes that do not exist, the respawn still puts the train on the saved lane
        // at the saved z.
        Assert.Equal(saved.position.z, FrontZ(Train), 0);
    }

    /// <summary>The front axle's lane and track z.</summary>
    static void AssertFrontAt(string lane, float z)
    {
        Assert.Equal(lane, Train.GetFirstAxle.Controller.info.spline.name);
        Assert.Equal(z, FrontZ(Train), 0);
    }

    [Fact]
    public void TeleportBringsTrainBackAndOnlyOntoRailwayLanes()
    {
        Play();
        // RespPosition is given as x,y,z text; teleporting places the front axle at z 1179 on
        // Lane_Main1.
        Run("set NewTrainTeleport RespPosition 0,0,1179", "call NewTrainTeleport teleport");
        AssertFrontAt("Lane_Main1", 1179f);
        // getPositionFromTrain keeps the train's position at that moment, so after driving past
        // 1200 the teleport returns it to 1179.
        Run("call NewTrainTeleport getPositionFromTrain", "slider Throttle 1", "seconds 10");
        Assert.True(FrontZ(Train) > 1200f);
        Run("call NewTrainTeleport teleport");
        AssertFrontAt("Lane_Main1", 1179f);

        // Near a lane's last point, and on the second track (its lanes run -z) heading +z.
        Run("set NewTrainTeleport RespPosition 0,0,2380", "call NewTrainTeleport teleport");
        // At z 2380, near a lane's last point, the train must land on Lane_Main2.
        AssertFrontAt("Lane_Main2", 2380f);
        Run("set NewTrainTeleport RespPosition -10,0,700", "call NewTrainTeleport teleport");
        // At x -10 and z 700 the nearest rails are Lane_Main1B.
        AssertFrontAt("Lane_Main1B", 700f);

        // Nearer the road beside the line than any track: the train still goes onto a track.
        NewTrainTeleport teleport = Train.GetComponent<NewTrainTeleport>();
        teleport.RespPosition = new Vector3(MapScene.RoadX + 18f, 0f, 1179f);
        Run("call NewTrainTeleport teleport");
        // From beside the road, whatever lane is picked must be a railway lane.
        Assert.True(Train.GetFirstAxle.Controller.info.spline.isRailway);

        // Back onto a straight siding: its own track, not the curved turntable track beside it.
        Play();
        // A new Play resets the train; with the entry switch set it drives onto
        // Lane_KingsportYardTrack1 and stops.
        Run("set Switch_KingsportYardEntry:RailwaySwitch connection.currentInternalIndex 1", "slider Throttle 0.7", "seconds 25",
            "slider Throttle 0", "slider CompoundServiceBrake 1", "seconds 15", "slider CompoundServiceBrake 0");
        Vector3 stood = Train.GetFirstAxle.Controller.info.position;
        Assert.Equal("Lane_KingsportYardTrack1", Train.GetFirstAxle.Controller.info.spline.name);
        Run("call NewTrainTeleport getPositionFromTrain", "slider Throttle 0.5", "seconds 6", "slider Throttle 0", "call NewTrainTeleport teleport");
        Assert.Equal("Lane_KingsportYardTrack1", Train.GetFirstAxle.Controller.info.spline.name);
        // After driving on and teleporting back, the front axle is within 1 of where it stood, on
        // the same siding.
        Assert.InRange(Vector3.Distance(stood, Train.GetFirstAxle.Controller.info.position), 0f, 1f);
    }

    // ---- freight points ----

    /// <summary>
    /// Three hoppers joined at the back, as the garage would, and a grain job from the Kingsport
    /// yard's board on its sidings, as the mission board would take it.
    /// </summary>
    static MissionSlot FreightJobWithHoppers(out List<PlayerWagon> hoppers)
    {
        hoppers = new List<PlayerWagon>();
        for (int i = 0; i < 3; i++)
        {
            // Each hopper is built from the first wagon type, added to the profile and connected
            // at the back of the squad; the train is spawned once after all three.
            PlayerWagon hopper = new PlayerWagon((WagonObject)GameController.Instance.wagonList[0]);
            CurrentProfile.playerWagons.Add(hopper);
            CurrentProfile.playerSquad.ConnectOneVehicle(hopper, false);
            hoppers.Add(hopper);
        }
        CurrentProfile.playerSquad.SpawnTrain();

        MissionPointObject yard = GameController.Instance.missionPointList[MapExtraRails.TurntableYard];
        // The yard's jobs are drawn again until one carries Grain.
        while (!yard.slots.Any(s => s.product.name == "Grain"))
        {
            yard.slots.Clear();
            yard.CheckJobs();
        }
        MissionSlot job = yard.slots.First(s => s.product.name == "Grain");
        yard.slots.Remove(job);
        CurrentProfile.CurrentMissions.Add(job);
        // The job starts as TrainEmpty and uses track 0 at both ends; SetTracks then sets up the
        // sidings for these numbers.
        job.missionState = MissionSlot.MissionState.TrainEmpty;
        job.sourceTrackNo = 0;
        job.destinationTrackNo = 0;
        TracksManager.Instance.SetTracks(job);
        return job;
    }

    [Fact]
    public void StartPointCountsWagonsInItsSidingAndOffersLoading()
    {
        Play();
        List<PlayerWagon> hoppers;
        MissionSlot job = FreightJobWithHoppers(out hoppers);
        TrainStartMissionPoint start = Siding(MapExtraRails.TurntableYard).GetComponent<TrainStartMissionPoint>();
        // Routes the yard's switches to siding 0 before driving in.
        MapScene.SetYardRoute(MapExtraRails.TurntableYard, 0);
        Run("slider Throttle 0.5");
        // Waits until the train is more than 300 past the yard's switch and fully stopped.
        Assert.True(RunUntil(() => FrontZ(Train) > MapScene.YardSwitchZ[MapExtraRails.TurntableYard] + 300f && Train.GetComponent<TrainEngine>().currentSpeed == 0f, 90f));
        // The train has six vehicles, loco, two coaches and three hoppers; the start point counts
        // 5 on its siding.
        Assert.Equal(5, start.wagonsOnTrack);
        Assert.True(Host.FindButton("LoadCargoButton") != null);

        Run("click LoadCargoButton");
        RailVehicleCargoSingleItem[] rows = UnityEngine.Object.FindObjectsOfType<RailVehicleCargoSingleItem>();
        // The loading panel shows one row per vehicle, six in all.
        Assert.Equal(6, rows.Length);
        RailVehicleCargoSingleItem row = rows.First(r => r.wagon == hoppers[0]);
        // Holding the load button for half a second loads cargo into the first hopper and ties it
        // to the job.
        row.LoadCargoButtonDown(true);
        Run("seconds 0.5");
        row.LoadCargoButtonDown(false);
        Assert.True(hoppers[0].currentProductAmount > 0);
        Assert.Equal(job, hoppers[0].mission);
    }

    [Fact]
    public void EndPointCountsOnlyTheJobsWagonsAndOffersUnloading()
    {
        Play();
        List<PlayerWagon> hoppers;
        MissionSlot job = FreightJobWithHoppers(out hoppers);
        // Loaded, as the loading panel's OK leaves it: the hoppers carry the job, whose
        // destination siding is armed.
        foreach (PlayerWagon hopper in hoppers)
        {
            hopper.mission = job;
        }
        // The TrainLoaded event sets up the destination siding, whose index in the mission point
        // list picks the yard to drive to.
        job.missionState = MissionSlot.MissionState.TrainLoaded;
        GameEvents.Instance.TrainLoaded(job);
        int destination = GameController.Instance.missionPointList.IndexOf(job.destination);

        // Put on the main line before the destination's yard, as a saved position is restored.
        RailwayLaneController.TransformInfo before = new RailwayLaneController.TransformInfo();
        // Finds the nearest lane point 150 before the destination yard's switch and puts the train
        // there.
        RailwayLaneController.GiveMeNearestLaneAndPoint(new Vector3(0f, 0f, MapScene.YardSwitchZ[destination] - 150f), Quaternion.identity, before);
        float distance;
        Train.SetSaveInfo(before, out distance);
        MapScene.SetYardRoute(destination, 0);
        Run("slider Throttle 0.5");
        Assert.True(RunUntil(() => FrontZ(Train) > MapScene.YardSwitchZ[destination] + 300f && Train.GetComponent<TrainEngine>().currentSpeed == 0f, 90f));
        // Only the three hoppers with this job are counted, not the loco or the coaches, and the
        // job becomes the current mission.
        Assert.Equal(3, Siding(destination).GetComponent<TrainEndMissionPoint>().wagonsOnTrack);
        Assert.Equal(job, CurrentProfile.missionNow);
        Assert.True(Host.FindButton("UnloadCargoButton") != null);
    }

    static TrainSpawnPoint Siding(int missionPoint)
    {
        // Track 0 of the mission point, matching the track numbers set in FreightJobWithHoppers.
        return TracksManager.Instance.freightMissionPoints[missionPoint].tracks[0];
    }
}

using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Driving the player's train on the start's map: spawn, levers, rails and switches, the
/// look-ahead, signals and the speed-limit sign, fuel, engine and brake overheat.
/// </summary>
public class TrainDrivingTests
{
    /// <summary>A new profile plays; the missions panel is closed and the train stands at the spawn point.</summary>
    static TrainSquad Play()
    {
        Host.Boot(StartTests.NewSaveFolder());
        Host.Execute("click PlayButton");
        Host.Execute("seconds 4");
        Host.Execute("click BackButton");
        return GameController.Instance.CurrentTrainSquad;
    }

    static TrainEngine Eng
    {
        get { return GameController.Instance.CurrentTrainSquad.GetComponent<TrainEngine>(); }
    }

    static float Get(string target, string member)
    {
        return float.Parse(Host.Execute("get " + target + " " + member), CultureInfo.InvariantCulture);
    }

    /// <summary>Runs frames until done holds, at most maxSeconds of game time.</summary>
    static void RunUntil(Func<bool> done, float maxSeconds)
    {
        for (float t = 0f; t < maxSeconds && !done(); t += Host.FrameTime)
        {
            UnityEngine.Engine.RunFrames(1, Host.FrameTime);
        }
        Assert.True(done(), "not reached in " + maxSeconds + " s: speed " + Eng.currentSpeed + ", throttle " + Eng.InputThrottleState + ", time scale " + Time.timeScale + " " + Host.Panels());
    }

    /// <summary>Track z of the front axle of the first vehicle, and of the back axle of the last.</summary>
    static float HeadZ(TrainSquad squad)
    {
        return squad.vechicles[0].AxleFront.Controller.info.position.z;
    }

    static float TailZ(TrainSquad squad)
    {
        return squad.vechicles[squad.vechicles.Count - 1].AxleBack.Controller.info.position.z;
    }

    /// <summary>Brakes the train to a stop with the levers.</summary>
    static void Stop()
    {
        Host.Execute("slider Throttle 0");
        Host.Execute("slider CompoundServiceBrake 1");
        RunUntil(() => Eng.currentSpeed == 0f, 60f);
        Host.Execute("slider CompoundServiceBrake 0");
    }

    // ---- J1 spawn ----

    [Fact]
    public void SpawnPlacesTheProfileVehiclesFrontToBackWithTotalsFromTheirData()
    {
        TrainSquad squad = Play();
        PlayerSquad profile = GameController.Instance.currentProfile.playerSquad;
        Assert.Equal(profile.playerRailVehicles.Select(v => v.railVehicleSO.prefabName),
            squad.vechicles.Select(v => v.name.Replace("(Clone)", "")));

        Assert.Equal(MapScene.PlayerSpawnZ, HeadZ(squad), 1f);
        for (int i = 0; i < squad.vechicles.Count; i++)
        {
            RailVehicle vehicle = squad.vechicles[i];
            Assert.Equal(vehicle.AxleboxDistance, vehicle.AxleFront.Controller.info.roadPosition - vehicle.AxleBack.Controller.info.roadPosition, 0.01f);
            if (i > 0)
            {
                RailVehicle ahead = squad.vechicles[i - 1];
                Assert.Equal(ahead.BackLength + vehicle.FrontLength,
                    ahead.AxleBack.Controller.info.roadPosition - vehicle.AxleFront.Controller.info.roadPosition, 0.01f);
            }
        }

        DieselLocoObject loco = (DieselLocoObject)profile.playerRailVehicles[0].railVehicleSO;
        Assert.Equal(profile.playerRailVehicles.Sum(v => v.GetTotalMass()), squad.totalMass, 0.01f);
        Assert.Equal(loco.maxSpeed / 3.6f, squad.maxSpeed, 0.01f);
        Assert.Equal(loco.power, squad.maxEnginePower, 0.01f);
        Assert.Equal(loco.tractiveEffortStart, squad.maxEngineForce, 0.01f);
        Assert.Equal(loco.BrakeForce, squad.maxLocosServiceBrakeForce, 0.01f);
        Assert.Equal(profile.playerRailVehicles.Skip(1).Sum(v => v.railVehicleSO.BrakeForce), squad.maxWaggonsServiceBrakeForce, 0.01f);
        Assert.Equal(0.3f * loco.BrakeForce / squad.maxSpeed, squad.maxDynamicBrakeEfficiency, 0.001f);

        // A second loco of the model adds its own dynamic brake: 1.296 each for the DU1800.
        PlayerDieselLoco second = new PlayerDieselLoco(loco);
        second.Refuel();
        profile.ConnectOneVehicle(second, false);
        profile.SpawnTrain();
        Assert.Equal(2 * 1.296f, GameController.Instance.CurrentTrainSquad.maxDynamicBrakeEfficiency, 0.001f);
        // The new train's physics is the current train at once; the old one keeps its own squad.
        Assert.Same(GameController.Instance.CurrentTrainSquad.GetComponent<TrainPseudoPhysic>(), GameController.Instance.CurrentTrainPP);
        Assert.Same(squad, squad.GetComponent<TrainPseudoPhysic>()._squad);

        // A locomotive of another type in the profile and the loco list is passed over.
        OtherLocoObject other = ScriptableObject.CreateInstance<OtherLocoObject>();
        GameController.Instance.currentProfile.playerLocos.Add(new OtherPlayerLoco { railVehicleSO = other });
        GameController.Instance.locoList[0] = other;
        Assert.Equal(1, loco.GetVehiclesCount());
        Assert.Equal(GameController.Instance.currentProfile.locoLockTable[2], ((DieselLocoObject)GameController.Instance.locoList[2]).IsLocked());

        // The spawn point turned round, no saved position: the train stands at it, heading -z.
        Host.Execute("set \"PlayerSpawnPoint:UnityEngine.Transform\" eulerAngles 0,180,0");
        Host.Execute("set GameController currentProfile.playerSquad.transformInfo null");
        Host.Execute("call GameController currentProfile.playerSquad.SpawnTrain");
        squad = GameController.Instance.CurrentTrainSquad;
        Assert.True(squad.GetFirstAxle.Controller.info.revertedSplineDirection);
        Assert.Equal(MapScene.PlayerSpawnZ, HeadZ(squad), 1f);
    }

    class OtherLocoObject : LocoObject { }

    class OtherPlayerLoco : PlayerLoco { }

    // ---- J2 drive ----

    [Fact]
    public void DashboardLeversSetEngineForcesAndSpeed()
    {
        TrainSquad squad = Play();
        // Throttle and brakes at zero: drag holds the standing train still, frame after frame.
        for (int i = 0; i < 10; i++)
        {
            Host.Execute("frames 1");
            Assert.Equal(0f, Eng.currentSpeed);
        }
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 2.5");
        // The throttle follows the lever at 1/5 per second; at low speed the force is capped at
        // the tractive effort.
        Assert.Equal(0.5f, Eng.CurrentThrottleState, 0.05f);
        Assert.Equal(squad.maxEngineForce * Eng.CurrentThrottleState, Eng.currentEngineForce, 0.05f);
        Host.Execute("seconds 20");
        float v = Eng.currentSpeed;
        Assert.True(v > 10f);
        Assert.Equal(Mathf.Min(0.736f * squad.maxEnginePower / (v + 0.1f), squad.maxEngineForce), Eng.currentEngineForce, 1f);

        Host.Execute("slider Throttle 0");
        Host.Execute("slider CompoundServiceBrake 0.5");
        Host.Execute("seconds 1");
        Assert.Equal(0.5f, Eng.ServiceBrakeState, 0.01f);
        Assert.Equal(0.5f * squad.maxLocosServiceBrakeForce, Eng.currentLocosServiceBrakeForce, 1f);
        Assert.Equal(0.5f * squad.maxWaggonsServiceBrakeForce, Eng.currentWaggonsServiceBrakeForce, 1f);
        Host.Execute("slider CompoundServiceBrake 0");
        Host.Execute("slider CompoundDynamicBrake 1");
        Assert.Equal(squad.maxDynamicBrakeEfficiency * Mathf.Abs(Eng.currentSpeed), Eng.currentDynamicBrakeForce, 0.2f);
        Assert.True(Eng.currentSpeed < v);
        Host.Execute("slider CompoundDynamicBrake 0");
        Stop();

        // Reverser back: the engine pulls the other way.
        Host.Execute("toggle Reverser off");
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 5");
        Assert.True(Eng.currentEngineForce < 0f && Eng.currentSpeed < 0f);

        // The speed text, in km/h and after the units button in mph.
        Assert.Equal(1, Eng.kmPHOrMPH);
        Assert.Equal(Mathf.Abs(Eng.currentSpeedKmPH) + " km/h", Host.Execute("get TrainDashboard SpeedText.text"));
        Host.Execute("click SpeedButton");
        Assert.Equal(2, Eng.kmPHOrMPH);
        Host.Execute("frames 1");
        Assert.Equal(Mathf.Abs(Eng.currentSpeedMPH) + " mph", Host.Execute("get TrainDashboard SpeedText.text"));
    }

    // ---- J3 rails ----

    [Fact]
    public void TrainCrossesLaneEndsAndStopsWhereNoWayGoesOn()
    {
        TrainSquad squad = Play();
        int hits = 0;
        float shownGap = -1f;
        // Where the tail axle is shown (scene position plus the stream offset) against its track
        // position, in the frame it hits the lane end.
        TrainEvents.TrainHitObstacleAction onHit = () =>
        {
            RailwayLaneController tail = squad.vechicles[squad.vechicles.Count - 1].AxleBack.Controller;
            if (hits++ == 0) shownGap = Vector3.Distance(tail.transform.position + MGStreamManager.positionOffset, tail.info.position);
        };
        TrainEvents.OnTrainHitObstacle += onHit;
        try
        {
            // Through the yard's switch (set straight) onto the next main line lane.
            Host.Execute("slider Throttle 0.5");
            RunUntil(() => TailZ(squad) > MapScene.YardSwitchZ[5] + 5f, 120f);
            Stop();
            Assert.All(squad.vechicles, v => Assert.Equal(MapScene.Lane(MapScene.MainLaneName(1)), v.AxleBack.Controller.info.spline));

            // The switch thrown to the yard behind the train: backing onto it, the last axle
            // finds no way on and the train stops dead at the lane end.
            MapScene.Switch(5, "Entry").connection.currentInternalIndex = 1;
            Host.Execute("toggle Reverser off");
            Host.Execute("slider Throttle 0.5");
            RunUntil(() => hits > 0, 60f);
            Host.Execute("frames 2");
            Assert.Equal(0f, Eng.currentSpeed, 0.01f);
            Assert.Equal(0f, Eng.InputThrottleState);
            Assert.Equal(0f, squad.vechicles[2].AxleBack.Controller.info.splinePosition, 0.01f);
            Assert.Equal(MapScene.YardSwitchZ[5], TailZ(squad), 0.01f);
            Assert.Equal(0f, shownGap, 0.001f);
        }
        finally
        {
            TrainEvents.OnTrainHitObstacle -= onHit;
        }
    }

    // ---- J4 switches ----

    [Fact]
    public void SwitchSendsTheTrainOntoTheBranchItIsSetToAndTheSignMarksIt()
    {
        TrainSquad squad = Play();
        Host.Execute("frames 2");
        RailwaySwitch entry = MapScene.Switch(5, "Entry");
        Assert.Equal(entry.connection, RailwayProbe.Instance.probeData.switches[0]);
        RailwaySwitchSign sign = RailwaySwitchSign.Instance;
        Assert.True(sign.gameObject.activeSelf);
        Assert.Equal(entry.transform.position, sign.transform.position);

        entry.connection.currentInternalIndex = 1;
        MapScene.Switch(5, "Tracks").connection.currentInternalIndex = 1;
        Host.Execute("slider Throttle 0.5");
        RunUntil(() => TailZ(squad) > MapScene.YardSwitchZ[5] + 2f * MapScene.LeadLength, 120f);
        Assert.Equal(MapScene.Lane(MapScene.YardLaneName(5, "Track2")), squad.vechicles[0].AxleFront.Controller.info.spline);
        Assert.Equal(2f * MapScene.TrackSpacing, squad.vechicles[0].AxleFront.Controller.info.position.x, 0.01f);
        // No switch ahead in the siding: the sign is hidden.
        Assert.Empty(RailwayProbe.Instance.probeData.switches);
        Assert.False(sign.gameObject.activeSelf);
    }

    // ---- J5 look-ahead ----

    [Fact]
    public void ProbeReportsTheObstacleAheadAndTheEngineBrakesToAStopBeforeIt()
    {
        TrainSquad squad = Play();
        float reported = -1f;
        RailwayEvents.ObstacleApproachingAction onApproach = (distance, offset) => reported = offset;
        RailwayEvents.OnObstacleApproaching += onApproach;
        try
        {
            Host.Execute("slider Throttle 0.4");
            RunUntil(() => reported > 0f, 400f);
            Assert.Equal(50f, reported);
            Assert.Equal(MapTrackside.ObstacleZ - HeadZ(squad), Eng.currentObstacleDistance, 2f);
            RunUntil(() => Mathf.Abs(Eng.currentSpeed) < 0.01f, 120f);
            // Stopped at the stop offset short of it, with the throttle still open.
            Assert.Equal(MapTrackside.ObstacleZ - 50f, HeadZ(squad), 0.5f);
            Host.Execute("seconds 10");
            Assert.Equal(MapTrackside.ObstacleZ - 50f, HeadZ(squad), 0.5f);
        }
        finally
        {
            RailwayEvents.OnObstacleApproaching -= onApproach;
        }
    }

    [Fact]
    public void ProbeReachingExactlyALaneEndStopsThere()
    {
        TrainSquad squad = Play();
        // From the front axle, exactly as far as its lane's end (the switch at z 400).
        RailwayLaneController.TransformInfo front = squad.GetFirstAxle.Controller.info;
        RailwayProbe.Instance.ProbeTheProbeByDistance(front, front.spline.linearSpline.Length - front.roadPosition);
        Assert.Equal(front.spline, RailwayProbe.Instance.info.spline);
        Assert.Equal(front.spline.linearSpline.Length, RailwayProbe.Instance.info.splinePosition);
    }

    [Fact]
    public void BackingTowardsABufferStopTheProbeStopsTheTrainFiveMetresShort()
    {
        TrainSquad squad = Play();
        Host.Execute("toggle Reverser off");
        Host.Execute("slider Throttle 1");
        // The probe brakes the reversing train well before the buffer, so it creeps to the stop.
        RunUntil(() => Eng.currentObstacleDistance > 0f && Eng.currentObstacleDistance - Eng.currentObstacleOffset < 16f, 60f);
        Assert.InRange(Eng.currentSpeed, -10f, -0.01f);
        float lastSpeed = 0f;
        RunUntil(() => { if (Eng.currentSpeed != 0f) lastSpeed = Eng.currentSpeed; return Eng.currentSpeed == 0f; }, 60f);
        Assert.InRange(lastSpeed, -2f, 0f);
        Host.Execute("seconds 10");
        Assert.Equal(0f, Eng.currentSpeed, 0.01f);
        Assert.Equal(RailwayObstacle.LaneEndingObstacle.GetOffset(), Eng.currentObstacleOffset);
        Assert.Equal(5f, TailZ(squad), 0.5f);
    }

    // ---- J6 signals ----

    /// <summary>Drives past signal 0 and stops with the signal between the head and the tail.</summary>
    static TrainSquad StopAcrossSignal()
    {
        TrainSquad squad = Play();
        Host.Execute("slider Throttle 0.5");
        RunUntil(() => HeadZ(squad) > MapScene.SignalZ[0] - 45f, 120f);
        Stop();
        Assert.True(HeadZ(squad) > MapScene.SignalZ[0] && TailZ(squad) < MapScene.SignalZ[0]);
        return squad;
    }

    [Fact]
    public void LeadingJointPassingASignalSetsTheSpeedLimit()
    {
        Play();
        Assert.Equal(RailwayClass.GetSpeed(SemaforState.Signal.ApproachMedium), Eng.speedLimit.CurrentSpeedLimit);
        StopAcrossSignal();
        Assert.Equal(RailwayClass.GetSpeed(SemaforState.Signal.Clear), Eng.speedLimit.CurrentSpeedLimit);
        Assert.Equal(SemaforState.Signal.Clear, GameController.Instance.currentProfile.profileData.currentSemaforSignal);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TailJointAloneCountsOnlyAfterTheReverserWasMoved(bool reverserMoved)
    {
        TrainSquad squad = StopAcrossSignal();
        Host.Execute("set Signal0:SemaforTrigger semaforStateForward.signalOpen ApproachSlow");
        if (reverserMoved)
        {
            Host.Execute("toggle Reverser off");
            Host.Execute("toggle Reverser on");
        }
        Host.Execute("slider Throttle 0.5");
        RunUntil(() => TailZ(squad) > MapScene.SignalZ[0] + 10f, 60f);
        Assert.Equal(RailwayClass.GetSpeed(reverserMoved ? SemaforState.Signal.ApproachSlow : SemaforState.Signal.Clear), Eng.speedLimit.CurrentSpeedLimit);
    }

    // ---- J7 speed-limit sign and fines ----

    [Fact]
    public void SignShowsTheLimitInTheChosenUnitsAndSpeedingIsFinedOnceAndOnTheMission()
    {
        Play();
        Assert.Equal("48", Host.Execute("get SpeedLimitUI text.text"));
        Host.Execute("call GameSettings SetMetrics 1");
        Assert.Equal("30", Host.Execute("get SpeedLimitUI text.text"));
        Host.Execute("call GameSettings SetMetrics 0");

        // A passenger mission taken from the missions panel.
        Host.Execute("click MissionsButton");
        Host.Execute("toggle MissionPasItem(Clone) on");
        Host.Execute("click SelectMissionButton");
        Host.Execute("click Yes");
        Profile profile = GameController.Instance.currentProfile;
        Assert.NotNull(profile.currentPasMission);
        // The job starts at the platform the train stands at: doors open and close first.
        Host.Execute("seconds 2");
        Host.Execute("click OpenDoorsButton");
        Host.Execute("seconds 9");
        Host.Execute("click CloseDoorsButton");
        int coins = profile.profileData.coins;

        Host.Execute("slider Throttle 1");
        RunUntil(() => Eng.currentSpeed * 3.6f > 49f, 60f);
        Host.Execute("seconds 1.1");
        int fine = GameData.Inapp(GameData.Inapps.SpeedingPenalty).coinPrice;
        Assert.Equal(coins - fine, profile.profileData.coins);
        Assert.True(profile.currentPasMission.speedLimitExcedeed);
        // Still too fast, but no second fine within 30 s.
        Host.Execute("seconds 20");
        Assert.Equal(coins - fine, profile.profileData.coins);
    }

    [Fact]
    public void StopSignalShowsStopAndFinesAreScaledByThePerk()
    {
        Play();
        Profile profile = GameController.Instance.currentProfile;
        profile.perks["Fines"] = 2;
        int coins = profile.profileData.coins;
        Host.Execute("set Signal0:SemaforTrigger semaforStateForward.signalOpen Stop");
        Host.Execute("slider Throttle 0.3");
        // Under the limit up to the signal: no fine.
        RunUntil(() => HeadZ(GameController.Instance.CurrentTrainSquad) > MapScene.SignalZ[0] - 10f, 120f);
        Assert.Equal(coins, profile.profileData.coins);
        Host.Execute("seconds 2");
        Assert.Equal("STOP", Host.Execute("get SpeedLimitUI text.text"));
        Assert.Equal(coins - (int)(GameData.Inapp(GameData.Inapps.SpeedingPenalty).coinPrice * 0.6f), profile.profileData.coins);

        // Closed, a signal shows Stop whatever its open aspect.
        Host.Execute("call Signal0:SemaforTrigger semaforStateForward.SetSignal false Clear");
        Assert.Equal("Stop", Host.Execute("get Signal0:SemaforTrigger semaforStateForward.currentLightComplete.signal"));
    }

    // ---- J8 fuel ----

    [Fact]
    public void EmptyTankStopsTheEngineAndTheEmergencyRefuelIsPaidInCoins()
    {
        TrainSquad squad = Play();
        Profile profile = GameController.Instance.currentProfile;
        PlayerDieselLoco loco = (PlayerDieselLoco)profile.playerSquad.playerRailVehicles[0];
        loco.SetCurrentFuelAmount(1f);
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 3");
        Assert.Equal(0f, loco.GetCurrentFuelAmount());
        Assert.Equal(0f, squad.maxEnginePower);
        Assert.Equal(0f, Get("TrainDashboard", "FuelSlider.fillAmount"));
        int price = Mathf.CeilToInt(loco.maxFuel / 10f) * GameData.Inapp(GameData.Inapps.EmergencyRefuel).coinPrice;
        Assert.Contains("description=\"No fuel\"", Host.Panels());
        Assert.Contains("Price=\"" + price + "\"", Host.Panels());

        // The emergency refuel is never refused (a Debet purchase): too few coins go into debt.
        profile.profileData.coins = 100;
        Host.Execute("click refuel");
        Assert.Equal(100 - price, profile.profileData.coins);
        Assert.Equal(loco.maxFuel, loco.GetCurrentFuelAmount());
        Assert.Equal(1f, Get("TrainDashboard", "FuelSlider.fillAmount"));
        Assert.Equal(((DieselLocoObject)loco.railVehicleSO).power, squad.maxEnginePower);
    }

    [Fact]
    public void GameClockBurnsFuelByThrottleStep()
    {
        Play();
        PlayerDieselLoco loco = (PlayerDieselLoco)GameController.Instance.currentProfile.playerSquad.playerRailVehicles[0];
        Host.Execute("slider Throttle 0.25");
        Host.Execute("seconds 3");
        float before = loco.GetCurrentFuelAmount();
        Host.Execute("seconds 60");
        // Step ceil(0.25 * 10) = 3 burns 10 per minute, a sixtieth each second.
        Assert.Equal(10f, before - loco.GetCurrentFuelAmount(), 0.01f);
        Assert.Equal(loco.GetCurrentFuelAmount() / loco.maxFuel, Get("TrainDashboard", "FuelSlider.fillAmount"), 0.001f);

        // Locos without a fuel component: a time change passes the squad by, with no fuel end.
        TrainSquad squad = GameController.Instance.CurrentTrainSquad;
        UnityEngine.Object.DestroyImmediate(squad.GetMainLoco.GetComponent<TrainFuel>());
        squad.RefreshWagonsList();
        Jalnovio.Singleton<GameEvents>.Instance.TimeChanged();
        Host.Execute("seconds 2");
        Assert.DoesNotContain("No fuel", Host.Panels());
    }

    // ---- J9 engine overheat ----

    [Fact]
    public void OverspeedingBurnsTheEngineAndTheQuickFixIsOfferedWhenStopped()
    {
        TrainSquad squad = Play();
        Host.Execute("click EngineOverheat");
        Assert.DoesNotContain("[ModalWindow]", Host.Panels());

        Host.Execute("slider Throttle 1");
        EngineOverheat overheat = squad.GetComponent<EngineOverheat>();
        RunUntil(() => overheat.totalDamage >= 1f, 300f);
        Host.Execute("frames 1");
        Assert.Contains("You have to stop", Host.Panels());
        Assert.Equal(0.1f, Eng.DamageEngineEfficiency, 0.001f);
        Assert.Equal(0.1f * squad.maxEnginePower, Eng.currentEnginePower, 0.1f);

        Host.Execute("click OK");
        Stop();
        int price = 100 * GameData.Inapp(GameData.Inapps.FixEnginePerPercentEmergency).coinPrice;
        Assert.Contains("Price=\"" + price + "\"", Host.Panels());
        Profile profile = GameController.Instance.currentProfile;
        int coins = profile.profileData.coins;
        Host.Execute("click fix");
        Assert.Equal(coins - price, profile.profileData.coins);
        Assert.Equal(0f, overheat.totalDamage);
        Assert.Equal(1f, Eng.DamageEngineEfficiency);
    }

    // ---- J10 brake overheat ----

    [Fact]
    public void HardServiceBrakingAtSpeedOverheatsAndWearsTheBrakes()
    {
        TrainSquad squad = Play();
        BrakesOverheat brakes = squad.GetComponent<BrakesOverheat>();
        // Braking at a standstill does not heat them.
        Host.Execute("slider CompoundServiceBrake 1");
        Host.Execute("seconds 2");
        Assert.True(brakes.brakesOverheatProgress <= 0f);
        Host.Execute("slider CompoundServiceBrake 0");

        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 50");
        Assert.Equal(0f, brakes.totalDamage);
        Stop();
        Assert.True(brakes.totalDamage > 0.1f);
        Assert.Equal(brakes.totalDamage, GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Average(v => v.GetBrakesBurnProgress), 0.001f);
        Assert.Equal(1f - 0.9f * brakes.totalDamage, Eng.DamageBrakesEfficiency, 0.001f);
        Host.Execute("slider CompoundServiceBrake 1");
        Host.Execute("seconds 1");
        Assert.Equal(squad.maxWaggonsServiceBrakeForce * Eng.DamageBrakesEfficiency, Eng.currentWaggonsServiceBrakeForce, 0.1f);
    }
}

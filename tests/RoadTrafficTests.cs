using System.Globalization;
using System.Linq;
using UnityEngine;
using Weather;
using Xunit;

/// <summary>
/// The map's roads and traffic from the start: the lane network, pooled cars and the level
/// crossing, traffic in the zone, AI cars driving (with the scheduler's thread, so those tests run
/// in real time), lights, road records and tools, weather, render helpers and the pedestrian.
/// </summary>
public class RoadTrafficTests
{
    /// <summary>Boots, plays and closes the missions panel; the zone spawns nothing when quiet.</summary>
    static void Play(bool quiet = false)
    {
        Host.Boot(StartTests.NewSaveFolder());
        Host.Execute("click PlayButton");
        if (quiet)
        {
            Host.Execute("set TownZone:MGAiSpawnZone maxCarCount 0");
        }
        Host.Execute("seconds 4");
        Host.Execute("click BackButton");
    }

    /// <summary>Runs frames until the game clock reads t (a new profile's missions panel pauses it at first).</summary>
    static void RunUntil(float t)
    {
        Host.Execute("seconds " + (t - Time.time).ToString(CultureInfo.InvariantCulture));
    }

    static MGAiLane Lane(string name)
    {
        return MapScene.Lane(name);
    }

    /// <summary>
    /// Takes a car of that model from the pool and puts it on a lane, with the calls the spawn
    /// zone makes.
    /// </summary>
    static MGAiCar Place(string model, string lane, float distance)
    {
        MGAIPoolManager pool = MGAIPoolManager.GetInstance();
        GameObject go = null;
        for (int i = pool.queue.Count; i > 0; i--)
        {
            GameObject item = pool.GetItem();
            if (go == null && item.name.StartsWith(model))
            {
                go = item;
            }
            else
            {
                pool.SetItem(item);
            }
        }
        MGAiLane l = Lane(lane);
        Vector3 position = l.linearSpline.InterpolateByDistance(distance);
        go.transform.position = position;
        go.transform.rotation = Quaternion.LookRotation(l.linearSpline.GetTangentByDistance(distance));
        MGAiCar car = go.GetComponent<MGAiCar>();
        car.CurrentLane = l;
        car.CurrentLaneDistance = distance;
        car.PreviousLaneDist = distance;
        car.SetWaypoint(position, Vector3.zero, false);
        car.SetActive(true);
        return car;
    }

    static AICar PooledCarOn(string lane)
    {
        return AICarManager.Instance.AICars.FirstOrDefault(c => c.gameObject.activeSelf && c.info.spline == Lane(lane));
    }

    // ---- jobs ----

    [Fact]
    public void LanesLoadFromIndexesAndRegisterWithZoneAndNavigation()
    {
        Play(true);
        MGAiLane merge = Lane("MillMerge");
        Assert.Equal(new[] { Lane("AvenueNorthR") }, merge.connectedLanes);
        Assert.Equal(new[] { Lane("AvenueThroughR") }, merge.primaryLanes);
        Assert.Equal(new[] { Lane("StationThroughR"), Lane("MillTurn") }, Lane("StationNorthR").connectedLanes);

        // The main line's south end (no switch connection) is marked as an obstacle.
        DisplayableInfotOnRailway end = Lane(MapScene.MainLaneName(0)).displayableInfos.Single(d => d.parent == RailwayObstacle.LaneEndingObstacle);
        Assert.Equal(0f, end.info.splinePosition);
        Assert.True(end.info.revertedSplineDirection);

        // The zone takes the loop's roadway lanes; crossing lanes (short, no roadway) and the
        // throughput-limited turn are not spawned on.
        System.Collections.Generic.List<MGAiLane> zoneLanes = (System.Collections.Generic.List<MGAiLane>)Host.Read(Host.Resolve("TownZone:MGAiSpawnZone"), "mLanes");
        Assert.Contains(Lane("AvenueSouthR"), zoneLanes);
        Assert.DoesNotContain(Lane("MarketCrossL"), zoneLanes);
        Assert.DoesNotContain(Lane("MillTurn"), zoneLanes);
    }

    [Fact]
    public void LaneGeometryAndRules()
    {
        Play(true);
        MGLinearSpline east = Lane("CrossEastE").linearSpline;
        Assert.Equal(137f, east.Length, 3);
        Assert.Equal(new Vector3(18f, 0f, 403f), east.InterpolateByDistance(5f));
        Assert.Equal(0.5f, east.DistanceToTF(68.5f), 3);
        Assert.Equal(68.5f, east.TFToDistance(0.5f), 3);
        Assert.InRange(east.GetProjectionLaneDistance(new Vector3(60f, 0f, 406f), 0.5f), 46f, 48f);
        Assert.Equal(60f / 3.6f, Lane("CrossEastE").SpeedLimit(10f), 3);

        // A crossing lane baked from its Curvy spline: tf by control point, distance by length.
        MGLinearSpline curvy = Lane("MarketCrossL").linearSpline;
        Assert.Equal(new[] { 0f, 1f }, curvy.mControlPoints.Select(p => p.tf));
        Assert.Equal(24f, curvy.Length, 3);

        // On a one-way roadway the left lane has the right lane beside it.
        Assert.True(Lane("AvenueSouthL").IsLeft);
        Assert.False(Lane("AvenueSouthR").IsLeft);
        Assert.Equal(Lane("AvenueSouthR"), Lane("AvenueSouthL").RightLane);
        Assert.Equal(Lane("AvenueSouthL"), Lane("AvenueSouthR").LeftLane);
        Assert.Equal(Lane("MillLane").End, Lane("MillLane").GetConnectedEnd(Lane("MillMerge")));
    }

    [Fact]
    public void MakeAllGeneratesSpawnPointsCrowdPointsAndTheCrossingBlocker()
    {
        Play();
        AICarManager manager = AICarManager.Instance;
        // Spawn points at the starts of the two-way street's lanes that no lane leads into.
        Assert.Equal(new[] { "Lane_CrossEastW", "Lane_CrossWestE" }, manager.spawnPoints.Select(p => p.info.spline.name));
        Assert.All(manager.spawnPoints, p => Assert.Equal(MapRoadsLaneIndex(p.info.spline), p.info.splineIndex));
        // Crowd points along the highway (6500 long, every 6500/109), none on the short street.
        Assert.Equal(108, manager.crowdPoints.Length);
        Assert.All(manager.crowdPoints, p => Assert.Equal(2, p.infos.Length));
        // A crowd point with no lane within its radius spawns nothing when its timer fires.
        AICarCrowdPoint lonely = AICarCrowdPoint.Create(new Vector3(500f, 0f, -1000f), manager.crowdPoints[0].infos.Select(i => i.spline));
        Assert.Empty(lonely.infos);
        int free = manager.availableAICars.Count;
        lonely.SpawnNow();
        Assert.Equal(free, manager.availableAICars.Count);
        // One blocker, at the crossing that has a railway junction.
        AiCarCrossroadBlocker blocker = manager.crossroadColliders.Single(c => c != null);
        Assert.Equal(new[] { MapScene.Switch(MapRoads.CrossYard, "Entry") }, blocker.switches);
        Assert.Equal(MGRoadManager.GetInstance().allRailwaySwitch.IndexOf(blocker.switches[0]), blocker.switchesInts[0]);
        Assert.True(manager.allIndexed);
        Assert.Empty(manager.spawnAvailableLanes);
    }

    static int MapRoadsLaneIndex(MGAiLane lane)
    {
        return MGRoadManager.GetInstance().allAvailableLanes.IndexOf(lane);
    }

    [Fact]
    public void PooledCarDrivesAcrossJoinsAndGoesBackToThePoolAtTheDeadEnd()
    {
        Play();
        // The crowd points switched on are those 1000 to 1500 from the player (the scene origin).
        Assert.All(AICarManager.Instance.crowdPoints, p =>
            Assert.Equal(p.transform.position.magnitude > 1000f && p.transform.position.magnitude < 1500f, p.enabled));

        AICar car = AICarManager.Instance.AICars.First(c => !c.gameObject.activeSelf);
        AICarManager.Instance.availableAICars.RemoveAll(c => c != car);
        Host.Execute("call AICarSpawnPoint SpawnNow");
        Assert.Equal(Lane("CrossEastW"), car.info.spline);
        Host.Execute("seconds 2.5");
        Assert.Equal(Lane("CrossEastX"), car.info.spline);
        Assert.Equal(car.info.position - MGStreamManager.positionOffset, car.transform.position);
        // 200 of street at 20 a second from its start: then the dead end takes it back (a crowd
        // point may take it out again at once, so each frame is watched).
        bool pooled = false;
        for (int i = 0; i < 450 && !pooled; i++)
        {
            Host.Execute("frames 1");
            pooled = !car.gameObject.activeSelf && AICarManager.Instance.availableAICars.Contains(car);
        }
        Assert.True(pooled);
        Assert.InRange(Time.time, 12.5f, 13.6f);
    }

    [Fact]
    public void PooledCarStopsAtTheLevelCrossingWhileTheTrainHoldsIt()
    {
        Play();
        // No AI train comes by at its random time, so only the player's train holds the crossing.
        Host.Execute("call TrainAiManager turnOff");
        Collider blocker = AICarManager.Instance.crossroadColliders.Single(c => c != null).GetComponent<Collider>();
        Assert.False(blocker.enabled);
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 9");
        Assert.True(blocker.enabled);

        AICar car = AICarManager.Instance.AICars[0];
        car.TurnOff();
        AICarManager.Instance.availableAICars.RemoveAll(c => c != car);
        Host.Execute("call AICarSpawnPoint SpawnNow");
        Host.Execute("seconds 4");
        Assert.Equal(0f, car.currentSpeed);
        Assert.True(car.collisionTotal);
        Assert.Equal(Lane("CrossEastW"), car.info.spline);

        // The train leaves the junction behind: the crossing opens and the car drives on.
        Host.Execute("seconds 20");
        Assert.False(blocker.enabled);
        Assert.Equal(Lane("CrossEastE"), car.info.spline);
    }

    [Fact]
    public void ZoneSpawnsWhereTheCameraCannotSeeAndReturnsFarCarsToThePool()
    {
        Host.Boot(StartTests.NewSaveFolder());
        Host.Execute("click PlayButton");
        Host.Execute("seconds 0.6");
        MGAiCar[] cars = Object.FindObjectsOfType<MGAiCar>();
        Assert.NotEmpty(cars);
        Transform cam = Camera.main.transform;
        // The cars are in track space, where the camera is at its scene position plus the offset.
        Vector3 camPos = cam.position + MGStreamManager.positionOffset;
        Assert.All(cars, c =>
        {
            Vector3 to = c.transform.position - camPos;
            bool inView = Vector2.Angle(new Vector2(cam.forward.x, cam.forward.z), new Vector2(to.x, to.z)) <= 80f;
            // In view only where the warehouse hides it.
            Assert.True(!inView || Physics.Raycast(camPos, to + 3f * Vector3.up, to.magnitude, 1 << MapRoads.BuildingLayer), c.transform.position.ToString());
            Assert.True(Vector2.Distance(new Vector2(camPos.x, camPos.z), new Vector2(c.transform.position.x, c.transform.position.z)) > 15f);
        });
        Host.Execute("seconds 4");
        Host.Execute("click BackButton");
        Host.Execute("seconds 1");
        cars = Object.FindObjectsOfType<MGAiCar>();
        Assert.InRange(cars.Length, 6, 10);
        Assert.Equal(cars.Length.ToString(), Host.Execute("get MGAiScheduler debugCarCount"));
        Assert.Equal(16 - cars.Length, MGAIPoolManager.GetInstance().queue.Count);

        // The camera leaves the zone: cars far out of sight go back to the pool.
        Host.Execute("set \"Main Camera:UnityEngine.Transform\" position 3000,6,0");
        Host.Execute("seconds 1");
        Assert.Equal(16, MGAIPoolManager.GetInstance().queue.Count);
        Assert.All(cars, c => Assert.False(c.gameObject.activeSelf));
        Assert.Equal("0", Host.Execute("get MGAiScheduler debugCarCount"));

        // The train leaves the town (the camera stays near the scene origin, the offset moves on):
        // the zone switches off with its cars back in the pool, and on again when it is back.
        Host.Execute("set \"Main Camera:UnityEngine.Transform\" position 0,6,-25");
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 120");
        Assert.True(MGStreamManager.positionOffset.z > 2500f);
        Assert.Equal("False", Host.Execute("get TownZone:MGAiSpawnZone mIsActive"));
        Assert.Equal("0", Host.Execute("get TownZone:MGAiSpawnZone mSpawnedVehicles.Count"));
        Assert.Equal(16, MGAIPoolManager.GetInstance().queue.Count);
        Host.Execute("set NewTrainTeleport RespPosition 0,0,290");
        Host.Execute("call NewTrainTeleport teleport");
        Host.Execute("seconds 1");
        Assert.Equal("True", Host.Execute("get TownZone:MGAiSpawnZone mIsActive"));
    }

    [Fact]
    public void ZoneReturnsAnOlderFarCarWhileTheFourNewestStay()
    {
        Play(true);
        System.Collections.Generic.List<GameObject> spawned = (System.Collections.Generic.List<GameObject>)Host.Read(Host.Resolve("TownZone:MGAiSpawnZone"), "mSpawnedVehicles");
        // The oldest on Depot Road, behind the camera and over 350 away; four newer ones near it.
        MGAiCar far = Place("Van", "DepotRoadR", 30f);
        spawned.Add(far.gameObject);
        foreach (float d in new[] { 100f, 120f, 140f, 160f })
        {
            spawned.Add(Place("Sedan", "AvenueNorthR", d).gameObject);
        }
        Host.Execute("seconds 1");
        Assert.False(far.gameObject.activeSelf);
        Assert.Equal(4, spawned.Count);
        Assert.Contains(far.gameObject, MGAIPoolManager.GetInstance().queue);
    }

    [Fact]
    public void CarFollowsWaypointsAndTakesTheConnectedLaneAtTheEnd()
    {
        Play(true);
        MGAiLane north = Lane("AvenueNorthR");
        MGAiCar car = Place("Van", "AvenueNorthR", north.linearSpline.Length - 10f);
        Host.RunRealtime(4f);
        Assert.Contains(car.CurrentLane, new[] { Lane("MarketEastR"), Lane("MarketCrossR") });
        Assert.Contains(car, car.CurrentLane.CarsOnLane);
        Assert.DoesNotContain(car, north.CarsOnLane);
        // It drove round the corner onto Market Street, westward.
        Assert.InRange(car.transform.position.z, MapRoads.NorthZ, MapRoads.NorthZ + 3f);
        Assert.True(car.GetForward().x < -0.9f);

        // A sedan coming up at the limit (its top speed forced above it) behind a standing van
        // stops more than a car length (4.2) behind it, centre to centre.
        MGAiCar van = Place("Van", "AvenueSouthR", 260f);
        van.GetComponent<MGKinematicCarController>().maxSpeedForward = 0f;
        foreach (GameObject item in MGAIPoolManager.GetInstance().queue)
        {
            item.GetComponent<MGAiCar>().lowestMaxSpeed = 19f;
            item.GetComponent<MGAiCar>().highestMaxSpeed = 20f;
        }
        MGAiCar sedan = Place("Sedan", "AvenueSouthR", 190f);
        for (int i = 0; i < 20; i++)
        {
            Host.RunRealtime(0.5f);
            Assert.True(van.transform.position.z - sedan.transform.position.z > 4.2f);
        }
        Assert.InRange(van.transform.position.z - sedan.transform.position.z, 4.2f, 10f);
    }

    [Fact]
    public void CarWithoutALaneBrakesAndACarFarFromItsWaypointIsSwitchedOff()
    {
        Play(true);
        // A car left with no lane brakes; the scheduler's thread goes on driving the others.
        MGAiCar lost = Place("Van", "AvenueSouthR", 100f);
        lost.CurrentLane = null;
        MGAiCar car = Place("Sedan", "AvenueSouthR", 30f);
        Host.RunRealtime(1f);
        Assert.True(car.CurrentLaneDistance > 31f);
        // A car 300 from its waypoint has lost its path: it leaves its lane and the scheduler.
        car.transform.position += new Vector3(0f, 0f, 300f);
        Host.RunRealtime(0.5f);
        Assert.False(car.IsActive || car.gameObject.activeSelf);
        Assert.DoesNotContain(car, Lane("AvenueSouthR").CarsOnLane);
        Assert.Equal("1", Host.Execute("get MGAiScheduler debugCarCount"));
    }

    [Fact]
    public void FasterCarOvertakesASlowTractorOnTheOneWayAvenue()
    {
        Play(true);
        MGAiCar tractor = Place("Tractor", "AvenueSouthR", 60f);
        MGAiCar sedan = Place("Sedan", "AvenueSouthR", 30f);
        bool overtook = false;
        for (int i = 0; i < 10 && !overtook; i++)
        {
            Host.RunRealtime(1f);
            overtook = sedan.IsOvertaking;
        }
        Assert.True(overtook);
        // It keeps to the tractor's speed until the tractor is out of its path, then passes.
        for (int i = 0; i < 10 && sedan.GetPosition().z < tractor.GetPosition().z; i++)
        {
            Host.RunRealtime(1f);
        }
        // Past the tractor, on the left.
        Assert.True(sedan.GetPosition().z > tractor.GetPosition().z);
        Assert.True(sedan.transform.position.x < MapRoads.EastX);
    }

    [Fact]
    public void MergingCarGivesWayToTheAvenueAndGoesOnceItIsClear()
    {
        Play(true);
        Place("Van", "AvenueThroughR", 6f);
        MGAiCar merging = Place("Sedan", "MillMerge", 0.5f);
        Host.RunRealtime(1f);
        Assert.True(Lane("AvenueThroughR").IsCarOnCrossroad);
        Assert.True(merging.IsWaiting());
        Assert.InRange(merging.CurrentLaneDistance, 0f, 2f);
        Host.RunRealtime(5f);
        Assert.False(merging.IsWaiting());
        Assert.True(merging.CurrentLane != Lane("MillMerge") || merging.CurrentLaneDistance > 10f);
    }

    [Fact]
    public void LightsCycleAndHoldCarsOnRed()
    {
        Play(true);
        MGLights road = (MGLights)Host.Resolve("RoadLightEast:MGLights");
        MGLights rail = (MGLights)Host.Resolve("RailLightSouth:MGLights");
        Assert.True(road.isGreen && !rail.isGreen);
        RunUntil(20.5f);
        // At 20 s the street's group changes: its lanes lock at once, yellow for 3 s.
        Assert.True(Lane("MarketCrossL").LockedByLights);
        Assert.True(road.yellowObjects[0].activeSelf && !road.greenObjects[0].activeSelf);
        Host.Execute("seconds 3");
        Assert.True(road.redObjects[0].activeSelf && !road.isGreen);
        Assert.True(rail.greenObjects[0].activeSelf && rail.isGreen);

        MGAiCar car = Place("Sedan", "MarketEastR", 2f);
        Host.RunRealtime(4f);
        Assert.True(car.IsWaiting());
        Assert.Equal(Lane("MarketCrossR"), car.CurrentLane);
        Assert.InRange(car.transform.position.x, 9f, 12.5f);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void TrainCrossingMarketStreetOnRedIsReported(bool emptySlots)
    {
        Play(true);
        MGAiCrossing crossing = (MGAiCrossing)Host.Resolve("MarketCrossing:MGAiCrossing");
        if (emptySlots)
        {
            // An empty slot in each light group, which Start tolerates, is skipped.
            foreach (MGAiCrossing.TrafficLightGroup group in crossing.trafficLightQueue)
            {
                group.lights = new MGLights[] { null }.Concat(group.lights).ToArray();
            }
        }
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 16");
        Assert.True(MGStreamManager.positionOffset.z > MapRoads.NorthZ + 10f);
        // It entered while the railway's lights were red and has left the crossing.
        Assert.Equal("True", Host.Execute("get MarketCrossing:MGAiCrossing mEnteredOnRed"));
        Assert.Equal("False", Host.Execute("get MarketCrossing:MGAiCrossing mContainsTruck"));
        Assert.False(((MGLights)Host.Resolve("RailLightSouth:MGLights")).isGreen);
        RunUntil(23.5f);
        Assert.True(((MGLights)Host.Resolve("RailLightSouth:MGLights")).isGreen);
    }

    [Fact]
    public void CarBrakesBehindAWaitingCarWithSoundAndItsOwnColour()
    {
        Play(true);
        Host.Execute("set MarketCrossing:MGAiCrossing trafficLightQueue[0].lightChangeTime 0");
        // The street stays red while the queue forms.
        Host.Execute("set MarketCrossing:MGAiCrossing trafficLightQueue[1].lightChangeTime 30");
        Host.Execute("seconds 4");
        MGAiCar first = Place("Sedan", "MarketEastR", 2f);
        MGAiCar near = Place("Van", "StationNorthR", 30f);
        Host.RunRealtime(4f);
        Assert.True(first.IsWaiting());
        // Near the camera the engine sound plays, louder with speed.
        AudioSource sound = near.GetComponentInChildren<AudioSource>();
        Assert.True(sound.enabled && sound.isPlaying);
        Assert.True(near.Speed > 1f);
        Assert.InRange(sound.volume, 0.51f, 1f);
        // A van coming round from the Avenue sees it and stops behind it, more than a car length
        // (4.2) away centre to centre; then a sedan stops behind the standing van.
        MGAiLane north = Lane("AvenueNorthR");
        MGAiCar second = Place("Van", "AvenueNorthR", north.linearSpline.Length - 10f);
        Host.RunRealtime(5f);
        Assert.Equal(1f, second.GetComponent<MGKinematicCarController>().brake);
        Assert.InRange(Vector3.Distance(first.transform.position, second.transform.position), 4.5f, 8f);
        MGAiCar third = Place("Sedan", "AvenueNorthR", north.linearSpline.Length - 10f);
        Host.RunRealtime(5f);
        Assert.InRange(Vector3.Distance(second.transform.position, third.transform.position), 4.5f, 8f);
        Assert.NotEqual(first.GetComponentInChildren<MeshRenderer>().material.color, second.GetComponentInChildren<MeshRenderer>().material.color);
    }

    [Fact]
    public void IndicatorBlinksForALaneChangeOnlyNearTheCamera()
    {
        Play(true);
        MGAiCar car = Place("Sedan", "StationSouthR", 120f);
        car.IsOvertaking = true;
        Host.Execute("frames 5");
        // Kinematic (far from the camera by its settings): the indicator is switched off.
        Assert.False(car.leftIndicators.activeSelf);
        car.physicsActivationDistance = 1000f;
        car.IsOvertaking = false;
        car.IsOvertaking = true;
        Host.Execute("frames 5");
        Assert.True(car.physicsOn);
        Assert.True(car.leftIndicators.activeSelf && !car.rightIndicators.activeSelf);
        Host.Execute("seconds 1.1");
        Assert.False(car.leftIndicators.activeSelf);
        Host.Execute("seconds 1");
        // A lane change's blinking stops after 2 s.
        Assert.False(car.leftIndicators.activeSelf);
        Assert.Null(Host.Read(car, "currentIndicators"));
    }

    [Fact]
    public void ClusteringAndPathSimplificationRunOnTheMapData()
    {
        Play(true);
        // Crowd points are 59.6 apart: merged above that, each alone below.
        Assert.Equal("108", Host.Execute("call RoadTools TreeMerge 60"));
        Assert.Equal(108, Host.Execute("call RoadTools TreeMerge 50").Split(' ').Length);
        Assert.Equal("108", Host.Execute("call RoadTools Dbscan 60 2 0"));
        Assert.Equal("", Host.Execute("call RoadTools Dbscan 50 2 0"));
        Assert.Equal("108", Host.Execute("call RoadTools Dbscan 50 2 5"));
        // The chain's two ends (noise at first, then reached from a core point) join as border points.
        Assert.Equal("108", Host.Execute("call RoadTools Dbscan 60 3 5"));
        // The Avenue runs straight, then turns onto Market Street: kept are its start, the start
        // of the bend and the last point before its end.
        Assert.Equal("(42,134) (42,324) (27.1,341.7)", Host.Execute("call RoadTools Simplify AvenueNorthR"));
    }

    [Fact]
    public void RoadRecordsAndDesignTimeToolsDoWhatTheirCodeSays()
    {
        Play(true);
        MGRoadManager manager = MGRoadManager.GetInstance();
        Assert.Equal(new[] { "0_340", "-30_115", "40_115", "2_405" }, manager.GetCrossRoads().Select(c => c.GetId()));
        // Crossroads at x 12, z 3 and at x 1, z 23 get ids of their own.
        Transform a = new GameObject("CrossroadA").AddComponent<MGCrossRoad>().transform;
        Transform b = new GameObject("CrossroadB").AddComponent<MGCrossRoad>().transform;
        a.position = new Vector3(12f, 0f, 3f);
        b.position = new Vector3(1f, 0f, 23f);
        Assert.NotEqual(a.GetComponent<MGCrossRoad>().GetId(), b.GetComponent<MGCrossRoad>().GetId());
        MGRoad avenue = manager.roads[0];
        Assert.True(manager.HasHash(avenue.roadHash));
        avenue.SetPoints();
        Assert.Equal(3, avenue.GetPoints().Count);
        // A copy of the road's spline moved 2 to its right.
        FluffyUnderware.Curvy.CurvySpline right = MGAiRoad.CreateDisplacedSpline(avenue.spline, 2f, "AvenueRight");
        Assert.Equal(avenue.GetPoints().Select(p => p + new Vector3(2f, 0f, 0f)), right.ControlPoints.Select(c => c.position));
        MGCrossRoadPoints signs = (MGCrossRoadPoints)Host.Resolve("MarketSigns:MGCrossRoadPoints");
        Assert.Equal(2, signs.inPoints.Length);
        Assert.Equal(2, signs.outPoints.Length);
        MGTerrainLine left = manager.presetSettings.leftTerrain[0];
        Assert.Same(left.curve, manager.presetSettings.rightTerrain[0].curve);

        MGAiRoad road = Lane("CrossEastE").parentRoadway.parentRoad;
        road.prefName = "road_double_1";
        road.SetRoadWidthType();
        Assert.Equal(MGAiRoad.roadWidthType.doubleA, road.widthType);
        road.prefName = "rail_single";
        road.SetRoadWidthType();
        Assert.True(road.checkIfIsRailway());
        road.prefName = "single_double";
        road.SetRoadWidthType();
        Assert.Equal(MGAiRoad.roadWidthType.undefined, road.widthType);

        Host.Execute("call RailwayTools:RailwayManager BakeCrossroadLanesDirections");
        Assert.Equal(MGAiLane.CrossroadDirection.left, Lane("MillTurn").crossroadDirection);
        Assert.Equal(MGAiLane.CrossroadDirection.straight, Lane("StationThroughL").crossroadDirection);
        Host.Execute("call RailwayTools:RailwayManager GatherRoadsAndCrossRoads");
        Assert.Equal(manager.aiCrossroadFolder.childCount, ((RailwayManager)Host.Resolve("RailwayTools:RailwayManager")).crossroadObjects.Count);
        Host.Execute("call RailwayTools:RailwayManager AllSwitchesToRight");
        Assert.Equal(1, MapScene.Switch(0, "Entry").connection.currentInternalIndex);
        Host.Execute("call RailwayTools:RailwayManager ConnectConnectedLanes");
        Assert.Equal(new[] { Lane(MapScene.MainLaneName(1)), Lane(MapScene.YardLaneName(MapRoads.CrossYard, "Lead")) }, Lane(MapScene.MainLaneName(0)).connectedLanes);
        Assert.Equal(new[] { Lane("StationThroughR"), Lane("MillTurn") }, Lane("StationNorthR").connectedLanes);
        // Clearing the crossroads destroys a lane's spline kept on a separate child object.
        Host.Execute("call RailwayTools:RailwayManager ClearCrossroads");
        Assert.Equal(0, Lane("MarketCrossL").transform.childCount);
    }

    [Fact]
    public void WeatherDrawsTheNextEffectByWeightedTransitions()
    {
        Play(true);
        WeatherSource source = (WeatherSource)Host.Resolve("Weather:WeatherSource");
        Assert.Equal(new[] { 0.5f, 0.25f, 0.25f }, source.weather[0].transition.Select(t => t.chance));
        Random.InitState(1);
        for (int i = 0; i < 20; i++)
        {
            string from = ((WeatherCycle)Host.Resolve("Weather:WeatherCycle")).current.name;
            string to = Host.Execute("call Weather:WeatherCycle Next");
            WeatherSource.AvailableWeather entry = source.weather.First(w => w.effect.name == from);
            // Only a listed effect follows, or (fog's missing one drawn) any effect there is.
            Assert.True(entry.transition.Any(t => t.effect != null && t.effect.name == to) || from == "Fog", from + " -> " + to);
            // Rain and storm do not follow themselves.
            Assert.False(to == from && (from == "Rain" || from == "Storm"));
        }
    }

    [Fact]
    public void RainMaskTakesTheFirstSupportedFormatAndDecalToolsFlipTheMesh()
    {
        Host.Boot(StartTests.NewSaveFolder());
        SystemInfo.unsupportedRenderTextureFormats.AddRange(new[] { RenderTextureFormat.RHalf, RenderTextureFormat.RGB565 });
        Host.Execute("click PlayButton");
        Assert.Equal(RenderTextureFormat.R8, ((Camera)Host.Resolve("RainMaskCamera:Camera")).targetTexture.format);

        Mesh mesh = ((MeshFilter)Host.Resolve("RoadDecal:MeshFilter")).sharedMesh;
        Host.Execute("call RoadDecal SendMessage RevertNormals");
        Assert.All(mesh.normals, n => Assert.Equal(Vector3.down, n));
        Host.Execute("call RoadDecal SendMessage RevertTriangles");
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2 }, mesh.triangles);
    }

    [Fact]
    public void PedestrianWalksToTheBusStopAndStops()
    {
        Play(true);
        Transform walker = ((Component)Host.Resolve("Pedestrian:AICharacterControl")).transform;
        Transform stop = ((GameObject)Host.Resolve("BusStop")).transform;
        Host.Execute("seconds 30");
        Assert.InRange(Vector3.Distance(walker.position, stop.position), 0.9f, 1.1f);
        Assert.True(Vector3.Angle(walker.forward, stop.position - walker.position) < 1f);
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void PathOfTwoOrThreePointsNoLongerThrowsAndBendsAreKept()
    {
        MGPath two = new MGPath(new[] { Vector3.zero, Vector3.forward }, 1, 5f);
        two.Generate();
        Assert.Empty(two.GetData());
        MGPath three = new MGPath(new[] { Vector3.zero, new Vector3(0f, 0f, 20f), new Vector3(20f, 0f, 20f) }, 1, 5f);
        three.Generate();
        Assert.Equal(new[] { Vector3.zero, new Vector3(0f, 0f, 20f) }, three.GetData().Select(d => d.position));
        MGPath bend = new MGPath(new[] { new Vector3(0, 0, 0), new Vector3(20, 0, 0), new Vector3(40, 0, 0), new Vector3(40, 0, 20), new Vector3(40, 0, 40), new Vector3(40, 0, 60) }, 1, 5f);
        bend.Generate();
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(40, 0, 0), new Vector3(40, 0, 40) }, bend.GetData().Select(d => d.position));
    }

    [Fact]
    public void DuplicateSchedulerKeepsTheRunningOneAndResetStopsItsThread()
    {
        Play(true);
        MGAiCar car = Place("Sedan", "AvenueSouthR", 30f);
        new GameObject("Duplicate").AddComponent<MGAiScheduler>();
        Host.Execute("frames 2");
        Assert.Null(GameObject.Find("Duplicate"));
        Host.RunRealtime(1f);
        // The cars are still driven: the instance was kept.
        Assert.True(car.CurrentLaneDistance > 31f);
        Assert.Equal("1", Host.Execute("get MGAiScheduler debugCarCount"));

        System.Threading.Thread thread = (System.Threading.Thread)Host.Read(Host.Resolve("MGAiScheduler"), "mAiThread");
        Host.Boot(StartTests.NewSaveFolder());
        Assert.True(thread.Join(1000));
    }

    [Fact]
    public void LeftLaneTakesOnlyCarsFastEnoughInMetresPerSecond()
    {
        Play();
        Host.Execute("seconds 2");
        // The cars have driven; sent back to the pool, they may come out on a left lane only
        // when faster than 90% of 50 km/h (12.5 m/s): never a tractor (5 m/s), nor a car that
        // has not driven yet (top speed 0).
        Host.Execute("set \"Main Camera:UnityEngine.Transform\" position 3000,6,0");
        Host.Execute("seconds 1");
        System.Collections.Generic.List<MGAiLane> zoneLanes = (System.Collections.Generic.List<MGAiLane>)Host.Read(Host.Resolve("TownZone:MGAiSpawnZone"), "mLanes");
        zoneLanes.RemoveAll(l => l != Lane("AvenueSouthL"));
        Host.Execute("set \"Main Camera:UnityEngine.Transform\" position 0,6,-25");
        Host.Execute("seconds 2");
        System.Collections.Generic.List<GameObject> spawned = (System.Collections.Generic.List<GameObject>)Host.Read(Host.Resolve("TownZone:MGAiSpawnZone"), "mSpawnedVehicles");
        Assert.NotEmpty(spawned);
        Assert.All(spawned, go => Assert.True(go.GetComponent<MGAiCar>().GetMaxSpeed() >= 0.9f * MapRoads.TownSpeedLimit / 3.6f, go.name));
    }

    [Fact]
    public void DeadlockedLanesLetOneCarThroughAndTheMillTurnTakesOneCarAtATime()
    {
        Play(true);
        MGAiLane through = Lane("AvenueThroughR");
        MGAiLane merge = Lane("MillMerge");
        through.primaryLanes.Add(merge);
        through.AccessLength = 0.05f;
        merge.AccessLength = 0.05f;
        through.ManagedUpdate(7f);
        // The merge yields to the Avenue and the Avenue to the merge: the merge lane, whose
        // primary closes the loop, gets the one-car bypass.
        Assert.Equal("True", Host.Execute("get Lane_MillMerge:MGAiLane mBypassLock"));
        Assert.Equal("False", Host.Execute("get Lane_AvenueThroughR:MGAiLane mBypassLock"));
        through.primaryLanes.Remove(merge);
        through.AccessLength = 1f;
        merge.AccessLength = 1f;

        // Four cars down Station Road's right lane while the fork's choice alternates each second:
        // one turns into Mill Lane, the others go on, as the turn takes a car every 8 s.
        MGAiCar[] cars = new[] { 190f, 175f, 160f, 145f }.Select((d, i) => Place(new[] { "Sedan", "Van", "Van", "Sedan" }[i], "StationNorthR", d)).ToArray();
        System.Collections.Generic.HashSet<MGAiCar> turned = new System.Collections.Generic.HashSet<MGAiCar>();
        for (int i = 0; i < 14; i++)
        {
            Host.RunRealtime(0.5f);
            turned.UnionWith(cars.Where(c => c.CurrentLane == Lane("MillTurn") || c.CurrentLane == Lane("MillLane")));
        }
        Assert.Single(turned);
        Assert.All(cars.Where(c => !turned.Contains(c)), c => Assert.Contains(c.CurrentLane, new[] { Lane("StationThroughR"), Lane("StationSouthR"), Lane("StationSouthL") }));
    }
}

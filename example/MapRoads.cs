// The map's roads and traffic, built in code as the Unity scene would hold them (called from
// MapScene.Build): a town loop of one-way two-lane streets around the south end of the railway
// with a junction, a fork and a level crossing with traffic lights, traffic in a spawn zone
// (MGAiCar family), and a street across the railway at a junction with a level-crossing blocker
// for the pooled cars (AICar family).
//
// Object names for commands:
//   lanes            Lane_<name> (MapScene.Lane(name)); names below, "L"/"R" = left/right lane:
//                    AvenueSouthL/R, AvenueThroughL/R, AvenueNorthL/R, MarketEastL/R,
//                    MarketCrossL/R, MarketWestL/R, StationNorthL/R, StationThroughL/R,
//                    StationSouthL/R, DepotRoadL/R, MillTurn, MillLane, MillMerge,
//                    CrossEastW, CrossEastX, CrossEastE, CrossWestE, CrossWestX, CrossWestW
//   crossings        MarketCrossing (lights), MillFork, MillJunction, LevelCrossing (blocker)
//   lights           RoadLightEast (group 0), RailLightSouth, RailLightNorth (group 1)
//   traffic          MGAiScheduler, TownZone (MGAiSpawnZone), TownTraffic (MGAIPoolManager),
//                    AICarManager (pooled cars, spawn and crowd points, CollidersFolder)
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the roads in track space. Lanes, crossings, lights, the spawn zone and the MGAiCar
/// traffic sit at the scene root (they work in track coordinates: the player's position is
/// MGStreamManager.positionOffset); the pooled AICar traffic sits under MovableObjects, as its
/// code converts with the offset.
/// </summary>
public static class MapRoads
{
    /// <summary>Layers: MGAiCar bodies, crossing blockers, road ground, buildings, AICar bodies.</summary>
    public const int AiCarLayer = 20;
    public const int BlockerLayer = 21;
    public const int GroundLayer = 22;
    public const int BuildingLayer = 23;
    public const int TrafficLayer = 25;

    /// <summary>The town loop's centre lines: east, west sides (x), north, south sides (z).</summary>
    public const float EastX = 40f;
    public const float WestX = -30f;
    public const float NorthZ = 340f;
    public const float SouthZ = -280f;
    /// <summary>Corner radius of the centre line, and the half distance between the two lanes.</summary>
    public const float CornerRadius = 16f;
    public const float HalfLane = 2f;
    /// <summary>Mill Lane (z), the one-lane shortcut between the right lanes of Station Road and the Avenue, and its turn radius.</summary>
    public const float MillZ = 110f;
    public const float TurnRadius = 19f;
    /// <summary>Cross Street (AICar traffic) crosses the railway at the switch of the terminal at z 400.</summary>
    public const float CrossZ = 405f;
    public const int CrossYard = 5;

    /// <summary>Speed limit of the town streets (km/h).</summary>
    public const float TownSpeedLimit = 50f;
    public const float CrossSpeedLimit = 60f;

    /// <summary>The traffic lights at Market Street: seconds each group stays green.</summary>
    public const float RoadGreenTime = 20f;
    public const float RailGreenTime = 10f;

    public static void Build()
    {
        new Builder().Build();
    }

    class Builder
    {
        MGRoadManager manager;
        List<MGAiLane> lanes;
        readonly List<MGAiLane> newLanes = new List<MGAiLane>();
        readonly List<GameObject> inactive = new List<GameObject>();
        Transform roadsFolder;
        Transform crossingsFolder;

        public void Build()
        {
            // An engine reset forgets the last scene's zones without their OnDestroy, which would
            // have emptied this list.
            MGAiSpawnZone.spawnZones.Clear();

            manager = MGRoadManager.GetInstance();
            lanes = manager.allAvailableLanes;
            roadsFolder = manager.aiRoadsFolder;
            crossingsFolder = manager.aiCrossroadFolder;

            BuildTraffic();
            BuildTown();
            BuildCrossStreet();

            // The lanes come in as a baked scene holds them: indexes turned into references
            // (MGRoadManager.Awake has done this for the lanes before), then awake.
            foreach (MGAiLane lane in newLanes)
            {
                lane.IndexesToReferences();
            }
            foreach (GameObject go in inactive)
            {
                go.SetActive(true);
            }

            BuildGroundAndBuildings();
            BuildPooledTraffic();
            MapRoadExtras.Build();
        }

        // ---- MGAiCar traffic: scheduler, zone, pool ----

        void BuildTraffic()
        {
            new GameObject("MGAiScheduler").AddComponent<MGAiScheduler>();
            new GameObject("MGAiSpawnZoneManager").AddComponent<MGAiSpawnZoneManager>();

            // The zone takes the loop's lanes; the camera (0, 6, -25 in the scene, plus the offset in
            // track space) is inside its boundary while the train is in the town, so it spawns where
            // the camera cannot see and despawns far cars.
            GameObject zoneGO = new GameObject("TownZone");
            zoneGO.transform.position = new Vector3(5f, 0f, 30f);
            MGAiSpawnZone zone = zoneGO.AddComponent<MGAiSpawnZone>();
            zone.boundarySize = new Vector2(400f, 800f);
            zone.spawnSize = new Vector2(200f, 700f);
            zone.despawnDistance = 350f;
            zone.collisionCheckLayers = 1 << AiCarLayer;
            zone.occlusionCheckLayers = 1 << BuildingLayer;
            zone.groundLayers = 1 << GroundLayer;

            GameObject poolGO = new GameObject("TownTraffic");
            poolGO.SetActive(false);
            MGAIPoolManager pool = poolGO.AddComponent<MGAIPoolManager>();
            pool.copiesOfEachPrefab = 4;
            pool.carPrefabs = new List<GameObject>
            {
                MapRoadPrefabs.Car("Sedan", 14f, 10f, 20f, false),
                MapRoadPrefabs.Car("Van", 12f, 8f, 16f, false),
                MapRoadPrefabs.Car("Truck", 11f, 8f, 14f, true),
                MapRoadPrefabs.Car("Tractor", 5f, 4f, 5f, false),
            };
            poolGO.SetActive(true);
        }

        // ---- the town loop ----

        /// <summary>
        /// The loop runs anticlockwise seen from above: north on the Avenue (east side), west on
        /// Market Street over the railway, south on Station Road, east on Depot Road. Each side is
        /// a one-way roadway of two lanes; a lane runs from the end of the last corner to the end
        /// of its own corner. Cars keep right (MGAiCar leaves the left lane when not overtaking),
        /// so Mill Lane leaves Station Road from its right lane and joins the Avenue's.
        /// </summary>
        void BuildTown()
        {
            float r = CornerRadius;
            List<Vector3> avenueSouth = Line(new Vector3(EastX, 0f, SouthZ + r), new Vector3(EastX, 0f, MillZ - 5f));
            List<Vector3> avenueThrough = Line(new Vector3(EastX, 0f, MillZ - 5f), new Vector3(EastX, 0f, MillZ + TurnRadius + 5f));
            List<Vector3> avenueNorth = Join(Line(new Vector3(EastX, 0f, MillZ + TurnRadius + 5f), new Vector3(EastX, 0f, NorthZ - r)),
                Arc(new Vector3(EastX - r, 0f, NorthZ - r), r, 0f, 90f));
            List<Vector3> marketEast = Line(new Vector3(EastX - r, 0f, NorthZ), new Vector3(12f, 0f, NorthZ));
            List<Vector3> marketWest = Join(Line(new Vector3(-12f, 0f, NorthZ), new Vector3(WestX + r, 0f, NorthZ)),
                Arc(new Vector3(WestX + r, 0f, NorthZ - r), r, 90f, 180f));
            List<Vector3> stationNorth = Line(new Vector3(WestX, 0f, NorthZ - r), new Vector3(WestX, 0f, MillZ + TurnRadius));
            List<Vector3> stationThrough = Line(new Vector3(WestX, 0f, MillZ + TurnRadius), new Vector3(WestX, 0f, MillZ - 5f));
            List<Vector3> stationSouth = Join(Line(new Vector3(WestX, 0f, MillZ - 5f), new Vector3(WestX, 0f, SouthZ + r)),
                Arc(new Vector3(WestX + r, 0f, SouthZ + r), r, 180f, 270f));
            List<Vector3> depotRoad = Join(Line(new Vector3(WestX + r, 0f, SouthZ), new Vector3(EastX - r, 0f, SouthZ)),
                Arc(new Vector3(EastX - r, 0f, SouthZ + r), r, 270f, 360f));

            MGAiLane[] aSouth = TwoLanes(OneWay("Road_AvenueSouth"), "AvenueSouth", avenueSouth);
            MGAiLane[] aNorth = TwoLanes(OneWay("Road_AvenueNorth"), "AvenueNorth", avenueNorth);
            MGAiLane[] mEast = TwoLanes(OneWay("Road_MarketEast"), "MarketEast", marketEast);
            MGAiLane[] mWest = TwoLanes(OneWay("Road_MarketWest"), "MarketWest", marketWest);
            MGAiLane[] sNorth = TwoLanes(OneWay("Road_StationNorth"), "StationNorth", stationNorth);
            MGAiLane[] sSouth = TwoLanes(OneWay("Road_StationSouth"), "StationSouth", stationSouth);
            MGAiLane[] depot = TwoLanes(OneWay("Road_DepotRoad"), "DepotRoad", depotRoad);

            // Market Street crosses the railway between lights; its lanes there come from Curvy
            // splines, as the lanes of a baked crossing do.
            MGAiCrossing market = Crossing("MarketCrossing", new Vector3(0f, 0f, NorthZ));
            MGAiLane[] mCross =
            {
                CurvyLane(market.transform, "MarketCrossL", new Vector3(12f, 0f, NorthZ - HalfLane), new Vector3(-12f, 0f, NorthZ - HalfLane)),
                CurvyLane(market.transform, "MarketCrossR", new Vector3(12f, 0f, NorthZ + HalfLane), new Vector3(-12f, 0f, NorthZ + HalfLane)),
            };
            BuildLights(market, mCross);

            // The fork: straight on down Station Road, or (right lane only) left into Mill Lane, a
            // turn that takes one car at a time.
            MGAiCrossing fork = Crossing("MillFork", new Vector3(WestX, 0f, MillZ + 5f));
            MGAiLane[] sThrough =
            {
                CrossingLane(fork.transform, "StationThroughL", Offset(stationThrough, HalfLane)),
                CrossingLane(fork.transform, "StationThroughR", Offset(stationThrough, -HalfLane)),
            };
            float turnX = WestX - HalfLane;
            MGAiLane millTurn = CrossingLane(fork.transform, "MillTurn", Arc(new Vector3(turnX + TurnRadius, 0f, MillZ + TurnRadius), TurnRadius, 180f, 270f));
            millTurn.hasThroughputLimit = true;

            MGAIRoadway millRoadway = OneWay("Road_MillLane");
            float mergeX = EastX + HalfLane;
            MGAiLane millLane = Lane(millRoadway, "MillLane", Line(new Vector3(turnX + TurnRadius, 0f, MillZ), new Vector3(mergeX - TurnRadius, 0f, MillZ)));

            // The junction: Mill Lane merges into the Avenue's right lane and gives way to it.
            MGAiCrossing junction = Crossing("MillJunction", new Vector3(EastX, 0f, MillZ + 5f));
            MGAiLane[] aThrough =
            {
                CrossingLane(junction.transform, "AvenueThroughL", Offset(avenueThrough, HalfLane)),
                CrossingLane(junction.transform, "AvenueThroughR", Offset(avenueThrough, -HalfLane)),
            };
            MGAiLane merge = CrossingLane(junction.transform, "MillMerge",
                Join(Arc(new Vector3(mergeX - TurnRadius, 0f, MillZ + TurnRadius), TurnRadius, 270f, 360f),
                    Line(new Vector3(mergeX, 0f, MillZ + TurnRadius), new Vector3(mergeX, 0f, MillZ + TurnRadius + 5f))));
            merge.primaryLanesInts.Add(lanes.IndexOf(aThrough[1]));
            merge.stoppingPointTf = 0.05f;

            for (int i = 0; i < 2; i++)
            {
                Connect(aSouth[i], aThrough[i]);
                Connect(aThrough[i], aNorth[i]);
                Connect(aNorth[i], mEast[i]);
                Connect(mEast[i], mCross[i]);
                Connect(mCross[i], mWest[i]);
                Connect(mWest[i], sNorth[i]);
                Connect(sNorth[i], sThrough[i]);
                Connect(sThrough[i], sSouth[i]);
                Connect(sSouth[i], depot[i]);
                Connect(depot[i], aSouth[i]);
            }
            Connect(sNorth[1], millTurn);
            Connect(millTurn, millLane);
            Connect(millLane, merge);
            Connect(merge, aNorth[1]);
        }

        /// <summary>
        /// Market Street's lights: group 0 faces the street (cars coming from the east), group 1
        /// faces the railway both ways. They hang under one object, as MGAiCrossing expects.
        /// </summary>
        void BuildLights(MGAiCrossing crossing, MGAiLane[] streetLanes)
        {
            crossing.useTrafficLights = true;
            crossing.size = new Vector2(24f, 12f);
            Transform lightsParent = Child(crossing.transform, "Lights").transform;
            MGLights road = Light(lightsParent, "RoadLightEast", new Vector3(14f, 0f, NorthZ + 6f), 90f, new List<MGAiLane>(streetLanes));
            MGLights railSouth = Light(lightsParent, "RailLightSouth", new Vector3(-3f, 0f, NorthZ - 8f), 180f, new List<MGAiLane>());
            MGLights railNorth = Light(lightsParent, "RailLightNorth", new Vector3(3f, 0f, NorthZ + 8f), 0f, new List<MGAiLane>());
            foreach (MGAiLane lane in streetLanes)
            {
                lane.stoppingPointTf = 0.05f;
            }
            crossing.trafficLightQueue = new[]
            {
                new MGAiCrossing.TrafficLightGroup { lights = new[] { road }, lightChangeTime = RoadGreenTime },
                new MGAiCrossing.TrafficLightGroup { lights = new[] { railSouth, railNorth }, lightChangeTime = RailGreenTime },
            };
        }

        static MGLights Light(Transform parent, string name, Vector3 position, float heading, List<MGAiLane> lanes)
        {
            GameObject go = Child(parent, name);
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
            MGLights lights = go.AddComponent<MGLights>();
            lights.greenObjects = new[] { Child(go.transform, "Green") };
            lights.yellowObjects = new[] { Child(go.transform, "Yellow") };
            lights.redObjects = new[] { Child(go.transform, "Red") };
            lights.lanes = lanes;
            return lights;
        }

        // ---- Cross Street: the pooled cars' road over the railway ----

        /// <summary>
        /// A two-way street (one lane each way) across the main line and the terminal's lead at
        /// its switch. The crossing holds the junction's switch; AICarManager.MakeAll puts a
        /// blocker there.
        /// </summary>
        void BuildCrossStreet()
        {
            MGAiRoad road = Road("Road_CrossStreet");
            road.widthType = MGAiRoad.roadWidthType.doubleA;
            road.speedLimit = CrossSpeedLimit;
            MGAIRoadway roadway = Roadway(road, true, 2f * HalfLane);

            float east = CrossZ - HalfLane;
            float west = CrossZ + HalfLane;
            MGAiLane eastW = Lane(roadway, "CrossEastW", Line(new Vector3(-50f, 0f, east), new Vector3(-8f, 0f, east)));
            MGAiLane westW = Lane(roadway, "CrossWestW", Line(new Vector3(-8f, 0f, west), new Vector3(-50f, 0f, west)));
            MGAiLane eastE = Lane(roadway, "CrossEastE", Line(new Vector3(13f, 0f, east), new Vector3(150f, 0f, east)));
            MGAiLane westE = Lane(roadway, "CrossWestE", Line(new Vector3(150f, 0f, west), new Vector3(13f, 0f, west)));
            foreach (MGAiLane lane in new[] { eastW, westW, eastE, westE })
            {
                lane.speedLimit = CrossSpeedLimit;
            }

            MGAiCrossing crossing = Crossing("LevelCrossing", new Vector3(2.5f, 0f, CrossZ));
            MGAiLane eastX = CrossingLane(crossing.transform, "CrossEastX", Line(new Vector3(-8f, 0f, east), new Vector3(13f, 0f, east)));
            MGAiLane westX = CrossingLane(crossing.transform, "CrossWestX", Line(new Vector3(13f, 0f, west), new Vector3(-8f, 0f, west)));
            RailwaySwitcher switcher = crossing.gameObject.AddComponent<RailwaySwitcher>();
            switcher.externalLanes = new List<MGAiLane>();
            switcher.internalLanes = new List<MGAiLane>();
            switcher.externalSwitches = new List<RailwaySwitch>();
            switcher.switches = new List<RailwaySwitch> { MapScene.Switch(CrossYard, "Entry") };

            Connect(eastW, eastX);
            Connect(eastX, eastE);
            Connect(westE, westX);
            Connect(westX, westW);
        }

        // ---- ground and buildings ----

        /// <summary>
        /// Ground under the town (the zone spawns only over ground; cars' waypoints snap to it)
        /// and a warehouse east of the railway that hides part of the Avenue from the camera.
        /// </summary>
        static void BuildGroundAndBuildings()
        {
            GameObject ground = new GameObject("TownGround");
            ground.layer = GroundLayer;
            BoxCollider box = ground.AddComponent<BoxCollider>();
            box.center = new Vector3(5f, -0.5f, 30f);
            box.size = new Vector3(140f, 1f, 700f);

            GameObject warehouse = new GameObject("Warehouse");
            warehouse.layer = BuildingLayer;
            warehouse.transform.position = new Vector3(20f, 10f, 230f);
            warehouse.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 180f);
        }

        // ---- AICar traffic ----

        /// <summary>
        /// The pooled cars under MovableObjects, then what the editor's "make all" does:
        /// spawn points, crowd points along the two-way roads, indexes and crossing blockers.
        /// </summary>
        static void BuildPooledTraffic()
        {
            GameObject go = new GameObject("AICarManager");
            go.SetActive(false);
            go.transform.SetParent(GameObject.Find("MovableObjects").transform, false);
            AICarManager carManager = go.AddComponent<AICarManager>();
            carManager.AICars = new AICar[0];
            carManager.availableAICars = new List<AICar>();
            carManager.crossroadBlockerPrefab = MapRoadPrefabs.Blocker();
            GameObject carPrefab = MapRoadPrefabs.PooledCar();
            for (int i = 0; i < 6; i++)
            {
                Object.Instantiate(carPrefab, go.transform).name = "PooledCar" + i;
            }
            go.SetActive(true);
            // The editor's generation runs outside play mode: what it makes wakes up as play
            // starts.
            Engine.editMode = true;
            carManager.MakeAll();
            Engine.EndEditMode();
        }

        // ---- roads and lanes ----

        GameObject Inactive(Transform parent, string name)
        {
            GameObject go = Child(parent, name);
            go.SetActive(false);
            inactive.Add(go);
            return go;
        }

        MGAiRoad Road(string name)
        {
            MGAiRoad road = Inactive(roadsFolder, name).AddComponent<MGAiRoad>();
            road.isRailway = false;
            road.speedLimit = TownSpeedLimit;
            road.roadways = new List<MGAIRoadway>();
            return road;
        }

        MGAIRoadway Roadway(MGAiRoad road, bool bidirectional, float laneSeparation)
        {
            MGAIRoadway roadway = Child(road.transform, "Roadway").AddComponent<MGAIRoadway>();
            roadway.parentRoad = road;
            roadway.bidirectional = bidirectional;
            roadway.laneSeparation = laneSeparation;
            road.roadways.Add(roadway);
            road.roadwayCount = road.roadways.Count;
            return roadway;
        }

        /// <summary>A town street: a one-way roadway (its road is of no width type, so the pooled cars keep off).</summary>
        MGAIRoadway OneWay(string name)
        {
            return Roadway(Road(name), false, 2f * HalfLane);
        }

        /// <summary>Left and right lane along the centre line.</summary>
        MGAiLane[] TwoLanes(MGAIRoadway roadway, string name, List<Vector3> centre)
        {
            return new[]
            {
                Lane(roadway, name + "L", Offset(centre, HalfLane)),
                Lane(roadway, name + "R", Offset(centre, -HalfLane)),
            };
        }

        MGAiLane Lane(MGAIRoadway roadway, string name, List<Vector3> points)
        {
            MGAiLane lane = NewLane(Child(roadway.transform, "Lane_" + name), false);
            lane.laneIndex = roadway.lanes.Count;
            lane.parentRoadway = roadway;
            lane.linearSpline = MapScene.Builder.BakePoints(points);
            roadway.lanes.Add(lane);
            return lane;
        }

        MGAiCrossing Crossing(string name, Vector3 position)
        {
            GameObject go = Inactive(crossingsFolder, name);
            go.transform.position = position;
            MGAiCrossing crossing = go.AddComponent<MGAiCrossing>();
            crossing.connectedRoads = new List<MGAiRoad>();
            crossing.connectedCrossroads = new List<MGAiCrossing>();
            crossing.trafficLightQueue = new MGAiCrossing.TrafficLightGroup[0];
            return crossing;
        }

        /// <summary>A lane inside a crossing: no roadway.</summary>
        MGAiLane CrossingLane(Transform crossing, string name, List<Vector3> points)
        {
            MGAiLane lane = NewLane(Child(crossing, "Lane_" + name), true);
            lane.linearSpline = MapScene.Builder.BakePoints(points);
            return lane;
        }

        /// <summary>A crossing lane baked from a Curvy spline (a child of the lane) through the points.</summary>
        MGAiLane CurvyLane(Transform crossing, string name, params Vector3[] points)
        {
            GameObject go = Child(crossing, "Lane_" + name);
            FluffyUnderware.Curvy.CurvySpline spline = Child(go.transform, "Spline").AddComponent<FluffyUnderware.Curvy.CurvySpline>();
            foreach (Vector3 point in points)
            {
                spline.Add().position = point;
            }
            MGAiLane lane = NewLane(go, true);
            lane.spline = spline;
            lane.linearSpline = new MGLinearSpline(spline);
            return lane;
        }

        MGAiLane NewLane(GameObject go, bool crossingLane)
        {
            MGAiLane lane = crossingLane ? go.AddComponent<MGAiCrossingLane>() : go.AddComponent<MGAiLane>();
            lane.isRailway = false;
            lane.isAiEnabled = true;
            lane.speedLimit = TownSpeedLimit;
            lane.connectedLanes = new List<MGAiLane>();
            lane.connectedLanesInts = new List<int>();
            lane.navigationConnections = new List<MGAiLane>();
            lane.navigationConnectionsInts = new List<int>();
            lane.primaryLanes = new List<MGAiLane>();
            lane.primaryLanesInts = new List<int>();
            lane.speedLimitOverrides = new List<MGAiLane.SpeedLimitOverride>();
            lane.displayableInfos = new List<DisplayableInfotOnRailway>();
            lanes.Add(lane);
            newLanes.Add(lane);
            return lane;
        }

        /// <summary>The end of from meets the start of to (by index, as baked).</summary>
        void Connect(MGAiLane from, MGAiLane to)
        {
            from.connectedLanesInts.Add(lanes.IndexOf(to));
            from.navigationConnectionsInts.Add(lanes.IndexOf(to));
        }

        // ---- geometry ----

        static List<Vector3> Line(Vector3 a, Vector3 b)
        {
            List<Vector3> points = new List<Vector3>();
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 25f));
            for (int k = 0; k <= steps; k++)
            {
                points.Add(Vector3.Lerp(a, b, (float)k / steps));
            }
            return points;
        }

        /// <summary>Points on a circle in the x-z plane, angle 0 on +x and 90 on +z, every 10 degrees.</summary>
        static List<Vector3> Arc(Vector3 centre, float radius, float fromDegrees, float toDegrees)
        {
            List<Vector3> points = new List<Vector3>();
            int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(toDegrees - fromDegrees) / 10f));
            for (int k = 0; k <= steps; k++)
            {
                float a = Mathf.Lerp(fromDegrees, toDegrees, (float)k / steps) * Mathf.Deg2Rad;
                points.Add(centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius);
            }
            return points;
        }

        static List<Vector3> Join(List<Vector3> first, List<Vector3> second)
        {
            List<Vector3> points = new List<Vector3>(first);
            points.AddRange(second.GetRange(1, second.Count - 1));
            return points;
        }

        /// <summary>The line moved sideways by d: to the left of the way it runs for d > 0.</summary>
        static List<Vector3> Offset(List<Vector3> points, float d)
        {
            List<Vector3> result = new List<Vector3>();
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 tangent = (points[Mathf.Min(i + 1, points.Count - 1)] - points[Mathf.Max(i - 1, 0)]).normalized;
                result.Add(points[i] + new Vector3(-tangent.z, 0f, tangent.x) * d);
            }
            return result;
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}

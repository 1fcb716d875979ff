// The start's game map ("PreGame"), built in code as the Unity scene would hold it: a railway of
// baked lanes with switches, freight terminals with sidings, passenger stations, signals, a road
// beside the line, and the scene's managers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "PreGame" scene. Track space: the main line runs along +z at x = 0 from z = 0 to MainEnd
/// (a dead end at both ends); each freight terminal branches off to the right (+x) at its switch
/// into two dead-end sidings; the stations stand beside the main line. The objects of the world
/// sit under MovableObjects, which follows the floating origin (MGStreamManager), so scene
/// positions are track positions minus the origin offset.
/// </summary>
public static class MapScene
{
    public const string SceneName = "PreGame";

    /// <summary>Length of the main line.</summary>
    public const float MainEnd = 6500f;

    /// <summary>Where the player's train starts: front axle on the main line, heading +z.</summary>
    public const float PlayerSpawnZ = 290f;

    /// <summary>
    /// Stop point (centre of the platform) on the main line of each passenger station, by its
    /// index in GameController.pasMissionPointList (GameData.PasMissionPoints).
    /// </summary>
    public static readonly float[] StationZ = { 900f, 1700f, 2100f, 2900f, 3300f, 4100f, 4500f, 5300f, 5700f, 225f };

    public const float PlatformLength = 160f;

    /// <summary>
    /// z of the switch where each freight terminal leaves the main line, by its index in
    /// GameController.missionPointList (GameData.MissionPoints).
    /// </summary>
    public static readonly float[] YardSwitchZ = { 1200f, 2400f, 3600f, 4800f, 6000f, 400f };

    /// <summary>Sideways distance between neighbouring tracks.</summary>
    public const float TrackSpacing = 5f;

    /// <summary>
    /// Siding geometry relative to the terminal's switch z: the lead reaches the first siding at
    /// +50, the second siding starts at +100, both end at +350 (dead ends); the freight trigger of
    /// each siding covers +130..+345.
    /// </summary>
    public const float LeadLength = 50f;
    public const float SidingEnd = 350f;
    public const float TriggerStart = 130f;
    public const float TriggerEnd = 345f;

    /// <summary>Signals: z on the main line, and what they show to trains running +z / -z.</summary>
    public static readonly float[] SignalZ = { 600f, 6200f };
    static readonly SemaforState.Signal[] SignalForward = { SemaforState.Signal.Clear, SemaforState.Signal.ApproachSlow };
    static readonly SemaforState.Signal[] SignalBackward = { SemaforState.Signal.Clear, SemaforState.Signal.Clear };

    /// <summary>The road beside the railway (x of its centre line).</summary>
    public const float RoadX = -60f;

    /// <summary>Freight jobs: scene metres per second assumed when timing a run, and the time
    /// allowed for the shunting at both ends.</summary>
    const float MeasuredSpeed = 12f;
    const float MeasuredExtraSeconds = 120f;

    /// <summary>Lane speed limit (km/h) of the railway and of the road.</summary>
    const float RailSpeedLimit = 100f;
    const float RoadSpeedLimit = 80f;

    /// <summary>
    /// Builds the scene. Register it with SceneManager.RegisterScene(MapScene.SceneName,
    /// MapScene.Build); GameController (with its data, GameData.Fill) and the profile come from
    /// the menu scene, the prefabs from Prefabs.RegisterAll.
    /// </summary>
    public static void Build()
    {
        new Builder().Build();
        MapRoads.Build();
    }

    /// <summary>
    /// Hook for the scene's HUD and game panels (dashboard, PanelsManager with its panels,
    /// ModalWindow...). Runs after the world is built and before the train is spawned.
    /// </summary>
    public static void BuildHud()
    {
    }

    // ---- names and helpers for the host and tests ----

    /// <summary>Name of a main line lane: "Main0" (z 0 to the first switch) ... "Main6".</summary>
    public static string MainLaneName(int index)
    {
        return "Main" + index;
    }

    /// <summary>Lane of a freight terminal: part "Lead" (switch to first siding), "Track1", "Track2".</summary>
    public static string YardLaneName(int missionPointIndex, string part)
    {
        return GameData.MissionPoints[missionPointIndex] + part;
    }

    /// <summary>The lane object of that name ("Lane_" + name in the scene).</summary>
    public static MGAiLane Lane(string name)
    {
        GameObject go = GameObject.Find("Lane_" + name);
        return go == null ? null : go.GetComponent<MGAiLane>();
    }

    /// <summary>
    /// A terminal's switches: "Entry" (on the main line; 0 main line, 1 into the terminal) and
    /// "Tracks" (at the end of the lead; 0 first siding, 1 second siding).
    /// </summary>
    public static RailwaySwitch Switch(int missionPointIndex, string part)
    {
        GameObject go = GameObject.Find("Switch_" + GameData.MissionPoints[missionPointIndex] + part);
        return go == null ? null : go.GetComponent<RailwaySwitch>();
    }

    /// <summary>
    /// Sets a terminal's switches for a run between the main line and siding trackNo (0 or 1,
    /// the TracksManager track number); trackNo -1 sets the main line straight through.
    /// </summary>
    public static void SetYardRoute(int missionPointIndex, int trackNo)
    {
        Switch(missionPointIndex, "Entry").connection.currentInternalIndex = trackNo < 0 ? 0 : 1;
        if (trackNo >= 0)
        {
            Switch(missionPointIndex, "Tracks").connection.currentInternalIndex = trackNo;
        }
    }

    /// <summary>Track position of the stop point of a passenger station.</summary>
    public static Vector3 StationStopPosition(int pasMissionPointIndex)
    {
        return new Vector3(0f, 0f, StationZ[pasMissionPointIndex]);
    }

    /// <summary>Track position of the buffer end of a terminal's siding (trackNo 0 or 1).</summary>
    public static Vector3 SidingEndPosition(int missionPointIndex, int trackNo)
    {
        return new Vector3(TrackSpacing * (trackNo + 1), 0f, YardSwitchZ[missionPointIndex] + SidingEnd);
    }

    /// <summary>Track length of a run between two terminals: along the main line, and out of
    /// and into a siding.</summary>
    public static float RunLength(int fromMissionPoint, int toMissionPoint)
    {
        return Mathf.Abs(YardSwitchZ[toMissionPoint] - YardSwitchZ[fromMissionPoint]) + 2f * (TriggerEnd - 10f);
    }

    /// <summary>Builds one scene; holds the lanes and connections while they are numbered.</summary>
    internal class Builder
    {
        readonly List<MGAiLane> lanes = new List<MGAiLane>();
        readonly List<RailwaySwitchConnection> connections = new List<RailwaySwitchConnection>();
        readonly List<RailwaySwitch> switches = new List<RailwaySwitch>();
        readonly List<MGAiLane> mainLanes = new List<MGAiLane>();

        Transform aiRoads;
        Transform world;

        public void Build()
        {
            MGStreamManager.positionOffset = Vector3.zero;

            GameObject managers = Root("Managers");
            GameObject roadManagerGO = Root("MGRoadManager");
            GameObject movable = Root("MovableObjects");
            GameObject cameras = Root("Cameras");
            world = movable.transform;

            BuildManagers(managers.transform);
            BuildNetwork(roadManagerGO);
            movable.AddComponent<MovableObjects>();
            BuildSwitches();
            BuildPlayerSpawn();
            BuildFreightPoints();
            BuildStations();
            BuildSignals();
            MapExtraRails.Build(roadManagerGO.GetComponent<MGRoadManager>(), world);
            BuildCameras(cameras.transform, managers.transform);

            // Scene order: the managers first (SemaforManager before the signals, the road
            // manager before everything that looks lanes up), then the world.
            managers.SetActive(true);
            roadManagerGO.SetActive(true);
            movable.SetActive(true);
            cameras.SetActive(true);
            MapTrackside.Build();

            BuildHud();

            // Start (next frame) spawns the train and restores the missions.
            new GameObject("InitProfile").AddComponent<InitProfile>();
            new GameObject("MissionPanelInit").AddComponent<MissionPanelInit>();
        }

        // ---- managers ----

        void BuildManagers(Transform parent)
        {
            if (Object.FindObjectOfType<GameEvents>() == null)
            {
                Child(parent, "GameEvents").AddComponent<GameEvents>();
            }
            if (Object.FindObjectOfType<TrainEvents>() == null)
            {
                Child(parent, "TrainEvents").AddComponent<TrainEvents>();
            }
            if (Object.FindObjectOfType<HUDEvents>() == null)
            {
                Child(parent, "HUDEvents").AddComponent<HUDEvents>();
            }
            if (Object.FindObjectOfType<PerksManager>() == null)
            {
                GameData.Fill(Child(parent, "PerksManager").AddComponent<PerksManager>());
            }
            Child(parent, "GameClock").AddComponent<TimeUtils>();
            Child(parent, "MGStreamManager").AddComponent<MGStreamManager>();
            Child(parent, "RailwayProbe").AddComponent<RailwayProbe>();
            SemaforManager semaforManager = Child(parent, "SemaforManager").AddComponent<SemaforManager>();
            semaforManager.displayPrefabs = new SemaforDisplay[0];
            MGNavigation navigation = Child(parent, "MGNavigation").AddComponent<MGNavigation>();
            navigation.drawMethod = MGNavigation.NavigationDrawType.LineRenderer;
            navigation.tmpLineRenderer = Child(navigation.transform, "GPSLine").AddComponent<LineRenderer>();
            BuildMeasurementData(Child(parent, "MeasurementData").AddComponent<MeasurementData>());
        }

        /// <summary>The measured run between every two freight terminals.</summary>
        void BuildMeasurementData(MeasurementData data)
        {
            data.cells = new List<MeasurementData.MeasurementDataCell>();
            for (int i = 0; i < YardSwitchZ.Length; i++)
            {
                for (int j = i + 1; j < YardSwitchZ.Length; j++)
                {
                    MeasurementData.MeasurementDataCell cell = new MeasurementData.MeasurementDataCell();
                    cell.from = Resources.Load<MissionPointObject>(GameData.DataFolder + "MissionPoints/" + GameData.MissionPoints[i]);
                    cell.to = Resources.Load<MissionPointObject>(GameData.DataFolder + "MissionPoints/" + GameData.MissionPoints[j]);
                    cell.totalLength = RunLength(i, j);
                    cell.timeFromSwitcherSpeedLimits = Mathf.Round(cell.totalLength / MeasuredSpeed + MeasuredExtraSeconds);
                    data.cells.Add(cell);
                }
            }
        }

        // ---- lanes ----

        void BuildNetwork(GameObject go)
        {
            MGRoadManager manager = go.AddComponent<MGRoadManager>();
            aiRoads = Child(go.transform, "AiRoads").transform;
            Transform aiCrossroads = Child(go.transform, "AiCrossroads").transform;
            manager.aiRoadsFolder = aiRoads;
            manager.aiCrossroadFolder = aiCrossroads;
            manager.allAvailableLanes = lanes;
            manager.allRailwaySwitchConnections = connections;
            manager.allRailwaySwitch = switches;

            // The main line, cut at the terminals' switches.
            List<float> cuts = new List<float>(YardSwitchZ);
            cuts.Sort();
            cuts.Insert(0, 0f);
            cuts.Add(MainEnd);
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                mainLanes.Add(RailLane(MainLaneName(i), new Vector3(0f, 0f, cuts[i]), new Vector3(0f, 0f, cuts[i + 1])));
            }

            // Each terminal: a lead curving off to the right, then two sidings.
            for (int y = 0; y < YardSwitchZ.Length; y++)
            {
                float s = YardSwitchZ[y];
                float x1 = TrackSpacing;
                float x2 = 2f * TrackSpacing;
                MGAiLane lead = RailLane(YardLaneName(y, "Lead"),
                    new Vector3(0f, 0f, s), new Vector3(0.6f, 0f, s + 15f), new Vector3(2.5f, 0f, s + 30f),
                    new Vector3(4.4f, 0f, s + 44f), new Vector3(x1, 0f, s + LeadLength));
                MGAiLane track1 = RailLane(YardLaneName(y, "Track1"),
                    new Vector3(x1, 0f, s + LeadLength), new Vector3(x1, 0f, s + SidingEnd));
                MGAiLane track2 = RailLane(YardLaneName(y, "Track2"),
                    new Vector3(x1, 0f, s + LeadLength), new Vector3(x1 + 0.6f, 0f, s + 65f), new Vector3(x1 + 2.5f, 0f, s + 80f),
                    new Vector3(x1 + 4.4f, 0f, s + 94f), new Vector3(x2, 0f, s + 2f * LeadLength), new Vector3(x2, 0f, s + SidingEnd));

                int main = cuts.IndexOf(s);
                MGAiLane before = mainLanes[main - 1];
                MGAiLane after = mainLanes[main];
                Connect(GameData.MissionPoints[y] + "Entry", new Vector3(0f, 0f, s),
                    new[] { End(before) }, new[] { Start(after), Start(lead) });
                Connect(GameData.MissionPoints[y] + "Tracks", new Vector3(x1, 0f, s + LeadLength),
                    new[] { End(lead) }, new[] { Start(track1), Start(track2) });
            }

            BuildRoad();
        }

        /// <summary>
        /// A two-lane road beside the railway, one lane each way, joined at the ends so cars can
        /// turn round.
        /// </summary>
        void BuildRoad()
        {
            MGAIRoadway roadway = Roadway("Road_Highway", false, 2f * 2f, true);
            MGAiLane east = Lane(roadway, "RoadEast", false, new Vector3(RoadX + 2f, 0f, 0f), new Vector3(RoadX + 2f, 0f, MainEnd));
            MGAiLane west = Lane(roadway, "RoadWest", false, new Vector3(RoadX - 2f, 0f, MainEnd), new Vector3(RoadX - 2f, 0f, 0f));
            east.connectedLanesInts.Add(lanes.IndexOf(west));
            west.connectedLanesInts.Add(lanes.IndexOf(east));
            east.navigationConnectionsInts.Add(lanes.IndexOf(west));
            west.navigationConnectionsInts.Add(lanes.IndexOf(east));
        }

        /// <summary>A railway road of one track: MGAiRoad, its roadway and the lane.</summary>
        MGAiLane RailLane(string name, params Vector3[] corners)
        {
            return Lane(Roadway("Rail_" + name, true, 0f, false), name, true, corners);
        }

        MGAIRoadway Roadway(string roadName, bool railway, float laneSeparation, bool bidirectional)
        {
            GameObject roadGO = Child(aiRoads, roadName);
            MGAiRoad road = roadGO.AddComponent<MGAiRoad>();
            road.isRailway = railway;
            road.widthType = railway ? MGAiRoad.roadWidthType.singleR : MGAiRoad.roadWidthType.doubleA;
            road.roadwayCount = 1;
            road.speedLimit = railway ? RailSpeedLimit : RoadSpeedLimit;
            MGAIRoadway roadway = Child(roadGO.transform, "Roadway").AddComponent<MGAIRoadway>();
            roadway.parentRoad = road;
            roadway.laneSeparation = laneSeparation;
            roadway.bidirectional = bidirectional;
            road.roadways = new List<MGAIRoadway> { roadway };
            return roadway;
        }

        /// <summary>
        /// A lane along the polyline through corners, baked into control points at most 5 apart
        /// (cumulative distance, tf by distance).
        /// </summary>
        MGAiLane Lane(MGAIRoadway roadway, string name, bool railway, params Vector3[] corners)
        {
            MGAiLane lane = Child(roadway.transform, "Lane_" + name).AddComponent<MGAiLane>();
            lane.isRailway = railway;
            lane.isAiEnabled = !railway;
            lane.isNavigationEnabled = true;
            lane.speedLimit = railway ? RailSpeedLimit : RoadSpeedLimit;
            lane.laneIndex = roadway.lanes.Count;
            lane.parentRoadway = roadway;
            lane.linearSpline = Bake(corners);
            EmptyLists(lane);
            roadway.lanes.Add(lane);
            lanes.Add(lane);
            return lane;
        }

        /// <summary>The lane's lists start empty, as a scene saves them.</summary>
        internal static void EmptyLists(MGAiLane lane)
        {
            lane.connectedLanes = new List<MGAiLane>();
            lane.connectedLanesInts = new List<int>();
            lane.navigationConnections = new List<MGAiLane>();
            lane.navigationConnectionsInts = new List<int>();
            lane.primaryLanes = new List<MGAiLane>();
            lane.primaryLanesInts = new List<int>();
            lane.speedLimitOverrides = new List<MGAiLane.SpeedLimitOverride>();
            lane.displayableInfos = new List<DisplayableInfotOnRailway>();
        }

        internal static MGLinearSpline Bake(Vector3[] corners)
        {
            List<Vector3> points = new List<Vector3> { corners[0] };
            for (int i = 1; i < corners.Length; i++)
            {
                float length = Vector3.Distance(corners[i - 1], corners[i]);
                int steps = Mathf.Max(1, Mathf.CeilToInt(length / 5f));
                for (int k = 1; k <= steps; k++)
                {
                    points.Add(Vector3.Lerp(corners[i - 1], corners[i], (float)k / steps));
                }
            }
            return BakePoints(points);
        }

        /// <summary>Control points with cumulative distance and tf by distance.</summary>
        internal static MGLinearSpline BakePoints(List<Vector3> points)
        {
            MGLinearSpline spline = new MGLinearSpline(null);
            float distance = 0f;
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                {
                    distance += Vector3.Distance(points[i - 1], points[i]);
                }
                spline.mControlPoints.Add(new MGLinearSpline.ControlPoint(points[i], distance, 0f));
            }
            foreach (MGLinearSpline.ControlPoint point in spline.mControlPoints)
            {
                point.tf = point.distance / distance;
            }
            return spline;
        }

        internal static RailwaySwitchConnectionPointInfo Start(MGAiLane lane)
        {
            return new RailwaySwitchConnectionPointInfo(lane, true);
        }

        internal static RailwaySwitchConnectionPointInfo End(MGAiLane lane)
        {
            return new RailwaySwitchConnectionPointInfo(lane, false);
        }

        /// <summary>
        /// A node joining lane ends: the trunk on the external side, the branches (the first is
        /// the straight one, selected at start) on the internal side. The lanes hold it by index,
        /// as a baked scene does; a node with several branches is a switch.
        /// </summary>
        void Connect(string name, Vector3 position, RailwaySwitchConnectionPointInfo[] external, RailwaySwitchConnectionPointInfo[] internals)
        {
            RailwaySwitchConnection connection = new RailwaySwitchConnection();
            int index = connections.Count;
            connections.Add(connection);
            List<RailwaySwitchConnectionPointInfo> all = new List<RailwaySwitchConnectionPointInfo>();
            foreach (RailwaySwitchConnectionPointInfo point in external)
            {
                connection.externalConnections.Add(point);
                all.Add(point);
            }
            foreach (RailwaySwitchConnectionPointInfo point in internals)
            {
                connection.internalConnections.Add(point);
                all.Add(point);
            }
            foreach (RailwaySwitchConnectionPointInfo point in all)
            {
                point.laneInt = lanes.IndexOf(point.lane);
                if (point.isStart)
                {
                    point.lane.StartConnectionInt = index;
                }
                else
                {
                    point.lane.EndConnectionInt = index;
                }
                // Route search goes from a lane on one side of the node to each on the other: the
                // trunk to each branch and back, never branch to branch.
                foreach (RailwaySwitchConnectionPointInfo other in connection.internalConnections.Contains(point) ? external : internals)
                {
                    if (other.lane != point.lane)
                    {
                        point.lane.navigationConnectionsInts.Add(lanes.IndexOf(other.lane));
                    }
                }
            }
            if (internals.Length > 1)
            {
                switchNodes.Add(new SwitchNode { name = name, position = position, connection = connection });
            }
        }

        /// <summary>A node with branches, waiting for its RailwaySwitch object.</summary>
        class SwitchNode
        {
            public string name;
            public Vector3 position;
            public RailwaySwitchConnection connection;
        }

        readonly List<SwitchNode> switchNodes = new List<SwitchNode>();

        // ---- world objects (under MovableObjects) ----

        /// <summary>
        /// The switch objects (holding the very connections the lanes use) and one junction per
        /// terminal listing its lanes and switches.
        /// </summary>
        void BuildSwitches()
        {
            Transform parent = Child(world, "Switches").transform;
            foreach (SwitchNode node in switchNodes)
            {
                GameObject go = Child(parent, "Switch_" + node.name);
                go.transform.position = node.position;
                RailwaySwitch railwaySwitch = go.AddComponent<RailwaySwitch>();
                railwaySwitch.connection = node.connection;
                switches.Add(railwaySwitch);
            }
            for (int y = 0; y < YardSwitchZ.Length; y++)
            {
                GameObject go = Child(parent, "Junction_" + GameData.MissionPoints[y]);
                go.transform.position = new Vector3(0f, 0f, YardSwitchZ[y]);
                RailwaySwitcher switcher = go.AddComponent<RailwaySwitcher>();
                int main = MainIndexAt(YardSwitchZ[y]);
                switcher.externalLanes = new List<MGAiLane> { mainLanes[main - 1], mainLanes[main] };
                switcher.internalLanes = new List<MGAiLane>
                {
                    FindLane(YardLaneName(y, "Lead")), FindLane(YardLaneName(y, "Track1")), FindLane(YardLaneName(y, "Track2"))
                };
                switcher.externalSwitches = new List<RailwaySwitch>();
                switcher.switches = new List<RailwaySwitch>
                {
                    FindSwitch(GameData.MissionPoints[y] + "Entry"), FindSwitch(GameData.MissionPoints[y] + "Tracks")
                };
            }
        }

        int MainIndexAt(float z)
        {
            for (int i = 0; i < mainLanes.Count; i++)
            {
                if (Mathf.Abs(mainLanes[i].linearSpline.FirstControlPoint.position.z - z) < 0.01f)
                {
                    return i;
                }
            }
            return -1;
        }

        MGAiLane FindLane(string name)
        {
            return lanes.Find(l => l.name == "Lane_" + name);
        }

        RailwaySwitch FindSwitch(string name)
        {
            return switches.Find(s => s.name == "Switch_" + name);
        }

        void BuildPlayerSpawn()
        {
            GameObject go = Child(world, "PlayerSpawnPoint");
            go.transform.position = new Vector3(0f, 0f, PlayerSpawnZ);
            go.AddComponent<TrainSpawnPoint>().playerTrain = true;
        }

        /// <summary>
        /// The freight terminals under TracksManager: each a MapMissionPoint with its two sidings.
        /// A siding is a TrainSpawnPoint with the start and end points of freight jobs, sharing
        /// one trigger box over the siding; its first child is the marker.
        /// </summary>
        void BuildFreightPoints()
        {
            GameObject managerGO = Child(world, "FreightPoints");
            TracksManager tracksManager = managerGO.AddComponent<TracksManager>();
            tracksManager.freightMissionPoints = new List<MapMissionPoint>();
            for (int y = 0; y < YardSwitchZ.Length; y++)
            {
                float s = YardSwitchZ[y];
                GameObject pointGO = Child(managerGO.transform, "FreightPoint_" + GameData.MissionPoints[y]);
                pointGO.transform.position = new Vector3(1.5f * TrackSpacing, 0f, s + 0.5f * (TriggerStart + TriggerEnd));
                MapMissionPoint point = pointGO.AddComponent<MapMissionPoint>();
                point.missionPoint = Resources.Load<MissionPointObject>(GameData.DataFolder + "MissionPoints/" + GameData.MissionPoints[y]);
                point.tracks = new List<TrainSpawnPoint>();
                for (int t = 0; t < 2; t++)
                {
                    point.tracks.Add(Siding(pointGO.transform, "Track" + (t + 1), TrackSpacing * (t + 1), s));
                }
                tracksManager.freightMissionPoints.Add(point);
            }
        }

        static TrainSpawnPoint Siding(Transform parent, string name, float x, float switchZ)
        {
            GameObject go = Child(parent, name);
            go.transform.position = new Vector3(x, 0f, switchZ + TriggerEnd);
            float length = TriggerEnd - TriggerStart;
            GameObject marker = Child(go.transform, "Marker");
            marker.transform.localPosition = new Vector3(0f, 6f, -0.5f * length);
            marker.SetActive(false);
            TrainSpawnPoint spawnPoint = go.AddComponent<TrainSpawnPoint>();
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 2f, -0.5f * length);
            trigger.size = new Vector3(3f, 4f, length);
            go.AddComponent<TrainStartMissionPoint>().marker = marker;
            go.AddComponent<TrainEndMissionPoint>().marker = marker;
            return spawnPoint;
        }

        /// <summary>
        /// The passenger stations under TrainStationPassengersManager: each a PasMapMissionPoint
        /// beside the main line, with one platform serving both directions whose stop point is on
        /// the track.
        /// </summary>
        void BuildStations()
        {
            GameObject managerGO = Child(world, "Stations");
            TrainStationPassengersManager manager = managerGO.AddComponent<TrainStationPassengersManager>();
            manager.pasMapMissionPoints = new List<PasMapMissionPoint>();
            for (int i = 0; i < StationZ.Length; i++)
            {
                PasMissionPointObject data = Resources.Load<PasMissionPointObject>(GameData.DataFolder + "PasMissionPoints/" + GameData.PasMissionPoints[i]);
                GameObject stationGO = Child(managerGO.transform, "Station" + GameData.PasMissionPoints[i]);
                stationGO.transform.position = new Vector3(-4f, 0f, StationZ[i]);
                GameObject platformGO = Child(stationGO.transform, "Platform");
                GameObject stopPoint = Child(platformGO.transform, "StopPoint");
                stopPoint.transform.position = new Vector3(0f, 0.3f, StationZ[i]);
                GameObject marker = Child(platformGO.transform, "Marker");
                marker.transform.position = new Vector3(0f, 6f, StationZ[i]);
                marker.SetActive(false);
                GameObject edge = Child(platformGO.transform, "PlatformEdge");
                edge.transform.position = new Vector3(-3f, 0.5f, StationZ[i]);
                edge.transform.localScale = new Vector3(4f, 1f, PlatformLength);

                PassengerStationActivator activator = platformGO.AddComponent<PassengerStationActivator>();
                PassengerStationActivator.Platform platform = new PassengerStationActivator.Platform();
                platform.stopPoint = stopPoint;
                platform.marker = marker;
                platform.directions = new List<PasMissionPointObject>(data.neighbours);
                activator.platforms = new List<PassengerStationActivator.Platform> { platform };

                PasMapMissionPoint point = stationGO.AddComponent<PasMapMissionPoint>();
                point.pasMissionPoint = data;
                manager.pasMapMissionPoints.Add(point);
            }
        }

        /// <summary>
        /// The signals: a trigger across the main line, turned to face -z so that its forward
        /// state is what trains running +z see; the lane info puts both states on the lane for
        /// the look-ahead.
        /// </summary>
        void BuildSignals()
        {
            Transform parent = Child(world, "Signals").transform;
            for (int i = 0; i < SignalZ.Length; i++)
            {
                GameObject go = Child(parent, "Signal" + i);
                go.transform.position = new Vector3(0f, 0f, SignalZ[i]);
                go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                BoxCollider trigger = go.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                trigger.center = new Vector3(0f, 3f, 0f);
                trigger.size = new Vector3(6f, 6f, 2f);

                MGAiLane lane = mainLanes[MainLaneAt(SignalZ[i])];
                RailwayLaneController.TransformInfo info = new RailwayLaneController.TransformInfo();
                info.spline = lane;
                info.splineIndex = lanes.IndexOf(lane);
                info.splinePosition = SignalZ[i] - lane.linearSpline.FirstControlPoint.position.z;
                info.roadPosition = info.splinePosition;
                info.revertedSplineDirection = false;
                info.position = lane.linearSpline.InterpolateByDistance(info.splinePosition);
                info.rotation = go.transform.rotation;

                SemaforTrigger semafor = go.AddComponent<SemaforTrigger>();
                semafor.myCollider = trigger;
                semafor.semaforStateForward.signalOpen = SignalForward[i];
                semafor.semaforStateBackward.signalOpen = SignalBackward[i];
                semafor.infosForward = new List<RailwayLaneController.TransformInfo> { info };
                semafor.infosBackward = new List<RailwayLaneController.TransformInfo>();
            }
        }

        int MainLaneAt(float z)
        {
            for (int i = 0; i < mainLanes.Count; i++)
            {
                if (z >= mainLanes[i].linearSpline.FirstControlPoint.position.z && z <= mainLanes[i].linearSpline.LastControlPoint.position.z)
                {
                    return i;
                }
            }
            return -1;
        }

        // ---- cameras ----

        void BuildCameras(Transform parent, Transform managers)
        {
            GameObject main = Child(parent, "Main Camera");
            main.tag = "MainCamera";
            main.transform.position = new Vector3(0f, 6f, -25f);
            main.transform.rotation = Quaternion.Euler(10f, 0f, 0f);
            Camera mainCamera = main.AddComponent<Camera>();
            main.AddComponent<CamSwitch>().camMode = CamSwitch.CamMode.DRIVER;

            GameObject map = Child(parent, "Map Camera");
            map.transform.position = new Vector3(0f, 400f, 0f);
            map.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Camera mapCamera = map.AddComponent<Camera>();
            mapCamera.enabled = false;

            CameraManager cameraManager = Child(managers, "CameraManager").AddComponent<CameraManager>();
            cameraManager.mainCamera = mainCamera;
            cameraManager.mapCamera = mapCamera;
        }

        // ---- objects ----

        /// <summary>A root object, kept inactive until the scene is complete.</summary>
        static GameObject Root(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>A child at the parent's origin, parented before any component is added.</summary>
        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}

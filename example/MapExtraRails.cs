// The start's map, railway additions: a turntable at the end of a third siding of the Kingsport
// yard, and a second track beside the main line with the AI trains that run on it. Built into
// "PreGame" by MapScene.Build (before the scene is activated) and HudScene.Build (the turntable's
// button and the fade screen).
//
// Object names for commands: Turntable (PoorTurntable), Lane_KingsportYardTrack3,
// Lane_KingsportYardTurntable, Lane_Main0B ... Lane_Main6B (the second track), TrainAiManager
// (TrainAiManager, TrainAiRandomSquadGenerator; AiTrain(Clone) are its trains), TurntablePanel
// (TurnButton).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the extra track, the turntable and the AI trains into the map.
/// </summary>
public static class MapExtraRails
{
    /// <summary>x of the second track; the station platforms stand between the two tracks.</summary>
    public const float SecondTrackX = -10f;

    /// <summary>Centre of the turntable; its lane runs along +z through it, 30 long.</summary>
    public static readonly Vector3 TurntableCentre = new Vector3(20f, 0f, 575f);

    public const float TurntableLength = 30f;

    /// <summary>Index of the Kingsport yard in GameData.MissionPoints, and of its third siding (the
    /// turntable road) on the yard's "Tracks" switch.</summary>
    public const int TurntableYard = 5;
    public const int TurntableTrackIndex = 2;

    /// <summary>
    /// AI trains: seconds between spawns (drawn between the two), speed, and how near a station
    /// or freight point they may start. The stations of this map stand 400 to 800 m apart, so the
    /// game's 1000 m would never let one start.
    /// </summary>
    const float AiSpawnTimeMin = 20f;
    const float AiSpawnTimeMax = 40f;
    const float AiSpeed = 15f;
    const float AiMinFromStation = 150f;

    /// <summary>
    /// Adds the lanes and objects. manager holds the scene's lanes and connections (not yet
    /// resolved: lanes name their connections by index); world is the MovableObjects root.
    /// </summary>
    public static void Build(MGRoadManager manager, Transform world)
    {
        BuildSecondTrack(manager);
        BuildTurntable(manager, world);
        BuildAiTrains(world);
    }

    /// <summary>
    /// One more roadway on each main line road (a double railway road), with a lane running the
    /// other way (-z) at SecondTrackX; the lanes join end to start into one track, dead-ended at
    /// both ends.
    /// </summary>
    static void BuildSecondTrack(MGRoadManager manager)
    {
        MGAiLane previous = null;
        for (int i = 0; ; i++)
        {
            MGAiLane main = Find(manager, MapScene.MainLaneName(i));
            if (main == null)
            {
                break;
            }
            MGAiRoad road = main.parentRoadway.parentRoad;
            road.widthType = MGAiRoad.roadWidthType.doubleR;
            road.roadwayCount = 2;
            road.roadwaySeparation = -SecondTrackX;
            MGAIRoadway roadway = Child(road.transform, "Roadway2").AddComponent<MGAIRoadway>();
            roadway.parentRoad = road;
            road.roadways.Add(roadway);
            float z0 = main.linearSpline.FirstControlPoint.position.z;
            float z1 = main.linearSpline.LastControlPoint.position.z;
            MGAiLane lane = Lane(manager, roadway, MapScene.MainLaneName(i) + "B",
                new Vector3(SecondTrackX, 0f, z1), new Vector3(SecondTrackX, 0f, z0));
            if (previous != null)
            {
                // The lane further on (+z) runs into the one before it.
                Connect(manager, MapScene.Builder.End(lane), MapScene.Builder.Start(previous));
            }
            previous = lane;
        }
    }

    /// <summary>
    /// A third siding leaving the yard's "Tracks" switch to the right, and the turntable at its
    /// end: a table lane through the centre (a dead end beyond it) and the table with its trigger.
    /// </summary>
    static void BuildTurntable(MGRoadManager manager, Transform world)
    {
        string yard = GameData.MissionPoints[TurntableYard];
        MGAiLane lead = Find(manager, yard + "Lead");
        Vector3 node = lead.linearSpline.LastControlPoint.position;
        Vector3 tableStart = TurntableCentre - new Vector3(0f, 0f, TurntableLength * 0.5f);
        MGAiLane track3 = Lane(manager, RailRoadway(manager, yard + "Track3"), yard + "Track3",
            node, node + new Vector3(0.9f, 0f, 15f), node + new Vector3(4f, 0f, 30f), node + new Vector3(8f, 0f, 42f),
            node + new Vector3(12f, 0f, 55f), new Vector3(TurntableCentre.x, 0f, node.z + 70f), tableStart);
        MGAiLane table = Lane(manager, RailRoadway(manager, yard + "Turntable"), yard + "Turntable",
            tableStart, TurntableCentre + new Vector3(0f, 0f, TurntableLength * 0.5f));

        RailwaySwitchConnection tracks = manager.allRailwaySwitchConnections[lead.EndConnectionInt];
        AddPoint(manager, tracks, tracks.internalConnections, MapScene.Builder.Start(track3), lead.EndConnectionInt);
        Connect(manager, MapScene.Builder.End(track3), MapScene.Builder.Start(table));

        GameObject go = Child(world, "Turntable");
        go.transform.position = TurntableCentre;
        PoorTurntable turntable = go.AddComponent<PoorTurntable>();
        turntable.turntableTransform = Child(go.transform, "Table").transform;
        turntable.turntableCollider = go.AddComponent<SphereCollider>();
        turntable.turntableCollider.isTrigger = true;
    }

    /// <summary>
    /// The AI trains' manager: the squad generator with its pools (inactive folders) and the
    /// train object it copies, saved inactive.
    /// </summary>
    static void BuildAiTrains(Transform world)
    {
        GameObject go = new GameObject("TrainAiManager");
        go.SetActive(false);
        TrainAiRandomSquadGenerator generator = go.AddComponent<TrainAiRandomSquadGenerator>();
        generator.locosFolder = Child(go.transform, "LocosAi").transform;
        generator.locosFolder.gameObject.SetActive(false);
        generator.waggonssFolder = Child(go.transform, "CarsAi").transform;
        generator.waggonssFolder.gameObject.SetActive(false);

        GameObject train = Engine.CreatePrefab("AiTrain");
        train.SetActive(false);
        generator.trainPrefab = train.AddComponent<TrainEngineAI>();
        generator.trainPrefab.setSpeed = AiSpeed;
        TrainSquad squad = train.AddComponent<TrainSquad>();
        squad.transformInfo = new RailwayLaneController.TransformInfo();
        squad.vechicles = new List<RailVehicle>();
        train.AddComponent<TrainPseudoPhysicAI>();

        TrainAiManager manager = go.AddComponent<TrainAiManager>();
        manager.spawnTimeMin = AiSpawnTimeMin;
        manager.spawnTimeMax = AiSpawnTimeMax;
        manager.minFromDworzecDistane = AiMinFromStation;
        manager.switcherZones = new List<AiTrainsSwitchersZonesManager.Zone>();
        go.SetActive(true);
    }

    /// <summary>
    /// The HUD part: the turntable's button (the fade screen is HudExtras'), shown
    /// while a stopped loco stands wholly on the table.
    /// </summary>
    public static void BuildHud(Transform root)
    {
        RectTransform rect = UiPrefabs.Node(root, "TurntablePanel");
        TurntablePanel panel = rect.gameObject.AddComponent<TurntablePanel>();
        panel.turnButton = UiPrefabs.Button(rect, "TurnButton", "Turn", panel.Turn);
        panel.turnButton.gameObject.SetActive(false);
    }

    // ---- lanes ----

    static MGAiLane Find(MGRoadManager manager, string name)
    {
        return manager.allAvailableLanes.Find(l => l.name == "Lane_" + name);
    }

    /// <summary>A railway road of one track with its roadway, under the roads folder.</summary>
    static MGAIRoadway RailRoadway(MGRoadManager manager, string name)
    {
        MGAiRoad road = Child(manager.aiRoadsFolder, "Rail_" + name).AddComponent<MGAiRoad>();
        road.isRailway = true;
        road.widthType = MGAiRoad.roadWidthType.singleR;
        road.roadwayCount = 1;
        MGAIRoadway roadway = Child(road.transform, "Roadway").AddComponent<MGAIRoadway>();
        roadway.parentRoad = road;
        road.roadways = new List<MGAIRoadway> { roadway };
        return roadway;
    }

    /// <summary>A railway lane through the corners, as MapScene bakes them.</summary>
    static MGAiLane Lane(MGRoadManager manager, MGAIRoadway roadway, string name, params Vector3[] corners)
    {
        MGAiLane lane = Child(roadway.transform, "Lane_" + name).AddComponent<MGAiLane>();
        MGAiLane like = manager.allAvailableLanes[0];
        lane.isRailway = true;
        lane.isNavigationEnabled = true;
        lane.speedLimit = like.speedLimit;
        lane.laneIndex = roadway.lanes.Count;
        lane.parentRoadway = roadway;
        lane.linearSpline = MapScene.Builder.Bake(corners);
        MapScene.Builder.EmptyLists(lane);
        roadway.lanes.Add(lane);
        manager.allAvailableLanes.Add(lane);
        return lane;
    }

    /// <summary>A plain joint: one lane end on each side of a new connection.</summary>
    static void Connect(MGRoadManager manager, RailwaySwitchConnectionPointInfo external, RailwaySwitchConnectionPointInfo internalPoint)
    {
        RailwaySwitchConnection connection = new RailwaySwitchConnection();
        int index = manager.allRailwaySwitchConnections.Count;
        manager.allRailwaySwitchConnections.Add(connection);
        AddPoint(manager, connection, connection.externalConnections, external, index);
        AddPoint(manager, connection, connection.internalConnections, internalPoint, index);
    }

    /// <summary>
    /// Puts a lane end on a side of the connection (index in the manager's list): the lane names
    /// the connection, and route search may go between it and every lane on the other side (the
    /// trunk and each branch, never branch to branch).
    /// </summary>
    static void AddPoint(MGRoadManager manager, RailwaySwitchConnection connection, List<RailwaySwitchConnectionPointInfo> side, RailwaySwitchConnectionPointInfo point, int index)
    {
        List<MGAiLane> lanes = manager.allAvailableLanes;
        point.laneInt = lanes.IndexOf(point.lane);
        foreach (RailwaySwitchConnectionPointInfo other in side == connection.internalConnections ? connection.externalConnections : connection.internalConnections)
        {
            other.lane.navigationConnectionsInts.Add(point.laneInt);
            point.lane.navigationConnectionsInts.Add(other.laneInt);
        }
        side.Add(point);
        if (point.isStart)
        {
            point.lane.StartConnectionInt = index;
        }
        else
        {
            point.lane.EndConnectionInt = index;
        }
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}

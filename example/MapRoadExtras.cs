// The rest of the road scene, built after the roads (MapRoads.Build): the road records and
// design-time tools an editor scene keeps (MGRoad, MGCrossRoad, junction sign points, the road
// preset, RailwayManager), the weather source with its effects, the rain-mask camera, a road
// decal mesh, a pedestrian walking to the bus stop, and RoadTools, which runs the clustering and
// path simplification on the map's data as the missing road generator would.
//
// Object names for commands:
//   RailwayTools (RailwayManager), Crossroads (MGRoadManager's folder of MGCrossRoad),
//   Road_AvenueNorth (MGRoad), MarketSigns (MGCrossRoadPoints), MarketSignBoard,
//   Weather (WeatherSource, WeatherCycle), RainMaskCamera (Rain_mask_cam), RoadDecal
//   (RevertMeshProperties), Pedestrian (AICharacterControl), BusStop, RoadTools
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.ThirdPerson;
using Weather;

public static class MapRoadExtras
{
    public static void Build()
    {
        MGRoadManager manager = MGRoadManager.GetInstance();
        BuildRoadRecords(manager);
        BuildTools(manager);
        BuildWeather();
        BuildDecalAndPedestrian();
    }

    /// <summary>
    /// The records the road generator works from: a crossroad record at each crossing (in the
    /// manager's Crossroads folder), the Avenue's road record with its Curvy spline, the sign
    /// points and sign board at Market Street, and the street preset.
    /// </summary>
    static void BuildRoadRecords(MGRoadManager manager)
    {
        Transform crossroads = Child(manager.transform, "Crossroads").transform;
        foreach (MGAiCrossing crossing in manager.GetAiCrossroads())
        {
            GameObject go = Child(crossroads, "Crossroad_" + crossing.name);
            go.transform.position = crossing.transform.position;
            go.AddComponent<MGCrossRoad>();
        }

        GameObject avenue = MapScene.Lane("AvenueNorthL").transform.parent.parent.gameObject;
        MGRoad road = avenue.AddComponent<MGRoad>();
        road.center = new Vector3(MapRoads.EastX, 0f, 0.5f * (MapRoads.MillZ + MapRoads.NorthZ));
        road.spline = Child(avenue.transform, "RoadSpline").AddComponent<CurvySpline>();
        foreach (Vector3 point in new[] { new Vector3(MapRoads.EastX, 0f, MapRoads.MillZ + 20f), road.center, new Vector3(MapRoads.EastX, 0f, MapRoads.NorthZ - MapRoads.CornerRadius) })
        {
            road.spline.Add().position = point;
        }
        road.parentManager = manager;
        road.roadHash = road.GetId().GetHashCode();
        road.roadIndex = manager.roads.Count;
        manager.roads.Add(road);

        MGAiCrossing market = GameObject.Find("MarketCrossing").GetComponent<MGAiCrossing>();
        GameObject signsGO = Child(market.transform, "MarketSigns");
        MGCrossRoadPoints signs = signsGO.AddComponent<MGCrossRoadPoints>();
        signs.cityDirection = "Station";
        signs.arrowTypes = new[] { new MGCrossRoadPointDirection { arrowTypes = new[] { MGCrossRoadPoints.ArrowType.FORWARD } } };
        signs.Bake();

        GameObject boardGO = Child(market.transform, "MarketSignBoard");
        boardGO.transform.position = new Vector3(16f, 0f, MapRoads.NorthZ + 8f);
        boardGO.AddComponent<MGSignObject>();
        MGSignCityName city = Child(boardGO.transform, "CityName").AddComponent<MGSignCityName>();
        city.arrowType = MGCrossRoadPoints.ArrowType.FORWARD;
        MGInfoSignBoardObject board = boardGO.AddComponent<MGInfoSignBoardObject>();
        board.signBigCityNames = new[] { city.gameObject };
        board.boards = new[]
        {
            new MGInfoSignBoardObject.MGInfoSignBoardType { arrowType = MGCrossRoadPoints.ArrowType.FORWARD, arrow = Child(boardGO.transform, "Arrow"), names = new[] { city.gameObject } },
        };
        GameObject gravity = Child(market.transform, "Embankment");
        gravity.transform.localScale = new Vector3(30f, 2f, 6f);
        gravity.AddComponent<MGRoadTerrainGravity>().box = gravity.AddComponent<BoxCollider>();

        MGRoadSettings preset = ScriptableObject.CreateInstance<MGRoadSettings>();
        preset.name = "TownStreet";
        preset.debugName = "Town street";
        preset.angle = 5f;
        preset.leftTerrain = new[] { new MGTerrainLine(6f, 0.2f) { curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) } };
        preset.rightTerrain = new[] { preset.leftTerrain[0].Clone() };
        preset.signes = new[] { new MGRoadSign { road = road, crossRoadPoints = signs, isStartPoint = false } };
        manager.presetSettings = preset;
    }

    /// <summary>The design-time tools' object, and RoadTools.</summary>
    static void BuildTools(MGRoadManager manager)
    {
        RailwayManager tools = new GameObject("RailwayTools").AddComponent<RailwayManager>();
        tools.roadObjectsFolder = manager.aiRoadsFolder.gameObject;
        tools.crossroadObjectsFolder = manager.aiCrossroadFolder.gameObject;
        new GameObject("RoadTools").AddComponent<RoadTools>();
    }

    /// <summary>
    /// The weather source: each effect with the effects it may turn into and their weights (one
    /// of fog's has no effect in this map), the cycle that draws the next one, and the rain mask
    /// camera rendering into a half-float mask.
    /// </summary>
    static void BuildWeather()
    {
        GameObject go = new GameObject("Weather");
        go.SetActive(false);
        WeatherEffect sunny = Effect("Sunny", true);
        WeatherEffect cloudy = Effect("Cloudy", true);
        WeatherEffect rain = Effect("Rain", false);
        WeatherEffect storm = Effect("Storm", false);
        WeatherEffect fog = Effect("Fog", false);
        WeatherSource source = go.AddComponent<WeatherSource>();
        source.defaultFogSettingsDay = new WeatherEffect.FogSettings();
        source.defaultFogSettingsNight = new WeatherEffect.FogSettings();
        source.lightSettings = new WeatherEffect.LightSettings();
        source.weather = new[]
        {
            Available(sunny, Transition(sunny, 2f), Transition(cloudy, 1f), Transition(fog, 1f)),
            Available(cloudy, Transition(sunny, 1f), Transition(cloudy, 1f), Transition(rain, 2f)),
            Available(rain, Transition(rain, 1f), Transition(cloudy, 2f), Transition(storm, 1f)),
            Available(storm, Transition(rain, 3f), Transition(storm, 1f)),
            Available(fog, Transition(sunny, 1f), Transition(null, 1f)),
        };
        WeatherCycle cycle = go.AddComponent<WeatherCycle>();
        cycle.source = source;
        cycle.current = sunny;

        GameObject cameraGO = Child(go.transform, "RainMaskCamera");
        Camera camera = cameraGO.AddComponent<Camera>();
        camera.enabled = false;
        camera.targetTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.RHalf);
        Rain_mask_cam mask = cameraGO.AddComponent<Rain_mask_cam>();
        mask.material = new Material(Shader.Find("Hidden/RainMask"));
        go.SetActive(true);
    }

    static WeatherEffect Effect(string name, bool canLoop)
    {
        WeatherEffect effect = ScriptableObject.CreateInstance<WeatherEffect>();
        effect.name = name;
        effect.canLoop = canLoop;
        return effect;
    }

    static WeatherSource.AvailableWeather Available(WeatherEffect effect, params WeatherSource.WeatherTransition[] transitions)
    {
        return new WeatherSource.AvailableWeather { effect = effect, transition = transitions };
    }

    static WeatherSource.WeatherTransition Transition(WeatherEffect effect, float chance)
    {
        return new WeatherSource.WeatherTransition { effect = effect, chance = chance };
    }

    /// <summary>
    /// A road marking decal (one quad facing up) whose mesh tools flip, and a pedestrian at the
    /// station by the town who walks to the bus stop.
    /// </summary>
    static void BuildDecalAndPedestrian()
    {
        GameObject decal = new GameObject("RoadDecal");
        decal.transform.position = new Vector3(0f, 0.01f, MapRoads.NorthZ);
        Mesh mesh = new Mesh();
        mesh.name = "DecalQuad";
        mesh.vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(-1f, 0f, 1f), new Vector3(1f, 0f, 1f), new Vector3(1f, 0f, -1f) };
        mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        decal.AddComponent<MeshFilter>().sharedMesh = mesh;
        decal.AddComponent<RevertMeshProperties>();

        Transform world = GameObject.Find("MovableObjects").transform;
        GameObject stop = new GameObject("BusStop");
        stop.transform.SetParent(world, false);
        stop.transform.localPosition = new Vector3(MapRoads.WestX + 6f, 0f, 230f);
        GameObject walker = new GameObject("Pedestrian");
        walker.SetActive(false);
        walker.transform.SetParent(world, false);
        walker.transform.localPosition = new Vector3(-6f, 0f, 225f);
        NavMeshAgent agent = walker.AddComponent<NavMeshAgent>();
        agent.speed = 1.4f;
        agent.stoppingDistance = 1f;
        walker.AddComponent<ThirdPersonCharacter>();
        walker.AddComponent<AICharacterControl>().target = stop.transform;
        walker.SetActive(true);
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}

/// <summary>
/// Draws the next weather effect from the source's transitions, in the place of the game's
/// missing weather manager.
/// </summary>
public class WeatherCycle : MonoBehaviour
{
    public WeatherSource source;
    public WeatherEffect current;

    /// <summary>The next effect (its name), which becomes the current one.</summary>
    public string Next()
    {
        current = source.DrawNewEffect(current);
        return current == null ? "none" : current.name;
    }
}

/// <summary>
/// Runs the road generator's algorithms on the map's data: clustering of the crowd points
/// (MGAlgorithm) and simplification of a lane into bend points at the road preset's angle
/// (MGPath, MGRoadSettings.angle).
/// </summary>
public class RoadTools : MonoBehaviour
{
    /// <summary>Cluster sizes of the crowd points merged when nearer than mergeDistance.</summary>
    public string TreeMerge(float mergeDistance)
    {
        List<MGAlgorithm.Cluster<AICarCrowdPoint>> clusters = MGAlgorithm.TreeMergeClustering(CrowdPoints(0f), mergeDistance);
        return string.Join(" ", clusters.Select(c => c.Count));
    }

    /// <summary>Cluster sizes of the crowd points by DBSCAN (points as cylinders of radius).</summary>
    public string Dbscan(float epsilon, int minPts, float radius)
    {
        HashSet<MGAlgorithm.DatasetItem<AICarCrowdPoint>[]> clusters = MGAlgorithm.DBScanClustering(CrowdPoints(radius).ToArray(), epsilon, minPts);
        return string.Join(" ", clusters.Select(c => c.Length));
    }

    static List<MGAlgorithm.DatasetItem<AICarCrowdPoint>> CrowdPoints(float radius)
    {
        return AICarManager.Instance.crowdPoints
            .Select(p => new MGAlgorithm.DatasetItem<AICarCrowdPoint>(p.transform.position, p, p.transform, radius))
            .ToList();
    }

    /// <summary>The bend points of a lane (x z of each kept point) at the road preset's angle.</summary>
    public string Simplify(string laneName)
    {
        Vector3[] points = MapScene.Lane(laneName).linearSpline.mControlPoints.Select(p => p.position).ToArray();
        MGPath path = new MGPath(points, 1, MGRoadManager.GetInstance().presetSettings.angle);
        path.Generate();
        return string.Join(" ", path.GetData().Select(d => "(" + d.position.x.ToString("0.#", CultureInfo.InvariantCulture) + "," + d.position.z.ToString("0.#", CultureInfo.InvariantCulture) + ")"));
    }
}

// The road traffic's prefabs, built in code as MapRoads needs them (the art is missing, so bodies
// are boxes): MGAiCar cars (and a truck with its trailer) for the spawn zone's pool, the pooled
// AICar car, and the crossing blocker AICarManager puts at level crossings.
using UnityEngine;

/// <summary>
/// Prefabs of the road traffic, made for each scene (they hold no state of their own).
/// </summary>
public static class MapRoadPrefabs
{
    /// <summary>
    /// An MGAiCar: the root holds the car, a kinematic rigidbody and the kinematic controller; the
    /// body collider sits on a child, so other cars' rays find the car as the collider's parent.
    /// Cars stay kinematic (physicsActivationDistance 0): nothing drives a car in physics mode.
    /// Saved inactive: the pool activates a car when a zone spawns it.
    /// </summary>
    public static GameObject Car(string name, float topSpeed, float lowestMaxSpeed, float highestMaxSpeed, bool trailer)
    {
        GameObject go = Engine.CreatePrefab(name);
        go.SetActive(false);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        MGKinematicCarController controller = go.AddComponent<MGKinematicCarController>();
        controller.maxSpeedForward = topSpeed;
        controller.groundMask = 1 << MapRoads.GroundLayer;

        GameObject shell = Child(go.transform, "Body");
        shell.layer = MapRoads.AiCarLayer;
        BoxCollider box = shell.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.75f, 0f);
        box.size = new Vector3(1.8f, 1.5f, 4.2f);
        MeshRenderer paint = shell.AddComponent<MeshRenderer>();
        paint.sharedMaterial = new Material(Shader.Find("Standard"));

        MGAiCar car = go.AddComponent<MGAiCar>();
        car.lowestMaxSpeed = lowestMaxSpeed;
        car.highestMaxSpeed = highestMaxSpeed;
        car.physicsActivationDistance = 0f;
        car.raycastLayerMask = 1 << MapRoads.AiCarLayer;
        car.raycastArcCenter = new Vector3(0f, 0.5f, 1.8f);
        car.raycastArcRadius = 0.6f;
        car.maxRaycastDistance = 20f;
        car.revRaycast = new MGAiCar.RaycastPoint();
        car.overtakeRaycastPoints = new MGAiCar.RaycastPoint[0];
        car.audioSourcePrefab = EngineSound();
        car.randomColorRenderers = new[] { paint };
        car.leftIndicators = Child(go.transform, "IndicatorsLeft");
        car.rightIndicators = Child(go.transform, "IndicatorsRight");
        car.leftIndicators.SetActive(false);
        car.rightIndicators.SetActive(false);
        car.hasTrailer = trailer;
        car.availableTrailers = trailer ? new[] { Trailer() } : new MGAiTrailer[0];
        if (trailer)
        {
            car.trailerConnectionPoint = Child(go.transform, "TrailerHitch").transform;
            car.trailerConnectionPoint.localPosition = new Vector3(0f, 1f, -2.4f);
        }
        return go;
    }

    /// <summary>
    /// A trailer: a rigidbody the truck hinges to, with the connector at its front. It has no
    /// collider of its own, since the joint is not simulated and it would stay behind.
    /// </summary>
    static MGAiTrailer Trailer()
    {
        GameObject go = Engine.CreatePrefab("Trailer");
        go.SetActive(false);
        go.AddComponent<Rigidbody>().isKinematic = true;
        MGAiTrailer trailer = go.AddComponent<MGAiTrailer>();
        trailer.truckConnector = Child(go.transform, "Connector").transform;
        trailer.truckConnector.localPosition = new Vector3(0f, 1f, 3.5f);
        trailer.wheelColliders = new WheelCollider[0];
        trailer.wheelTransforms = new Transform[0];
        return trailer;
    }

    static AudioSource EngineSound()
    {
        GameObject go = Engine.CreatePrefab("EngineSound");
        AudioSource source = go.AddComponent<AudioSource>();
        source.enabled = false;
        return source;
    }

    /// <summary>
    /// The pooled car of AICarManager: a body collider and the two headlights its rays start
    /// from, just ahead of the body.
    /// </summary>
    public static GameObject PooledCar()
    {
        GameObject go = Engine.CreatePrefab("PooledCar");
        go.layer = MapRoads.TrafficLayer;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.7f, 0f);
        box.size = new Vector3(1.8f, 1.4f, 4.2f);
        AICar car = go.AddComponent<AICar>();
        car.info = new RailwayLaneController.TransformInfo();
        car.probeInfo = new RailwayLaneController.TransformInfo();
        car.raySize = 20f;
        car.rayDistance = 20f;
        car.rayHeight = new Vector3(0f, 1f, 0f);
        car.raycastMask = (1 << MapRoads.TrafficLayer) | (1 << MapRoads.BlockerLayer);
        car.LightTransformLeft = Child(go.transform, "LightLeft").transform;
        car.LightTransformLeft.localPosition = new Vector3(-0.7f, 0.6f, 2.2f);
        car.LightTransformRight = Child(go.transform, "LightRight").transform;
        car.LightTransformRight.localPosition = new Vector3(0.7f, 0.6f, 2.2f);
        return go;
    }

    /// <summary>
    /// The blocker across a level crossing: a box over the tracks and both lanes, on the layer
    /// pooled cars' rays see.
    /// </summary>
    public static AiCarCrossroadBlocker Blocker()
    {
        GameObject go = Engine.CreatePrefab("CrossingBlocker");
        go.layer = MapRoads.BlockerLayer;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 2f, 0f);
        box.size = new Vector3(16f, 4f, 12f);
        return go.AddComponent<AiCarCrossroadBlocker>();
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}

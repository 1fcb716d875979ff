// The start's prefabs: builds in code, and registers under their Resources paths, the prefabs the
// game loads by path (vehicles, the train object, dialog buttons, signal materials). The art is
// missing, so models are empty placeholder objects.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every prefab the game asks Resources for, as a Unity project would ship it.
/// </summary>
public static class Prefabs
{
    /// <summary>The player's train object (GameController.trainSpawner), saved inactive.</summary>
    public const string TrainSpawnerPath = "Prefabs/Trains/TrainSpawner";
    public const string LocosFolder = "Prefabs/Trains/Locos/";
    public const string CarsFolder = "Prefabs/Trains/Cars/";
    public const string LocosAiFolder = "Prefabs/Trains/LocosAi/";
    public const string CarsAiFolder = "Prefabs/Trains/CarsAi/";
    public const string OrangeButtonPath = "Prefabs/UI/ModalWindowOrangeButton";
    public const string GrayButtonPath = "Prefabs/UI/ModalWindowGrayButton";

    /// <summary>Layer of the wagon colliders the freight start and end points count.</summary>
    public const int MissionTriggerLayer = 18;

    /// <summary>Height of the couplers above the axles.</summary>
    const float JointsHeight = 1.0f;

    /// <summary>
    /// Size of one rail vehicle (metres): length over couplers and distance between the bogie
    /// centres; the overhang from a bogie to its coupler is the rest, split evenly.
    /// </summary>
    class VehicleSpec
    {
        public string data;
        public string prefab;
        public bool loco;
        public bool freight;
        public float length;
        public float axleDistance;
        public float height;
        public float wheelRadius;

        public VehicleSpec(string data, bool loco, bool freight, float length, float axleDistance, float height, float wheelRadius)
        {
            this.data = data;
            this.prefab = data.Substring(data.LastIndexOf('/') + 1);
            this.loco = loco;
            this.freight = freight;
            this.length = length;
            this.axleDistance = axleDistance;
            this.height = height;
            this.wheelRadius = wheelRadius;
        }

        public float Overhang
        {
            get { return (length - axleDistance) * 0.5f; }
        }
    }

    static readonly VehicleSpec[] Vehicles =
    {
        new VehicleSpec("Locos/DU1800", true, false, 17.5f, 9.0f, 4.3f, 0.525f),
        new VehicleSpec("Locos/DF3300", true, false, 21.0f, 12.0f, 4.6f, 0.525f),
        new VehicleSpec("Locos/DP3200", true, false, 20.0f, 11.5f, 4.4f, 0.525f),
        new VehicleSpec("Wagons/Hopper", false, true, 14.0f, 9.0f, 3.7f, 0.46f),
        new VehicleSpec("Wagons/Boxcar", false, true, 16.0f, 10.5f, 4.2f, 0.46f),
        new VehicleSpec("Wagons/TankWagon", false, true, 13.0f, 8.0f, 4.0f, 0.46f),
        new VehicleSpec("Wagons/Flatcar", false, true, 19.0f, 13.5f, 1.6f, 0.46f),
        new VehicleSpec("Wagons/Coach", false, false, 26.4f, 19.0f, 4.1f, 0.46f),
        new VehicleSpec("Wagons/CoachFirst", false, false, 26.4f, 19.0f, 4.1f, 0.46f),
    };

    /// <summary>
    /// Registers every prefab. Run it once after Engine.Reset, before any scene is built.
    /// </summary>
    public static void RegisterAll()
    {
        foreach (VehicleSpec spec in Vehicles)
        {
            // The player's vehicles are found by RailVehicleObject.prefabName; the AI pools take
            // every vehicle of their folder.
            Resources.Register((spec.loco ? LocosFolder : CarsFolder) + spec.prefab, CreateVehicle(spec, true));
            Resources.Register((spec.loco ? LocosAiFolder : CarsAiFolder) + spec.prefab, CreateVehicle(spec, false));
        }
        Resources.Register(TrainSpawnerPath, CreateTrainSpawner());
        Resources.Register(OrangeButtonPath, CreateModalButton("ModalWindowOrangeButton", false));
        Resources.Register(GrayButtonPath, CreateModalButton("ModalWindowGrayButton", false));
        Resources.Register("Semaphores/semaphoreGreen", CreateMaterial("semaphoreGreen", Color.green));
        Resources.Register("Semaphores/semaphoreYellow", CreateMaterial("semaphoreYellow", Color.yellow));
        Resources.Register("Semaphores/semaphoreRed", CreateMaterial("semaphoreRed", Color.red));
    }

    /// <summary>
    /// The train object SpawnTrain copies and fills with vehicles. It is saved inactive, so the
    /// squad only looks for its vehicles once they are all added, and its state is Controlled,
    /// which is how the game finds the player's train. AI trains are not made from it.
    /// </summary>
    static GameObject CreateTrainSpawner()
    {
        GameObject train = Engine.CreatePrefab("TrainSpawner");
        train.SetActive(false);
        TrainSquad squad = train.AddComponent<TrainSquad>();
        squad.state = TrainSquad.SquadState.Controlled;
        squad.transformInfo = new RailwayLaneController.TransformInfo();
        squad.vechicles = new System.Collections.Generic.List<RailVehicle>();
        train.AddComponent<TrainEngine>();
        TrainPseudoPhysic physic = train.AddComponent<TrainPseudoPhysic>();
        physic.Cars = new TrainAxleboxPseudoPhysic[0];
        train.AddComponent<BrakesOverheat>();
        train.AddComponent<EngineOverheat>();
        // The player's train follows the GPS route (MGNavigation) to the mission targets.
        train.AddComponent<MGVehicleNavigator>();
        // Remembers a position of the train and brings it back there (a debug teleport).
        train.AddComponent<NewTrainTeleport>();
        return train;
    }

    /// <summary>
    /// One rail vehicle: the RailVehicle subclass with its data, two axles that run on the
    /// lanes, a body placed between them with the couplers at its ends, and a kinematic
    /// rigidbody so its colliders meet the map's triggers. Player vehicles carry the slot that
    /// links them to the profile; locomotives a fuel tank, freight wagons their cargo models.
    /// </summary>
    static GameObject CreateVehicle(VehicleSpec spec, bool player)
    {
        GameObject root = Engine.CreatePrefab(spec.prefab);
        float half = spec.axleDistance * 0.5f;

        TrainAxleboxPseudoPhysic axleFront = CreateAxle(root.transform, "AxleFront", half, spec.wheelRadius);
        TrainAxleboxPseudoPhysic axleBack = CreateAxle(root.transform, "AxleBack", -half, spec.wheelRadius);

        GameObject body = Child(root.transform, "Body", new Vector3(0f, 0.3f, 0f));
        BoxCollider bodyCollider = body.AddComponent<BoxCollider>();
        bodyCollider.center = new Vector3(0f, spec.height * 0.5f, 0f);
        bodyCollider.size = new Vector3(3.0f, spec.height, spec.length - 1.0f);
        if (!spec.loco)
        {
            body.layer = MissionTriggerLayer;
        }
        Child(body.transform, "Model", Vector3.zero);
        Transform camHandle = Child(body.transform, "CamHandle", new Vector3(0f, spec.height + 3f, -spec.length * 0.5f - 12f)).transform;
        TrainJoint jointFront = CreateJoint(body.transform, "JointFront", spec.length * 0.5f);
        TrainJoint jointBack = CreateJoint(body.transform, "JointBack", -spec.length * 0.5f);

        Rigidbody rigidbody = root.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;

        RailVehicle vehicle;
        if (spec.loco)
        {
            TrainLocomotivePseudoPhysic loco = root.AddComponent<TrainLocomotivePseudoPhysic>();
            loco.data = Resources.Load<DieselLocoObject>(GameData.DataFolder + spec.data);
            loco.maxEngineForce = loco.data.tractiveEffortStart;
            vehicle = loco;
        }
        else
        {
            TrainWagonPseudoPhysic wagon = root.AddComponent<TrainWagonPseudoPhysic>();
            wagon.data = Resources.Load<WagonObject>(GameData.DataFolder + spec.data);
            vehicle = wagon;
        }
        vehicle.AxleFront = axleFront;
        vehicle.AxleBack = axleBack;
        vehicle.Body = body;
        vehicle.JointFront = jointFront;
        vehicle.JointBack = jointBack;
        vehicle.camHandle = camHandle;
        vehicle.totalLength = spec.length;
        vehicle.totalHeight = spec.height;
        vehicle.jointsHeight = JointsHeight;
        vehicle.AxleboxDistance = spec.axleDistance;
        vehicle.FrontLength = spec.Overhang;
        vehicle.BackLength = spec.Overhang;
        vehicle.FrontAxleboxDistance = spec.Overhang;
        vehicle.BackAxleboxDistance = spec.Overhang;
        vehicle.FrontAxleboxFactor = 0.5f;
        vehicle.BackAxleboxFactor = 0.5f;

        if (player)
        {
            // The player's train meets the tutorial triggers.
            body.tag = "Player";
            root.AddComponent<TrainWagonMissionSlot>();
            if (spec.loco)
            {
                TrainFuel fuel = root.AddComponent<TrainFuel>();
                fuel.engine = root.AddComponent<LocoEngineEffort>();
            }
        }
        if (spec.freight)
        {
            root.AddComponent<WagonCargos>();
            // WagonCargos finds the models by name among the wagon's children.
            foreach (string cargoName in ((TrainWagonPseudoPhysic)vehicle).data.productPrefabsName)
            {
                Child(root.transform, cargoName, new Vector3(0f, 1.5f, 0f)).SetActive(false);
            }
        }
        if (spec.loco)
        {
            LocoFittings.Add((TrainLocomotivePseudoPhysic)vehicle, player, spec.length, spec.height);
        }
        return root;
    }

    static TrainAxleboxPseudoPhysic CreateAxle(Transform parent, string name, float z, float wheelRadius)
    {
        GameObject axle = Child(parent, name, new Vector3(0f, 0.3f, z));
        RailwayLaneController controller = axle.AddComponent<RailwayLaneController>();
        controller.info = new RailwayLaneController.TransformInfo();
        TrainAxleboxPseudoPhysic axlebox = axle.AddComponent<TrainAxleboxPseudoPhysic>();
        axlebox.wheelRadius = wheelRadius;
        // A bogie: two wheelsets 2.4 m apart.
        axlebox.wheels = new Transform[]
        {
            Child(axle.transform, "Wheels1", new Vector3(0f, wheelRadius - 0.3f, 1.2f)).transform,
            Child(axle.transform, "Wheels2", new Vector3(0f, wheelRadius - 0.3f, -1.2f)).transform
        };
        return axlebox;
    }

    /// <summary>
    /// A coupler: its trigger meets another train's coupler (coupling) and the signals' triggers.
    /// </summary>
    static TrainJoint CreateJoint(Transform body, string name, float z)
    {
        GameObject joint = Child(body, name, new Vector3(0f, JointsHeight, z));
        BoxCollider collider = joint.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.size = new Vector3(2.6f, 1.0f, 0.8f);
        return joint.AddComponent<TrainJoint>();
    }

    /// <summary>
    /// A dialog button as ModalWindow.AddButton uses it: a Button with its label as the first
    /// Text below it; a priced one is a ModalWindowButtonWithPrice with a second Text for the
    /// price. Also for the HUD panels' button fields.
    /// </summary>
    public static GameObject CreateModalButton(string name, bool withPrice)
    {
        GameObject button = Engine.CreatePrefab(name);
        RectTransform rect = button.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(240f, 64f);
        button.AddComponent<Image>();
        Child(rect, "Text", Vector3.zero).AddComponent<RectTransform>().gameObject.AddComponent<Text>();
        if (withPrice)
        {
            ModalWindowButtonWithPrice priced = button.AddComponent<ModalWindowButtonWithPrice>();
            GameObject price = Child(rect, "Price", Vector3.zero);
            price.AddComponent<RectTransform>();
            priced.price = price.AddComponent<Text>();
        }
        else
        {
            button.AddComponent<Button>();
        }
        return button;
    }

    static Material CreateMaterial(string name, Color color)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        material.color = color;
        return material;
    }

    /// <summary>
    /// A new child, parented before any component is added, so components on prefab parts get
    /// no life-cycle calls.
    /// </summary>
    static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }
}

// The start's UI prefabs: builds in code the list items, dialog buttons and markers that the
// panels instantiate (and registers them under Prefabs/UI/<name>), the tutorial steps
// TutorialManager finds in Resources, and the helpers the menu and HUD scenes use to lay out
// their UI. The art is missing, so images are blank.
//
// Prefab names (a copy is named "<name>(Clone)"): RestorePointItem, PerkItem, MissionFreightItem,
// MissionPasItem, JobsSingleMission, GarageVehicleItemRamka, GarageVehicleItemTresc (consist
// editor), WorkshopVehicleItemTresc (workshop), GarageSlot, GarageDisconectedDivider,
// ConsistEditorSelectedJobItem, RequiredWagonItem, OrIconItem, PasMissionScheduleHeaderBox,
// PasMissionScheduleBox, ConnectionVehicleItem, WorkshopVehicleItem (workshop popup row),
// VehicleItem (dealer row), SummaryItem, RailVehicleCargoBox (cargo row), PauseMissionItem,
// FuelIndicator, DetachButton, TutorialArrow; dialog buttons ModalWindowOrangeButton and
// ModalWindowGrayButton (Prefabs.cs), ModalWindowOrangeButtonWithPrice,
// ModalWindowGrayButtonWithPrice. Inside items, objects are named after the fields that hold
// them (loadCargoButton, fixBrakeButton, FixRefuelButton...).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Every UI prefab the panels copy, and the layout helpers of the UI scenes.
/// </summary>
public static class UiPrefabs
{
    public const string Folder = "Prefabs/UI/";

    /// <summary>Tutorial steps, as TutorialManager finds them (Resources, by id).</summary>
    public const string TutorialsFolder = "Tutorials/";

    public static readonly string[] TutorialIds =
    {
        "ProfilePerks", "TapJobs", "SelectJobFromList", "NextMission", "Congratulations", "AddRailcar",
        "SaveSquad", "Dealer", "DealerBuy", "SquadEditor", "EditSquad", "BackToMissions",
        "CloseWagonsDoors", "Fuel", "EngineDamage"
    };

    public static RectTransform ModalButton;
    public static RectTransform ModalGrayButton;
    public static RectTransform ModalPriceButton;
    public static RectTransform ModalGrayPriceButton;

    public static RectTransform RestorePointItem;
    public static RectTransform PerkItem;
    public static RectTransform MissionFreightItem;
    public static RectTransform MissionPasItem;
    public static RectTransform JobsSingleMission;
    public static RectTransform GarageVehicleItemRamka;
    public static RectTransform GarageVehicleItemTresc;
    public static RectTransform WorkshopVehicleItemTresc;
    public static RectTransform GarageSlot;
    public static RectTransform GarageDisconectedDivider;
    public static RectTransform ConsistEditorSelectedJobItem;
    public static RectTransform PasMissionScheduleHeaderBox;
    public static RectTransform PasMissionScheduleBox;
    public static RectTransform ConnectionVehicleItem;
    public static RectTransform WorkshopVehicleItem;
    public static RectTransform VehicleItem;
    public static RectTransform SummaryItem;
    public static RectTransform RailVehicleCargoBox;
    public static RectTransform PauseMissionItem;
    public static RectTransform FuelIndicator;
    public static RectTransform DetachButton;
    public static GameObject TutorialArrow;

    /// <summary>
    /// Builds and registers every UI prefab and tutorial step. Run it once after Engine.Reset and
    /// Prefabs.RegisterAll (the plain dialog buttons are Prefabs.cs's), before any scene is built.
    /// </summary>
    public static void RegisterAll()
    {
        ModalButton = Resources.Load<GameObject>(Prefabs.OrangeButtonPath).GetComponent<RectTransform>();
        ModalGrayButton = Resources.Load<GameObject>(Prefabs.GrayButtonPath).GetComponent<RectTransform>();
        ModalPriceButton = Register(Prefabs.CreateModalButton("ModalWindowOrangeButtonWithPrice", true));
        ModalGrayPriceButton = Register(Prefabs.CreateModalButton("ModalWindowGrayButtonWithPrice", true));

        RestorePointItem = Item<RestorePointItem>("RestorePointItem", null);
        PerkItem = Item<PerkItem>("PerkItem", null);
        MissionFreightItem = Item<MissionFreightItem>("MissionFreightItem", item => item.toggle = item.gameObject.AddComponent<Toggle>());
        MissionPasItem = Item<MissionPasItem>("MissionPasItem", item => item.toggle = item.gameObject.AddComponent<Toggle>());
        JobsSingleMission = Item<JobsSingleMission>("JobsSingleMission", item => item.toggle = item.gameObject.AddComponent<Toggle>());
        GarageVehicleItemRamka = Register(Prefab("GarageVehicleItemRamka"));
        GarageSlot = Item<GarageSlot>("GarageSlot", null);
        GarageDisconectedDivider = Register(Prefab("GarageDisconectedDivider"));
        GarageVehicleItemTresc = Item<GarageVehicleItem>("GarageVehicleItemTresc", item =>
        {
            item.gameObject.AddComponent<CanvasGroup>();
            item.gameObject.AddComponent<DragHandeler>();
            item.fixRefuelContainer = Node(item.transform, "FixRefuelButton");
            item.fixRefuelContainer.gameObject.AddComponent<Button>();
        }, go => OnClick(go.transform.Find("FixRefuelButton"), go.GetComponent<GarageVehicleItem>().FixRefuelClick));
        WorkshopVehicleItemTresc = Item<UIWorkshopVehicleItem>("WorkshopVehicleItemTresc", item =>
        {
            item.gameObject.AddComponent<CanvasGroup>();
            item.gameObject.AddComponent<DragHandeler>();
            item.fixRefuelContainer = Node(item.transform, "FixRefuelButton");
            item.fixRefuelContainer.gameObject.AddComponent<Button>();
        }, go => OnClick(go.transform.Find("FixRefuelButton"), go.GetComponent<UIWorkshopVehicleItem>().FixRefuelClick));

        RectTransform requiredWagonItem = Item<RequiredWagonItem>("RequiredWagonItem", null);
        RectTransform orIconItem = Register(Prefab("OrIconItem"));
        ConsistEditorSelectedJobItem = Item<UIConsistEditorSelectedJobItem>("ConsistEditorSelectedJobItem", item =>
        {
            item.requiredWagonItemPrefab = requiredWagonItem;
            item.orIconItemPrefab = orIconItem;
        });
        PasMissionScheduleHeaderBox = Register(Prefab("PasMissionScheduleHeaderBox"));
        PasMissionScheduleBox = Item<PasMissionScheduleBox>("PasMissionScheduleBox", null);
        ConnectionVehicleItem = Item<ConnectionVehicleItem>("ConnectionVehicleItem", null);
        WorkshopVehicleItem = Item<WorkshopVehicleItem>("WorkshopVehicleItem", item =>
        {
            item.FixBrakesPerPercentInapp = GameData.Inapp(GameData.Inapps.FixBrakesPerPercent);
            item.FixEnginePerPercentInapp = GameData.Inapp(GameData.Inapps.FixEnginePerPercent);
            item.RefuelPer10GallonsInapp = GameData.Inapp(GameData.Inapps.RefuelPer10Gallons);
        }, go =>
        {
            WorkshopVehicleItem item = go.GetComponent<WorkshopVehicleItem>();
            OnClick(item.fixBrakeButton.transform, item.FixBrakeClick);
            OnClick(item.fixEngineButton.transform, item.FixEngineClick);
            OnClick(item.refuelButton.transform, item.RefuelClick);
        });
        VehicleItem = Item<VehicleItem>("VehicleItem", item => item.toggle = item.gameObject.AddComponent<Toggle>(), go =>
        {
            VehicleItem item = go.GetComponent<VehicleItem>();
            // Selecting a row shows that vehicle; rows switched off by the group stay quiet.
            UnityEventTools.AddPersistentListener(item.toggle.onValueChanged, on =>
            {
                if (on)
                {
                    item.Click();
                }
            });
        });
        SummaryItem = Item<SummaryItem>("SummaryItem", null);
        RailVehicleCargoBox = Item<RailVehicleCargoSingleItem>("RailVehicleCargoBox", null, go =>
        {
            RailVehicleCargoSingleItem item = go.GetComponent<RailVehicleCargoSingleItem>();
            // A press starts loading (or unloading) until the wagon is full (or empty).
            UnityEventTools.AddPersistentListener(item.loadCargoButton.onClick, () => item.LoadCargoButtonDown(true));
            UnityEventTools.AddPersistentListener(item.unloadCargoButton.onClick, () => item.UnloadCargoButtonDown(true));
        });
        PauseMissionItem = Item<PauseMissionItem>("PauseMissionItem", null);
        FuelIndicator = Item<TrainFuelItem>("FuelIndicator", item => item.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 20f));
        DetachButton = Register(Prefab("DetachButton"));
        DetachButton.gameObject.AddComponent<Image>();
        DetachButton.gameObject.AddComponent<Button>();
        TutorialArrow = Register(Prefab("TutorialArrow")).gameObject;

        foreach (string id in TutorialIds)
        {
            TutorialData data = ScriptableObject.CreateInstance<TutorialData>();
            data.name = id;
            data.id = id;
            data.rects = new List<TutorialRect>();
            if (id == "AddRailcar")
            {
                // The consist editor points rects[1] at its end slot.
                data.rects.Add(new TutorialRect());
                data.rects.Add(new TutorialRect());
            }
            Resources.Register(TutorialsFolder + id, data);
        }
    }

    public static TutorialData Tutorial(string id)
    {
        return Resources.Load<TutorialData>(TutorialsFolder + id);
    }

    // ---- prefabs ----

    static RectTransform Register(GameObject prefab)
    {
        Resources.Register(Folder + prefab.name, prefab);
        return prefab.GetComponent<RectTransform>();
    }

    /// <summary>An empty UI prefab (a RectTransform).</summary>
    static GameObject Prefab(string name)
    {
        GameObject prefab = Engine.CreatePrefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    /// <summary>
    /// A list item: the component, the fields setup gives it, the other UI fields filled by Wire;
    /// wire (if any) connects the item's own buttons in each copy.
    /// </summary>
    static RectTransform Item<T>(string name, Action<T> setup, Action<GameObject> wire = null) where T : Component
    {
        GameObject prefab = Prefab(name);
        T item = prefab.AddComponent<T>();
        if (setup != null)
        {
            setup(item);
        }
        Wire(item);
        if (wire != null)
        {
            prefab.AddComponent<PrefabWiring>().wire = wire;
        }
        return Register(prefab);
    }

    static void OnClick(Transform button, UnityAction action)
    {
        UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, action);
    }

    // ---- layout helpers for the scenes ----

    /// <summary>A child UI object, parented before any component is added.</summary>
    public static RectTransform Node(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    /// <summary>A child holding a T, set up as a scene's UI element of that type would be.</summary>
    public static T Add<T>(Transform parent, string name) where T : Component
    {
        return (T)Element(parent, name, typeof(T));
    }

    /// <summary>
    /// A child holding the component: a Button gets an Image as its target graphic, a Slider a
    /// fill Image, a ScrollRect a content object.
    /// </summary>
    public static Component Element(Transform parent, string name, Type type)
    {
        RectTransform rect = Node(parent, name);
        if (type == typeof(RectTransform) || type == typeof(Transform))
        {
            return rect;
        }
        if (typeof(Selectable).IsAssignableFrom(type))
        {
            rect.gameObject.AddComponent<Image>();
        }
        Component component = rect.gameObject.AddComponent(type);
        if (component is Selectable selectable)
        {
            selectable.targetGraphic = rect.GetComponent<Image>();
        }
        if (component is Slider slider)
        {
            slider.fillRect = Node(rect, "Fill");
            slider.fillRect.gameObject.AddComponent<Image>();
        }
        if (component is ScrollRect scroll)
        {
            scroll.content = Node(rect, "Content");
        }
        return component;
    }

    /// <summary>A button with a label whose click runs action (an inspector-wired call).</summary>
    public static Button Button(Transform parent, string name, string label, UnityAction action)
    {
        Button button = Add<Button>(parent, name);
        Add<Text>(button.transform, "Text").text = label;
        if (action != null)
        {
            UnityEventTools.AddPersistentListener(button.onClick, action);
        }
        return button;
    }

    /// <summary>A button that opens a panel of the scene's PanelsManager by id.</summary>
    public static Button OpenButton(Transform parent, string name, string label, string panelId)
    {
        return Button(parent, name, label, () => Jalnovio.PanelsManager.Instance.Open(panelId));
    }

    /// <summary>A button that leaves the top panel (PanelsManager.Back).</summary>
    public static Button BackButton(Transform parent)
    {
        return Button(parent, "BackButton", "Back", () => Jalnovio.PanelsManager.Instance.Back());
    }

    /// <summary>
    /// Fills the still empty serialized fields of a game component that hold UI pieces, as the
    /// scene has them: each GameObject, RectTransform, Transform, UI element (Text, Button,
    /// Slider, Toggle, Image, ScrollRect, ToggleGroup, LayoutElement...), Animator or CanvasGroup
    /// field gets a child object named after the field; a list or array field an empty one
    /// (Unity never leaves them null). Game components and assets are left to the caller.
    /// </summary>
    public static void Wire(Component component)
    {
        for (Type type = component.GetType(); type != null && !(type.Namespace ?? "").StartsWith("UnityEngine"); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    || field.GetValue(component) != null)
                {
                    continue;
                }
                Type fieldType = field.FieldType;
                if (fieldType == typeof(GameObject))
                {
                    field.SetValue(component, Node(component.transform, field.Name).gameObject);
                }
                else if (!fieldType.IsAbstract && (fieldType == typeof(RectTransform) || fieldType == typeof(Transform)
                    || typeof(UIBehaviour).IsAssignableFrom(fieldType) || fieldType == typeof(Animator) || fieldType == typeof(CanvasGroup)))
                {
                    field.SetValue(component, Element(component.transform, field.Name, fieldType));
                }
                else if (fieldType.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                }
                else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(component, Activator.CreateInstance(fieldType));
                }
            }
        }
    }
}

/// <summary>
/// Stands in for the inspector wiring inside a prefab: Unity points a prefab's persistent calls
/// at each copy's own components, the stand-in's Instantiate keeps their targets, so each copy
/// wires its own events when it wakes.
/// </summary>
public class PrefabWiring : MonoBehaviour
{
    public Action<GameObject> wire;

    void Awake()
    {
        if (wire != null)
        {
            wire(gameObject);
        }
    }
}

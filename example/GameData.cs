// The start's game data: loads the data assets (src/Resources/Data) and fills the serialized
// lists that a Unity scene would give GameController and PerksManager.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game data as the scene's inspector would set it. The lists are kept in a fixed order, because
/// the game reads some entries by index: missionPointList[5] and pasMissionPointList[9] are the
/// points the tutorial forces, and the lock tables follow locoList and wagonList.
/// </summary>
public static class GameData
{
    public const string DataFolder = "Data/";

    /// <summary>Locomotives, in dealer order (Data/Locos).</summary>
    public static readonly string[] Locos = { "DU1800", "DF3300", "DP3200" };

    /// <summary>Wagons, in dealer order (Data/Wagons).</summary>
    public static readonly string[] Wagons = { "Hopper", "Boxcar", "TankWagon", "Flatcar", "Coach", "CoachFirst" };

    /// <summary>The consist a new profile starts with, front to back.</summary>
    public static readonly string[] FirstSquad = { "Locos/DU1800", "Wagons/Coach", "Wagons/Coach" };

    /// <summary>Freight mission points; index 5 is the tutorial's point next to the start.</summary>
    public static readonly string[] MissionPoints =
    {
        "AshfordColliery", "OakfieldSteelWorks", "StonebridgeGrainElevator",
        "HillcrestRefinery", "NorthgateHarbour", "KingsportYard"
    };

    /// <summary>Passenger stations; index 9 is the tutorial's station where the train starts.</summary>
    public static readonly string[] PasMissionPoints =
    {
        "Ashford", "Millbrook", "Oakfield", "Riverside", "Stonebridge",
        "Lakeview", "Hillcrest", "Westwood", "Northgate", "KingsportCentral"
    };

    public static readonly string[] PasRoutes =
    {
        "KingsportLocal", "KingsportStonebridge", "NorthgateExpress", "MillbrookLakeview",
        "OakfieldHillcrest", "HillcrestRiverside", "WestwoodNorthgate", "NorthgateKingsport"
    };

    public static readonly string[] Cities = { "Kingsport", "Millbrook", "Stonebridge", "Northgate" };

    public static readonly string[] Perks =
    {
        "FuelConsumption", "Damage", "Comfort", "Fines",
        "TransportPassengers", "TransportBulk", "TransportLiquids", "TransportGoods"
    };

    public const string EnvironmentConfigurationPath = DataFolder + "Config/EnvironmentConfiguration";

    /// <summary>Gem packs and the single priced services the HUD and workshop panels use.</summary>
    public static class Inapps
    {
        public const string RefuelPer10Gallons = DataFolder + "Inapps/RefuelPer10Gallons";
        public const string FixEnginePerPercent = DataFolder + "Inapps/FixEnginePerPercent";
        public const string FixBrakesPerPercent = DataFolder + "Inapps/FixBrakesPerPercent";
        public const string EmergencyRefuel = DataFolder + "Inapps/EmergencyRefuel";
        public const string FixEnginePerPercentEmergency = DataFolder + "Inapps/FixEnginePerPercentEmergency";
        public const string SpeedingPenalty = DataFolder + "Inapps/SpeedingPenalty";
        public const string Gems100 = DataFolder + "Inapps/Gems100";
        public const string Gems550 = DataFolder + "Inapps/Gems550";
        public const string Gems1200 = DataFolder + "Inapps/Gems1200";
    }

    /// <summary>
    /// Fills the controller's serialized fields. Call it before the controller's Start (for
    /// example on an inactive GameObject, activated afterwards), and after Prefabs.RegisterAll,
    /// since trainSpawner is the registered prefab.
    /// </summary>
    public static void Fill(GameController gc)
    {
        gc.environmentConfiguration = Resources.Load<EnvironmentConfiguration>(EnvironmentConfigurationPath);
        gc.locoList = LoadList<LocoObject>("Locos/", Locos);
        gc.wagonList = LoadList<WagonObject>("Wagons/", Wagons);
        gc.firstSquad = LoadList<RailVehicleObject>("", FirstSquad);
        gc.missionPointList = LoadList<MissionPointObject>("MissionPoints/", MissionPoints);
        gc.pasMissionPointList = LoadList<PasMissionPointObject>("PasMissionPoints/", PasMissionPoints);
        gc.pasRoutesList = LoadList<PasRouteObject>("PasRoutes/", PasRoutes);
        gc.citiesList = LoadList<CityObject>("Cities/", Cities);
        gc.allMissionPointPairs = new List<GameController.MissionPointPairData>();
        gc.freightMissionPointPairs = new List<GameController.MissionPointPairData>();
        gc.passengerMissionPointPairs = new List<GameController.MissionPointPairData>();
        gc.cityDistancePairs = new List<GameController.CityDistancePair>();
        gc.trainSpawnPoints = new List<TrainSpawnPoint>();
        gc.trainSpawner = Resources.Load<GameObject>(Prefabs.TrainSpawnerPath);
    }

    /// <summary>
    /// Gives the perks manager its perk list (each perk's asset name is its dictionary key).
    /// </summary>
    public static void Fill(PerksManager perksManager)
    {
        perksManager.perksSO = LoadList<PerkObject>("Perks/", Perks);
    }

    public static PerkObject Perk(string key)
    {
        return Resources.Load<PerkObject>(DataFolder + "Perks/" + key);
    }

    public static Inapp Inapp(string path)
    {
        return Resources.Load<Inapp>(path);
    }

    static List<T> LoadList<T>(string folder, string[] names) where T : Object
    {
        List<T> list = new List<T>();
        foreach (string name in names)
        {
            T asset = Resources.Load<T>(DataFolder + folder + name);
            if (asset == null)
            {
                Debug.LogError("Game data missing: " + DataFolder + folder + name);
            }
            list.Add(asset);
        }
        return list;
    }
}

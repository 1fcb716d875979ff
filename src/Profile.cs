using System;
using System.Collections.Generic;
using Jalnovio;

/// <summary>
/// One player's game: wallet and counters, owned vehicles, the driven squad and the squads left
/// on the map, the freight and passenger jobs, perks and unlocks. Saved and loaded by Profiles;
/// vehicles and missions appear in several lists as the same objects, and stay so after a load.
/// </summary>
[Serializable]
public class Profile
{
    /// <summary>
    /// Unique id of the profile, also its save slot.
    /// </summary>
    public string profileID;
    /// <summary>
    /// Number of saves so far; SaveProfile adds one before each save.
    /// </summary>
    public int lastSaveID;
    public ProfileData profileData;

    public List<PlayerRailVehicle> playerLocos;
    public List<PlayerRailVehicle> playerWagons;
    public PlayerSquad playerSquad;
    /// <summary>
    /// Squads detached from the train and left on the map.
    /// </summary>
    public List<PlayerSquad> playerSquads;

    public List<MissionSlot> CurrentMissions;
    public MissionSlot missionNow;
    public int selectedFreightMissionID = -1;
    public PasMission currentPasMission;
    public List<PasMission> pasMissions;

    /// <summary>
    /// Perk level by PerkObject.dictionaryKeyName.
    /// </summary>
    public Dictionary<string, int> perks;
    /// <summary>
    /// Locked flag by place in GameController.locoList / wagonList, read below the vehicle's level.
    /// </summary>
    public bool[] locoLockTable;
    public bool[] wagonLockTable;

    /// <summary>
    /// Experience needed per level step: level 2 at 100, 3 at 300, 4 at 600, L at 100 x (L-1) x L / 2.
    /// </summary>
    const int levelExpStep = 100;

    /// <summary>
    /// A new profile: fresh id, empty lists, every perk of the scene's PerksManager at level 0,
    /// every loco and wagon of GameController's lists locked.
    /// </summary>
    public Profile()
    {
        profileID = Guid.NewGuid().ToString("N");
        profileData = new ProfileData();
        playerLocos = new List<PlayerRailVehicle>();
        playerWagons = new List<PlayerRailVehicle>();
        playerSquad = new PlayerSquad();
        playerSquads = new List<PlayerSquad>();
        CurrentMissions = new List<MissionSlot>();
        perks = new Dictionary<string, int>();

        PerksManager perksManager = Singleton<PerksManager>.Instance;
        if (perksManager != null && perksManager.perksSO != null)
        {
            foreach (PerkObject perk in perksManager.perksSO)
            {
                perks[perk.dictionaryKeyName] = 0;
            }
        }

        GameController gameController = Singleton<GameController>.Instance;
        locoLockTable = NewLockTable(gameController != null && gameController.locoList != null ? gameController.locoList.Count : 0);
        wagonLockTable = NewLockTable(gameController != null && gameController.wagonList != null ? gameController.wagonList.Count : 0);
    }

    static bool[] NewLockTable(int count)
    {
        bool[] table = new bool[count];
        for (int i = 0; i < count; i++)
        {
            table[i] = true;
        }
        return table;
    }

    /// <summary>
    /// Level for the given experience, or for the profile's own when experience is negative; a
    /// new profile is level 1.
    /// </summary>
    public int GetPlayerLevel(int experience = -1)
    {
        if (experience < 0)
        {
            experience = profileData.playerExperience;
        }
        int level = 1;
        while (experience >= LevelExp(level + 1))
        {
            level++;
        }
        return level;
    }

    /// <summary>
    /// Share of the way from the current level to the next, 0..1.
    /// </summary>
    public float GetLevelFill(int experience = -1)
    {
        if (experience < 0)
        {
            experience = profileData.playerExperience;
        }
        int level = GetPlayerLevel(experience);
        int from = LevelExp(level);
        return (float)(experience - from) / (LevelExp(level + 1) - from);
    }

    /// <summary>
    /// Experience at which the next level starts.
    /// </summary>
    public int GetNextLevelExp()
    {
        return LevelExp(GetPlayerLevel() + 1);
    }

    static int LevelExp(int level)
    {
        return levelExpStep * (level - 1) * level / 2;
    }
}

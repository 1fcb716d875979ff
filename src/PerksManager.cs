/*
 * Reads and raises perk levels kept in the current profile's perks dictionary and turns them into
 * gameplay multipliers from PerkObject assets. A factor is the asset's bonus entry at the perk's
 * level, or 1 when no asset matches. AddPerkPoint spends one profile perk point to raise a level,
 * capped at maxPerkLevel, and then autosaves.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalnovio;
using System.Linq;

public class PerksManager : Singleton<PerksManager>
{

    public List<PerkObject> perksSO;
    /// <summary>
    /// Highest level a perk can reach; AddPerkPoint stops at it, so levels run from 0 to 3.
    /// </summary>
    int maxPerkLevel = 3;

    public int GetPerkLevel(string perkName)
    {
        int level;
        // A missing key leaves level at 0, so unknown perks count as level 0.
        GameController.Instance.currentProfile.perks.TryGetValue(perkName, out level);
        return level;
    }

    public int GetPerkLevel(PerkObject perkObject)
    {
        int level;
        GameController.Instance.currentProfile.perks.TryGetValue(perkObject.dictionaryKeyName, out level);
        return level;
    }

    public float GetPerkFactor(string perkName)
    {
        int perkLevel = GetPerkLevel(perkName);
        // Matches on dictionaryKeyName, the key AddPerkPoint writes and GetPerkSO looks up.
        PerkObject perk = perksSO.FirstOrDefault(n => perkName == n.dictionaryKeyName);

        if (perk != null)
        {
            // The level is used as an index, so bonus needs an entry for each level from 0 to
            // maxPerkLevel; for example, level 2 returns bonus[2].
            return perk.bonus[perkLevel];
        }

        return 1;
    }

    public float GetPerkFactor(PerkObject perkObject)
    {
        // Reads the level and matches the asset by dictionaryKeyName, like AddPerkPoint.
        int perkLevel = GetPerkLevel(perkObject.dictionaryKeyName);
        PerkObject perk = perksSO.FirstOrDefault(n => perkObject.dictionaryKeyName == n.dictionaryKeyName);

        if (perk != null)
        {
            return perk.bonus[perkLevel];
        }

        return 1;
    }

    public PerkObject GetPerkSO(string perkName)
    {
        foreach(PerkObject perk in perksSO)
        {
            if (perk.dictionaryKeyName == perkName)
                return perk;
        }
        return null;
    }

    public void AddPerkPoint(PerkObject perkObject)
    {
        int perkLevel = GetPerkLevel(perkObject);
        // Checks run in order: a stored level above the cap, a level at the cap, then no points
        // left; any failure logs and changes nothing.
        if(perkLevel > maxPerkLevel)
        {
            Debug.LogError("Perk level overfill");
            return;
        }
        if (perkLevel == maxPerkLevel)
        {
            Debug.LogError("Perk level full");
            return;
        }
        if(GameController.Instance.currentProfile.profileData.perkPoints <= 0)
        {
            Debug.LogError("Out of perk points");
            return;
        }
        GameController.Instance.currentProfile.perks[perkObject.dictionaryKeyName] += 1;
        GameController.Instance.currentProfile.profileData.perkPoints -= 1;
        // The level and point changes are saved right away.
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }

    //Perks getters

    public float GetFuelConsumptionFactor()
    {
        return GetPerkFactor("FuelConsumption");
    }

    public float GetDamageFactor()
    {
        return GetPerkFactor("Damage");
    }

    public float GetComfortFactor()
    {
        // Same factor as the other getters, also written to the log.
        float factor = GetPerkFactor("Comfort");
        Debug.Log("Comfort Perk Factor: " + factor.ToString());
        return factor;
    }

    public float GetFinesFactor()
    {
        float factor = GetPerkFactor("Fines");
        Debug.Log("Fines Perk Factor: " + factor.ToString());
        return factor;
    }

    public float GetPassengerBonusFactor()
    {
        return GetPerkFactor("TransportPassengers");
    }

    public float GetProductBonusFactor(ProductObject productSO)
    {
        // Products without a perk asset are unaffected and get factor 1.
        if(productSO.perk == null)
        {
            return 1;
        }
        return GetPerkFactor(productSO.perk.dictionaryKeyName);
    }

}

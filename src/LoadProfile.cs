/*
 * Loads the profile stored under the PlayerPrefs SlotId key, or builds a new one, hands it to
 * GameController, autosaves it and stores its ID back as SlotId. A loaded save counts as valid
 * only if it has a first loco and a first wagon. A new profile gets the first squad from
 * GameController.firstSquad plus the configured starting coins and gems.
 */
using UnityEngine;
using Jalnovio;

public class LoadProfile : MonoBehaviour
{
    [DisableEdit]
    public bool forceNewSave = false;

    /// <summary>
    /// Returns false only when the saved profile is missing or invalid, forceNewSave is off and the
    /// slot has earlier saves, so those saves are left in place; otherwise it returns true. With no
    /// SlotId key, the fresh Profile created below is used as a new profile.
    /// </summary>
    public bool Load()
    {
        bool createNewProfile = true;
        Profile profile = new Profile();
        if (PlayerPrefs.HasKey("SlotId"))
        {

            profile = Profiles.GetInstance().LoadProfile(PlayerPrefs.GetString("SlotId"), "profile", false);
            

            if (profile == null || !CheckIfSaveOk(profile))
            {
                if (forceNewSave == false && Profiles.GetInstance().GetPreviousList(PlayerPrefs.GetString("SlotId")).Count != 0)
                {
                    Debug.LogError("Load Profile failed");
                    return false;
                }
                Debug.LogError("Load Profile error, create new");
                profile = new Profile();
                createNewProfile = true;
                GameEvents.Instance.NewProfile();
                profile.profileID = PlayerPrefs.GetString("SlotId");
            }
            else
            {
                createNewProfile = false;
            }
        }

        // The profile is set first because SetFirstPlayerSquad reads it back from
        // GameController.Instance.currentProfile.
        GameController.Instance.SetProfile(profile);
        if (createNewProfile)
        {
            SetFirstPlayerSquad();

            profile.profileData.coins = GameController.Instance.environmentConfiguration.startCoinsValue;
            profile.profileData.gems = GameController.Instance.environmentConfiguration.startGemsValue;

            PlayerPrefs.SetInt("FirstPasMission", 1);
            
        }
		// Runs for loaded and new profiles alike, so a valid loaded save is written again straight
		// away.
		Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.AUTOSAVE);
        PlayerPrefs.SetString("SlotId", profile.profileID);

        return true;
    }

    bool CheckIfSaveOk(Profile profile)
    {
        if(profile.playerLocos == null || profile.playerLocos.Count == 0 || profile.playerLocos[0] == null)
        {
            Debug.LogError("EasySave error: player loco missing!");
            return false;
        }
        if(profile.playerWagons == null || profile.playerWagons.Count == 0 || profile.playerWagons[0] == null)
        {
            Debug.LogError("EasySave error: player wagons missing!");
            return false;
        }
        return true;
    }
    

    public static void SetFirstPlayerSquad()
    {
        if(GameController.Instance.currentProfile == null)
        {
            Debug.LogError("Current profile = null");
            return;
        }
        // Each entry is matched by its exact runtime type, so a subclass of WagonObject or
        // DieselLocoObject is logged as an error and skipped.
        foreach (var vehicleObject in GameController.Instance.firstSquad)
        {
            if (vehicleObject.GetType().Equals(typeof(WagonObject)))
            {
                PlayerRailVehicle wagon = new PlayerWagon((WagonObject)vehicleObject);
                GameController.Instance.currentProfile.playerWagons.Add(wagon);
                GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Add(wagon);
            }
            else if (vehicleObject.GetType().Equals(typeof(DieselLocoObject)))
            {
                PlayerRailVehicle loco = new PlayerDieselLoco((DieselLocoObject)vehicleObject);
                loco.Refuel();
                GameController.Instance.currentProfile.playerLocos.Add(loco);
                GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Add(loco);
            }
            else
            {
                Debug.LogError("Create first squad error");
            }
        }
    }
}

/*
 * Sets up the scene from the current profile when it starts: it spawns the player's train,
 * restores freight mission tracks and the passenger mission, then autosaves the profile every 30
 * seconds. Each step reads GameController.Instance.currentProfile, so a profile is expected to be
 * set already, as LoadProfile.Load does through SetProfile.
 */
using UnityEngine;
using Jalnovio;

public class InitProfile : MonoBehaviour
{
    private void Start()
    {
        SpawnTrain();
        InitFreightMissions();
        InitPasMission();

        // The first save comes after 30 seconds, then one every 30 seconds; Saver is found by its
        // name, so renaming it stops the autosave.
        InvokeRepeating("Saver", 30, 30);
    }


    private void SpawnTrain()
    {
        if (GameController.Instance.currentProfile == null)
        {
            Debug.LogError("Spawn train error! currentProfile = null");
            return;
        }

        if (GameController.Instance.currentProfile.playerSquad == null)
        {
            Debug.LogError("Spawn train error! playerSquad = null");
            return;
        }

        if (!GameController.Instance.currentProfile.playerSquad.ContainsLoco())
        {
            Debug.LogError("Spawn train warning! playerSquad.ContainsLoco() = false");
            // A squad without a locomotive gets the profile's first loco added; this relies on
            // playerLocos having at least one entry, which CheckIfSaveOk requires of loaded saves.
            GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Add(GameController.Instance.currentProfile.playerLocos[0]);
        }

        GameController.Instance.SpawnTrain(GameController.Instance.currentProfile.playerSquad, null, true, null);
    }

    private void InitFreightMissions()
    {
        if (GameController.Instance.currentProfile != null && GameController.Instance.currentProfile.CurrentMissions != null && GameController.Instance.currentProfile.CurrentMissions.Count > 0)
        {
            foreach (MissionSlot missionSlot in GameController.Instance.currentProfile.CurrentMissions)
            {
                TracksManager.Instance.SetTracks(missionSlot);
            }
            GameEvents.Instance.DisplayFreightMission(GameController.Instance.GetSelectedFreightMission());
        }
        // Wagon locks are checked even when the profile has no missions.
        GameController.Instance.CheckWagonsForLock();
    }

    private void InitPasMission()
    {
        if (GameController.Instance.currentProfile != null && GameController.Instance.currentProfile.currentPasMission != null)
        {
            // Station objects are set on the mission before it is selected and shown.
            GameController.Instance.currentProfile.currentPasMission.SetStationsGO();
            TrainStationPassengersManager.Instance.SelectPasMission(GameController.Instance.currentProfile.currentPasMission, false);
            GameEvents.Instance.PasMissionElementChange(GameController.Instance.currentProfile.currentPasMission);
        }

    }

    void Saver()
    {
        if (GameController.Instance.currentProfile != null)
        {
            Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);


        }
        else
        {
            Debug.LogError("Saver: currentProfile = null");
        }
    }
}

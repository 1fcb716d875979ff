/*
 * Three seconds after start, opens the Missions panel while the profile's lastSaveID is below 3;
 * otherwise it opens the SquadGarage panel if the squad has no loco.
 */
using UnityEngine;
using Jalnovio;

public class MissionPanelInit : MonoBehaviour
{
    private void Start()
    {
        Invoke("OpenMissionPanel", 3);
    }

    void OpenMissionPanel()
    {
        if (GameController.Instance.currentProfile.lastSaveID < 3)
        {
            PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("Missions"));
        }
        else if(!GameController.Instance.currentProfile.playerSquad.ContainsLoco())
        {
            PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("SquadGarage"));
        }
        
    }
}

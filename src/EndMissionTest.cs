/*
 * Debug shortcut: on the Home key, takes the current profile's first cargo mission slot and its
 * passenger mission and opens the "MissionCompleted" panel with both passed under fixed keys.
 * Nothing opens when neither mission exists.
 */
using UnityEngine;
using Jalnovio;
using System.Collections.Generic;

public class EndMissionTest : MonoBehaviour
{
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Home))
        {
            MissionSlot cargo = null;
            // A null mission list leaves cargo null; otherwise the first slot stands for the cargo
            // mission.
            if (Singleton<GameController>.Instance.currentProfile.CurrentMissions != null)
            {
                cargo = Singleton<GameController>.Instance.currentProfile.CurrentMissions[0];
            }

            PasMission passenger = Singleton<GameController>.Instance.currentProfile.currentPasMission;

            if (cargo == null && passenger == null)
                return;

            Dictionary<string, object> panelParams = new Dictionary<string, object>(2);
            // Either value may be null here, since only both being null stops the panel.
            panelParams.Add("misjaTowarowa", cargo);
            panelParams.Add("misjaPasazerska", passenger);

            PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("MissionCompleted"), panelParams);
        }
    }
}

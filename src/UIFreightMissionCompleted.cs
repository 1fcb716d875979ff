/*
 * Panel shown when a freight mission ends. On Open it takes the MissionSlot passed under the
 * "misja" key and writes its cargo name, source, destination and distance into the text fields. It
 * then removes that mission from the current profile's CurrentMissions and clears missionNow.
 * Pause and Close deactivate the object, and Resume reactivates it without filling the texts
 * again.
 */
using Jalnovio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFreightMissionCompleted : SimplePanel
{
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        // Base Open runs before the texts are filled and the mission is removed.
        base.Open(panelParams);

        ShowPanel(panelParams);

    }

    public override void Resume()
    {
        // Shows the texts filled on Open again; ShowPanel needs the mission parameters.
        gameObject.SetActive(true);
    }

    public override void Pause()
    {
        HidePanel();
    }

    public override void Close()
    {
        HidePanel();
    }

    public Text cargoName;
    public Text carsCountValue;
    public Text sourceName;
    public Text destinationName;
    public Text distanceValue;

    /// <summary>
    /// Without params nothing is displayed and no job is removed.
    /// </summary>
    private void ShowPanel(Dictionary<string, object> panelParams = null)
    {
        if (panelParams == null)
            return;

        object jakasMisja;
        panelParams.TryGetValue("misja",out jakasMisja);
        MissionSlot tempMission = ((MissionSlot)jakasMisja);

        cargoName.text = tempMission.product.productName;
        sourceName.text = tempMission.missionPoint.pointName;
        destinationName.text = tempMission.destination.pointName;
        distanceValue.text = tempMission.GetFormattedTotalDistance();

        // The texts are filled before the removal, so the panel still shows a mission that is no
        // longer in CurrentMissions.
        Singleton<GameController>.Instance.currentProfile.CurrentMissions.Remove(tempMission);
        
        Singleton<GameController>.Instance.currentProfile.missionNow = null;

    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }
}

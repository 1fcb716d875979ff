using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One freight job row of UIMissions; turning its toggle on selects the job.
/// </summary>
public class MissionFreightItem : MonoBehaviour
{
    public Text missionInfoUI;
    public Text profitUI;
    public Text distanceUI;
    public Toggle toggle;
    public MissionSlot freightMission;
    public UIMissions panel;

    public void Build()
    {
        missionInfoUI.text = freightMission.GetFormattedMissionInfo();
        profitUI.text = freightMission.GetProfit().ToString();
        distanceUI.text = freightMission.GetFormattedTotalDistance();
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool isOn)
    {
        if (isOn)
        {
            panel.FreigtMissionClick(freightMission);
        }
    }
}

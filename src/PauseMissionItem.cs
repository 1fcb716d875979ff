using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One taken freight job in the pause panel; its button makes the job the displayed one.
/// </summary>
public class PauseMissionItem : MonoBehaviour
{
    public Text missionInfoUI;
    public Button button;
    public MissionSlot freightMission;
    public UIPause panel;

    public void Build()
    {
        missionInfoUI.text = freightMission.GetFormattedMissionInfo();
        button.onClick.AddListener(() => panel.ClickItem(this));
    }
}

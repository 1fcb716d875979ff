using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One freight job row of UIJobs; turning its toggle on previews the job.
/// </summary>
public class JobsSingleMission : MonoBehaviour
{
    public Text missionInfoUI;
    public Toggle toggle;
    public MissionSlot mission;
    public UIJobs uiJobs;

    public void Build(bool selected)
    {
        missionInfoUI.text = mission.GetFormattedMissionInfo();
        toggle.isOn = selected;
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool isOn)
    {
        if (isOn)
        {
            uiJobs.PreviewJob(mission);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One passenger job row of UIPasJobs; turning its toggle on shows the job's schedule.
/// </summary>
public class PasJobsSingleMission : MonoBehaviour
{
    public Text routeNameUI;
    public Toggle toggle;
    public PasMission mission;
    public UIPasJobs uiPasJobs;

    public void Build(bool selected)
    {
        routeNameUI.text = mission.GetFormattedRouteName();
        toggle.isOn = selected;
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool isOn)
    {
        if (isOn)
        {
            uiPasJobs.DisplaySchedule(mission);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One passenger job row of UIMissions; turning its toggle on selects the job.
/// </summary>
public class MissionPasItem : MonoBehaviour
{
    public Text routeNameUI;
    public Text profitUI;
    public Text distanceUI;
    public Toggle toggle;
    public PasMission pasMission;
    public UIMissions panel;

    public void Build()
    {
        routeNameUI.text = pasMission.GetFormattedRouteName();
        profitUI.text = pasMission.GetProfit().ToString();
        distanceUI.text = pasMission.GetFormattedTotalNissionDistance();
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool isOn)
    {
        if (isOn)
        {
            panel.pasMissionClick(pasMission);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward row of the mission-complete summary; its amounts count up with Animate.
/// </summary>
public class SummaryItem : MonoBehaviour
{
    public Text nameUI;
    public Text coinsUI;
    public Text expUI;
    public Text crystalsUI;
    public UIMissionCompleted.MissionCompleteDetailsItem item;

    public void Build()
    {
        nameUI.text = item.name;
        Animate(0f);
    }

    /// <summary>
    /// value runs from 0 to 1; at 1 the row shows the full amounts.
    /// </summary>
    public void Animate(float value)
    {
        coinsUI.text = ((int)(item.coins * item.multiplier * value)).ToString();
        expUI.text = ((int)(item.exp * value)).ToString();
        crystalsUI.text = ((int)(item.crystals * value)).ToString();
    }
}

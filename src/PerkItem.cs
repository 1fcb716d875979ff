using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One perk of the profile screen; its button spends a perk point on the perk.
/// </summary>
public class PerkItem : MonoBehaviour
{
    public Text perkNameUI;
    public Text descriptionUI;
    public Text levelUI;
    public Button addPointButton;
    public PerkObject perkSO;
    public UIProfile panel;

    public void Build()
    {
        perkNameUI.text = perkSO.perkName;
        descriptionUI.text = perkSO.description;
        levelUI.text = PerksManager.Instance.GetPerkLevel(perkSO).ToString();
        addPointButton.onClick.AddListener(AddPointClick);
    }

    void AddPointClick()
    {
        PerksManager.Instance.AddPerkPoint(perkSO);
        levelUI.text = PerksManager.Instance.GetPerkLevel(perkSO).ToString();
        panel.DisplayPerkPointsValue();
    }
}

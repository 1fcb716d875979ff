/*
 * Shows the player's level, experience fill and perk points, plus one item for each perk in
 * PerksManager.Instance.perksSO. Open and Resume rebuild this through ShowPanel, while Pause and
 * Close clear the perk items and hide the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class UIProfile: SimplePanel
{
	public Text levelValueUI;
	public Slider expSlider;
	public Text perkPointsValueUI;
	public RectTransform perkItemPrefab;
	public RectTransform perksContainer;

	/// <summary>
	/// Set in ShowPanel and read by DisplayPerkPointsValue, which is public and can be reached
	/// through each PerkItem's panel reference.
	/// </summary>
	Profile profile;

	public override void Open(Dictionary<string, object> panelParams = null)
	{
		base.Open(panelParams);
		ShowPanel();
	}

	public override void Resume()
	{
		ShowPanel();
		// Unlike Open, this passes no panel parameters to the base class.
		base.Open();
	}

	public override void Pause()
	{
		HidePanel();
		base.Close();
	}

	public override void Close()
	{
		HidePanel();
		base.Close();
	}

	private void HidePanel()
	{
		UIUtils.ClearContainer(perksContainer);
		gameObject.SetActive(false);
	}

	private void ShowPanel()
	{
		profile = GameController.Instance.currentProfile;

		levelValueUI.text = profile.GetPlayerLevel().ToString();
		expSlider.normalizedValue = profile.GetLevelFill();
		DisplayPerkPointsValue();
		DisplayPerks();
		TutorialManager.ShowTutorialPopup("ProfilePerks");
	}

	public void DisplayPerkPointsValue()
	{
		perkPointsValueUI.text = profile.profileData.perkPoints.ToString();
	}

	private void DisplayPerks()
	{
		UIUtils.ClearContainer(perksContainer);
		foreach (PerkObject perk in PerksManager.Instance.perksSO)
		{
			var rectTransform = UIUtils.InstantiateItem(perkItemPrefab, perksContainer);
			PerkItem perkItem = rectTransform.GetComponent<PerkItem>();
            perkItem.perkSO = perk;
			perkItem.panel = this;
			perkItem.Build();
		}
	}
}

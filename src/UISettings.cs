/*
 * A settings panel whose sliders are loaded from GameSettings each time it is shown or resumed and
 * written back whenever they change. Showing also activates the object and hides the iCloud button
 * when one is assigned. When the bottom bar is marked invisible, the container is moved and shrunk
 * and the bar is turned off.
 */
using UnityEngine;
using Jalnovio;
using UnityEngine.UI;
public class UISettings : Panel
{

    public Slider soundSlider;
    public Slider musicSlider;
    public GameObject bottomBar;
    public RectTransform container;
    public GameObject iCloudButton;

    public bool boottomBarVisible = true;

    public override void Open(System.Collections.Generic.Dictionary<string, System.Object> panelParams = null)
    {
        base.Open(panelParams);
        ShowPanel();
    }

    public override void Close()
    {
        HidePanel();
    }

    public override void Pause()
    {
        HidePanel();
    }

    public override void Resume()
    {
        ShowPanel();
    }

    private void ShowPanel()
    {
        this.gameObject.SetActive(true);
        
        if(iCloudButton != null)
        {
			iCloudButton.SetActive (false);
        }

        // Reading the stored values on every show keeps the sliders in step with GameSettings,
        // even if those values changed elsewhere while the panel was hidden.
        soundSlider.value = GameSettings.GetInstance().GetSoundValue();
        musicSlider.value = GameSettings.GetInstance().GetMusicValue();
        
        if(boottomBarVisible == false)
        {
            // The container is lowered by 35 units and made 70 units smaller than its anchors.
            // Nothing in ShowPanel undoes this when the flag is true again.
            container.localPosition = new Vector3(0, -35, 0);
            container.anchoredPosition = new Vector2(0, -35);
            container.sizeDelta = new Vector2(0, -70);
            bottomBar.SetActive(false);
        }
    }

    private void HidePanel()
    {
        this.gameObject.SetActive(false);
    }

    public void ClosePanel()
    {
        Jalnovio.PanelsManager.Instance.Back();
    }

	public void SoundChanged()
	{
		// Each slider change callback writes the current value straight to GameSettings.
		GameSettings.GetInstance().SetSoundValue(soundSlider.value);
	}

	public void MusicChanged()
	{
		GameSettings.GetInstance().SetMusicValue(musicSlider.value);
	}

    public void Back()
    {
        Jalnovio.PanelsManager.Instance.Back();
    }
}

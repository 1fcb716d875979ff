/*
 * Credits panel that shows the app version and opens pages, a mail link and a rating page taken
 * from the game controller's environment configuration. Open and Resume show it and refresh the
 * version text; Pause and Close only deactivate its GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

using Jalnovio;

public class UICredits : Panel {

	public UnityEngine.UI.Text version;

	public override void Open (Dictionary<string,object> panelParams = null)
	{
		base.Open (panelParams);
		ShowPanel ();
	}
	
	public override void Resume ()
	{
		ShowPanel ();
	}
	
	public override void Pause ()
	{
		HidePanel ();
	}
	
	public override void Close ()
	{
		HidePanel ();
	}
	
	void ShowPanel()
	{
	  version.text = "v "+Application.version;
	  gameObject.SetActive (true);
	}
	
	void HidePanel()
	{
      gameObject.SetActive (false);
    }

    public void OpenDevPage()
    {
        Application.OpenURL(Singleton<GameController>.Instance.environmentConfiguration.devPage);
    }

    public void OpenHomePage()
    {
        Application.OpenURL(Singleton<GameController>.Instance.environmentConfiguration.homepage);
    }

    public void OpenSupportEmail()
    {
        // The mailto: prefix has the system open a mail client addressed to the configured support
        // address.
        Application.OpenURL("mailto:"+Singleton<GameController>.Instance.environmentConfiguration.supportEmail);
    }

    public void OpenFanpage()
    {
        Application.OpenURL(Singleton<GameController>.Instance.environmentConfiguration.fanpageUrl);
    }

    public void OpenRate()
    {
        // Uses the Android rating URL on every platform.
        Application.OpenURL(Singleton<GameController>.Instance.environmentConfiguration.rateUrlAndroid);
    }
}

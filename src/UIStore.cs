/*
 * Shows and hides a store panel by toggling its GameObject as the panel manager opens, resumes,
 * pauses or closes it, and sends its back and profile actions through the shared PanelsManager
 * instance.
 */
using System.Collections.Generic;
using Jalnovio;
using UnityEngine;

public class UIStore : Panel
{
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        base.Open(panelParams);
        ShowPanel();
    }

    public override void Resume()
    {
        ShowPanel();
    }

    public override void Pause()
    {
        HidePanel();
    }

    public override void Close()
    {
        HidePanel();
    }

    private void ShowPanel()
    {
        this.gameObject.SetActive(true);
    }

    private void HidePanel()
    {
        this.gameObject.SetActive(false);
    }
    
    public void ClosePanel()
    {
        // Calls Back rather than Close, leaving the navigation change to the manager.
        PanelsManager.Instance.Back();
    }
    
    public void OpenProfile()
    {
        PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("Profile"));
    }
}

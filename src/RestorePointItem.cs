using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

/// <summary>
/// One earlier save in UIRestoreProfile. Its button makes that save the slot's current profile
/// (the one Play loads) and goes back.
/// </summary>
public class RestorePointItem : MonoBehaviour
{
    public Text fileNameUI;
    public Button restoreButton;
    public string profileId;
    public string fileName;

    public void Build()
    {
        fileNameUI.text = fileName;
        restoreButton.onClick.AddListener(RestoreClick);
    }

    void RestoreClick()
    {
        Profile profile = Profiles.GetInstance().LoadProfile(profileId, fileName);
        Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.AUTOSAVE);
        PanelsManager.Instance.Back();
    }
}

/*
 * Moves the player profile between local storage and iCloud through the Profiles singleton, and
 * reports each outcome in the shared ModalWindow. Opening, resuming, pausing and closing only
 * switch the panel's game object on or off. A successful load stores the cloud profile's id under
 * the SlotId PlayerPrefs key, and SaveToIcloud reads that same key to pick the local profile it
 * uploads.
 */
using UnityEngine;
using Jalnovio;

public class ICloudPopup : Panel {
  public UnityEngine.UI.Button saveButton;
  public RectTransform okButton;
	
  public override void Open(System.Collections.Generic.Dictionary<string, object> panelParams = null) {
    base.Open(panelParams);
    ShowPanel();
  }

  public override void Close() {
    HidePanel();
  }

  public override void Pause() {
    HidePanel();
  }

  public override void Resume() {
    ShowPanel();
  }

  void ShowPanel() {
    gameObject.SetActive(true);
  }
	
  void HidePanel() {
    gameObject.SetActive(false);
  }

  public void LoadFromIcloud() {
    Profile profile = Profiles.GetInstance().LoadProfileCloud();
    // A null profile is the failure signal; on success SlotId is overwritten, so later local loads
    // and uploads use the cloud profile's id.
    if(profile != null) {
      PlayerPrefs.SetString("SlotId", profile.profileID);
      ShowWindowProfileLoadSuccess();
      PanelsManager.Instance.Back();
    } else {
      ShowWindowProfileLoadFail();
    }
  }

  //Okno - wczytywanie z iCloud: sukces, profil załadowany
  void ShowWindowProfileLoadSuccess() {
    // Initialize is called before the description and button are set.
    ModalWindow mw = ModalWindow.Instance;
    mw.Initialize();
    mw.SetDescription("Your profile has been loaded from iCloud");
    mw.AddButton(okButton, "ok");
    mw.Show();
  }

  //Okno - wczytywanie z iCloud: niepowodzenie
  void ShowWindowProfileLoadFail() {
    ModalWindow mw = ModalWindow.Instance;
    mw.Initialize();
    mw.SetDescription("The game has encountered a problem while retrieving data from iCloud and your profile has not been loaded");
    mw.AddButton(okButton, "ok");
    mw.Show();
  }

  public void SaveToIcloud() {
    Profile activeProfile = new Profile();
    // With no SlotId key there is no local profile to upload, so only a notice is shown and the
    // panel stays open.
    if(PlayerPrefs.HasKey("SlotId")) {
      activeProfile = Profiles.GetInstance().LoadProfile(PlayerPrefs.GetString("SlotId"), "profile");
      Profiles.GetInstance().SaveProfileToCloud(activeProfile);
      ModalWindow mw = ModalWindow.Instance;
      mw.Initialize();
      mw.SetDescription("Your profile has been saved to iCloud.");
      mw.AddButton(okButton, "ok");
      mw.Show();
      // Back runs right after Show, so the confirmation appears as the panel is left.
      PanelsManager.Instance.Back();
    } else {
      ModalWindow mw = ModalWindow.Instance;
      mw.Initialize();
      mw.SetDescription("You don't have any saved games");
      mw.AddButton(okButton, "ok");
      mw.Show();
    }
  }	
}

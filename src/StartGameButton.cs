using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class StartGameButton : MonoBehaviour,IPointerClickHandler   
{

    public Text playerNameInput;

    public void OnPointerClick(PointerEventData eventData)
    {

        // Nothing happens while the name field is empty.
        if (playerNameInput.text != string.Empty)
        {
            // "SlotId" is the active profile's key, written by every start of a profile.
            if (MGPlayerPrefs.HasKey("SlotId"))
            {

                Profile profile = Profiles.GetInstance().GetProfileByID(MGPlayerPrefs.GetString("SlotId"));

                Jalnovio.Singleton<GameController>.Instance.SetProfile(profile);

            }else
            {
                
                Profile profile = new Profile();

                // The profile is set before it gets its first squad, starting coins and gems; all
                // are filled in before the autosave below.
                Jalnovio.Singleton<GameController>.Instance.SetProfile(profile);
                LoadProfile.SetFirstPlayerSquad();

                profile.profileData.coins = Jalnovio.Singleton<GameController>.Instance.environmentConfiguration.startCoinsValue;
                profile.profileData.gems = Jalnovio.Singleton<GameController>.Instance.environmentConfiguration.startGemsValue;

                Profiles.GetInstance().SaveProfile(profile , Profiles.SaveType.AUTOSAVE);
                PlayerPrefs.SetString("SlotId", profile.profileID);

            }

            // Loaded only after a profile has been set, so the pre-game screen has a current
            // profile; through PanelsManager, as Play does, so the menu's pause ends and the map
            // is told it has loaded.
            Jalnovio.PanelsManager.Instance.OpenScene("PreGame");

        }

    }


}

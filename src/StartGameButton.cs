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
            if (MGPlayerPrefs.HasKey("currentProfile"))
            {

                Profile p = Profiles.GetInstance().GetProfileByID(MGPlayerPrefs.GetString("currentProfile"));

                Jalnovio.Singleton<GameController>.Instance.SetProfile(p);

            }else
            {
                
                Profile p = new Profile();

                // The profile is set before it gets its starting coins and gems; both are filled
                // in before the autosave below.
                Jalnovio.Singleton<GameController>.Instance.SetProfile(p);

                p.profileData.coins = Jalnovio.Singleton<GameController>.Instance.environmentConfiguration.startCoinsValue;
                p.profileData.gems = Jalnovio.Singleton<GameController>.Instance.environmentConfiguration.startGemsValue;

                Profiles.GetInstance().SaveProfile(p , Profiles.SaveType.AUTOSAVE);

            }

            // Loaded only after a profile has been set, so the pre-game screen has a current
            // profile.
            SceneManager.LoadScene("PreGame");

        }

    }


}

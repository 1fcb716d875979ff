/*
 * A profile panel that the panel framework opens, pauses, resumes and closes; showing it refreshes
 * the coin label from the current profile, destroys every child under items and activates the
 * object, while hiding just deactivates it. Outside the garage, Open unloads streamed assets when
 * a stream manager exists and selects the profile view, whereas Resume selects the assistants
 * view. ChangePanel switches between the perks and assistants sub-panels and sets the trucks
 * animator's IsProfile flag to match. While enabled, the panel listens for coin changes and counts
 * the label up or down to the new total.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalnovio;

public class UIProfileObsolete : Panel
{
    public UnityEngine.UI.Text companyName;
    public UnityEngine.UI.Text levelNo;
    public UnityEngine.UI.Slider exp;
    public UnityEngine.UI.Text nextLevelExp;
    public UnityEngine.UI.Text perkPoints;
    public RectTransform items;
    public RectTransform perkPrefab;
    public Animator trucksAnimator;
    public GameObject perksPanel;
    public GameObject assistantsPanel;
    public UnityEngine.UI.Text currentCrystals;
    public UnityEngine.UI.Text currentCoins;

    [SerializeField]
    private float animationTime = 0.5f;
    [SerializeField]
    private bool animateCoins = true;

    public bool isGarage = false;

    private string lastState;

    public override void Open(Dictionary<string, System.Object> panelParams = null)
    {
        // The base Open runs before ShowPanel so the framework's own state is set before the
        // panel's content is rebuilt and shown.
        base.Open(panelParams);
        ShowPanel();
        
        if (isGarage == false)
        {
            MGStreamManager streamManager = MGStreamManager.GetInstance();

            if (streamManager != null)
            {
                MGStreamManager.GetInstance().UnloadAssets(false);
            }

            ChangePanel("profile");
        }
    }

    public override void Resume()
    {
        // Resume goes through base.Open with no parameters, then rebuilds the panel the same way
        // Open does.
        base.Open(null);
        ShowPanel();

        if (isGarage == false)
        {
            ChangePanel("assistants");
        }
    }

    public override void Close()
    {
        HidePanel();
    }

    public override void Pause()
    {
        HidePanel();
    }

    private void ShowPanel()
    {
        var profile = GameController.Instance.currentProfile;

        if (profile != null)
        {
            currentCoins.text = profile.profileData.coins.ToString();

            // Children are walked from last to first, so with three children the loop destroys
            // indices 2, 1 and 0; this clearing only happens when a current profile exists.
            var lastIndex = items.childCount - 1;
            for(var i = lastIndex; i >= 0; i--)
            {
                Destroy(items.GetChild(i).gameObject);
            }
        }
        
        // The panel is activated even when there is no current profile, in which case the coin
        // label keeps whatever text it had.
        this.gameObject.SetActive(true);
    }

    public void ChangePanel(string panelName)
    {
        // Any name other than "assistants", including "profile", takes the default branch: perks
        // shown, assistants hidden, IsProfile true.
        switch (panelName)
        {
            case "assistants":
                perksPanel.SetActive(false);
                assistantsPanel.SetActive(true);
                trucksAnimator.SetBool("IsProfile", false);
                break;
            default:
                perksPanel.SetActive(true);
                assistantsPanel.SetActive(false);
                trucksAnimator.SetBool("IsProfile", true);
                break;
        }

        // The requested name is stored as given, even when it fell to the default branch.
        lastState = panelName;
    }

    private void HidePanel()
    {
        this.gameObject.SetActive(false);
    }

    public void PressInviteFriendsButton()
    {
       
    }

    public void PressTwitterButton()
    {

    }

    public void PressFacebookButton()
    {

    }

    public void PressLeaderboardButton()
	{

	}

	public void ExpPiontUpdate()
	{
		
	}

    void OnEnable()
    {
        // Because ShowPanel and HidePanel toggle the whole object, this subscription exists only
        // while the panel is visible.
        MGPaymentSystem.OnCoinChange += UpdateCoins;
    }

    void OnDisable()
    {
        // Removing the handler here balances the += in OnEnable, so a hidden panel does not
        // receive coin events.
        MGPaymentSystem.OnCoinChange -= UpdateCoins;
    }

    private void UpdateCoins()
    {
        int coins = GameController.Instance.currentProfile.profileData.coins;
        if(animateCoins == true)
        {
            int old = 0;
            // The tween starts from the number currently shown, so a label of "100" and a new
            // total of 250 counts up from 100 to 250 over animationTime seconds.
            if (int.TryParse(currentCoins.text, out old))
            {
                LeanTween.value(currentCoins.gameObject, old, coins, animationTime).setOnUpdate((float val) =>
                {
                    // Each tween step truncates the float to an int, so 149.8 is shown as 149.
                    currentCoins.text = ((int)val).ToString();
                }).setUseEstimatedTime(true);
            }
            else
            {
                // Text that does not parse as an int, such as an empty label, is replaced at once
                // with no animation.
                currentCoins.text = coins.ToString();
            }
        }
        else
        {
            currentCoins.text = coins.ToString();
        }
    }

    private void Testing()
	{
		// Loads the profile whose ID is stored under "currentProfile"; without that key it creates
		// a new profile seeded with the configured start coins and gems and autosaves it.
		if (MGPlayerPrefs.HasKey("currentProfile") == true)
		{
			Profile profile = Profiles.GetInstance().GetProfileByID(MGPlayerPrefs.GetString("currentProfile"));

			GameController.Instance.currentProfile = profile;
		}
		else
		{
			Profile profile = new Profile();

			GameController.Instance.currentProfile = profile;

			profile.profileData.coins = GameController.Instance.environmentConfiguration.startCoinsValue;
			profile.profileData.gems = GameController.Instance.environmentConfiguration.startGemsValue;
			                                                                                     
            Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.AUTOSAVE);
		}
	}

   
    public void LoginToFacebook()
    {
        
    }

    public void ClosePanel()
    {

        // In the garage the panel steps back through the panel manager; elsewhere it asks the
        // manager to close.
        if (isGarage == true)
        {
            Jalnovio.PanelsManager.Instance.Back();
        }
        else
        {
            Jalnovio.PanelsManager.Instance.Close();
        }
    }
}

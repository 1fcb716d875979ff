/*
 * Main menu panel whose Play button loads the saved profile through loadProfile and, on success,
 * opens the PreGame scene. If loading fails or loadProfile is unassigned, a modal window offers
 * two choices: opening the Restore panel, or creating a new profile. Creating a new profile sets
 * forceNewSave and runs Play again. Open and Resume show the object, and Pause and Close hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Jalnovio;

public class UIMenu : Panel
{
    public override void Open(Dictionary<string, object> panelParams = null)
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
        gameObject.SetActive(true);
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public LoadProfile loadProfile;
    [Header("Load failed")]
    public GameObject restorePanel;
    public RectTransform rightButton;
    public RectTransform leftButton;

    public void PlayClick()
    {
        bool success = false;


        if (loadProfile != null)
        {
            success = loadProfile.Load();
        }
        else
        {
            // With no loadProfile, success stays false and the failure window is shown.
            Debug.LogError("Load profile script = null");
        }


        if (success)
        {
            PanelsManager.Instance.OpenScene("PreGame");
        }
        else
        {
            LoadSaveFail();
        }
    }

    private void LoadSaveFail()
    {
        ModalWindow window = ModalWindow.Instance;
        window.Initialize();
        window.SetDescription("Your last save file was corrupted. Please pick one of your previous save files?");

        UnityEvent leftCallback = new UnityEvent();
        // Each callback hides the window before going on, so the window is closed before Restore
        // opens or Play is retried.
        leftCallback.AddListener(() =>
        {
            window.Hide();
            OpenRestorePanel();
        });

        UnityEvent rightCallback = new UnityEvent();
        rightCallback.AddListener(() =>
        {
            window.Hide();
            CreateNewProfile();
        });

        window.AddButton(leftButton, "load previous save", leftCallback, "loadButton");
        window.AddButton(rightButton, "create new profile", rightCallback, "newProfileButton");
        window.Show();
    }

    void CreateNewProfile()
    {
        // If loadProfile is null, the retry fails again and the same window reappears.
        if (loadProfile != null) loadProfile.forceNewSave = true;
        PlayClick();
    }

    void OpenRestorePanel()
    {
        PanelsManager.Instance.Open("Restore");
    }

    public void DeleteProfile()
    {
        Profiles.DeleteProfile();
    }

}

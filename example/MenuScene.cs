// The "Menu" scene, built in code as Unity would load it: the game controller (kept across
// scenes), the event hub, the perks, the menu panels under PanelsManager and the dialog. The
// Menu panel is opened once the scene is built.
//
// Object names for commands (panels are named by their ids):
//   GameController, GameEvents, PerksManager, Canvas, PanelsManager, ModalWindow (dialog: Window
//     (the frame, active while shown), description, buttonsContainer with the dialog's buttons,
//     named by their prefabs: ModalWindowOrangeButton(Clone), ModalWindowGrayButton(Clone),
//     ModalWindowOrangeButtonWithPrice(Clone)...)
//   Menu (UIMenu, LoadProfile): PlayButton, RestoreButton, DeleteProfileButton, SettingsButton,
//     CreditsButton, StoreButton, PlayerName (the name field: "set PlayerName:Text text Ann"),
//     StartGameButton ("call StartGameButton OnPointerClick x")
//   Restore (UIRestoreProfile): scrollRect (its Content holds RestorePointItem(Clone) rows, each
//     with restoreButton), BackButton
//   Profile (UIProfile, reached from the store; it shows GameController's profile, so only once
//     one is loaded): levelValueUI, expSlider, perkPointsValueUI, perksContainer (PerkItem(Clone)
//     rows, each with addPointButton), BackButton
//   Settings (UISettings): soundSlider, musicSlider, iCloudButton, BackButton
//   Credits (UICredits): version, DevPageButton, HomePageButton, SupportEmailButton,
//     FanpageButton, RateButton, BackButton
//   Store (UIStore): Gems100, Gems550, Gems1200 (GemsBox; click with "call Gems100:GemsBox
//     OnPointerClick null"), ProfileButton, CloseButton
//   ICloudPopup (ICloudPopup): saveButton, LoadButton, BackButton
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;
using UnityEditor.Events;

/// <summary>
/// Builds the menu scene. GameController comes from here (the first time) and lives on in the
/// game scene, where LoadProfile has put the profile into it.
/// </summary>
public static class MenuScene
{
    public const string SceneName = "Menu";

    public static void Build()
    {
        if (Object.FindObjectOfType<GameController>() == null)
        {
            // Filled while inactive, so its Start sees its data.
            GameObject controller = new GameObject("GameController");
            controller.SetActive(false);
            GameData.Fill(controller.AddComponent<GameController>());
            Object.DontDestroyOnLoad(controller);
            controller.SetActive(true);
        }
        new GameObject("GameEvents").AddComponent<GameEvents>();
        GameObject perks = new GameObject("PerksManager");
        perks.SetActive(false);
        GameData.Fill(perks.AddComponent<PerksManager>());
        perks.SetActive(true);

        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        Transform panels = UiPrefabs.Node(canvas.transform, "PanelsManager");
        panels.gameObject.AddComponent<PanelsManager>();

        UIMenu menu = Panel<UIMenu>(panels, "Menu");
        menu.loadProfile = menu.gameObject.AddComponent<LoadProfile>();
        menu.leftButton = UiPrefabs.ModalGrayButton;
        menu.rightButton = UiPrefabs.ModalButton;
        UIRestoreProfile restore = BuildRestore(panels);
        menu.restorePanel = restore.gameObject;
        UiPrefabs.Button(menu.transform, "PlayButton", "Play", menu.PlayClick);
        UiPrefabs.OpenButton(menu.transform, "RestoreButton", "Restore", "Restore");
        UiPrefabs.Button(menu.transform, "DeleteProfileButton", "Delete profile", menu.DeleteProfile);
        UiPrefabs.OpenButton(menu.transform, "SettingsButton", "Settings", "Settings");
        UiPrefabs.OpenButton(menu.transform, "CreditsButton", "Credits", "Credits");
        UiPrefabs.OpenButton(menu.transform, "StoreButton", "Store", "Store");
        // The older start: a name field and the button that starts the game with that name.
        StartGameButton startGame = UiPrefabs.Node(menu.transform, "StartGameButton").gameObject.AddComponent<StartGameButton>();
        startGame.playerNameInput = UiPrefabs.Add<Text>(menu.transform, "PlayerName");

        BuildProfile(panels);
        BuildSettings(panels, true);
        BuildCredits(panels);
        BuildStore(panels);
        BuildICloudPopup(panels);

        BuildModalWindow(canvas.transform);
        canvas.SetActive(true);
        PanelsManager.Instance.Open("Menu");
    }

    /// <summary>
    /// A panel: the component on an inactive child named by its id (PanelsManager shows it on
    /// Open), with its UI fields filled.
    /// </summary>
    public static T Panel<T>(Transform panelsManager, string id) where T : BasePanel
    {
        RectTransform rect = UiPrefabs.Node(panelsManager, id);
        rect.gameObject.SetActive(false);
        T panel = rect.gameObject.AddComponent<T>();
        return panel;
    }

    static UIRestoreProfile BuildRestore(Transform panels)
    {
        UIRestoreProfile restore = Panel<UIRestoreProfile>(panels, "Restore");
        restore.restorePointPrefab = UiPrefabs.RestorePointItem;
        restore.scrollRect = UiPrefabs.Add<ScrollRect>(restore.transform, "scrollRect");
        restore.restorePointsContainer = restore.scrollRect.content;
        // The next pack loads once the list is scrolled down to a tenth from its end.
        restore.minScrollRectPos = 0.1f;
        UiPrefabs.BackButton(restore.transform);
        return restore;
    }

    /// <summary>The level and perks screen (also a game panel).</summary>
    public static UIProfile BuildProfile(Transform panels)
    {
        UIProfile profile = Panel<UIProfile>(panels, "Profile");
        profile.perkItemPrefab = UiPrefabs.PerkItem;
        UiPrefabs.Wire(profile);
        UiPrefabs.BackButton(profile.transform);
        return profile;
    }

    /// <summary>The settings screen (also a game panel), with or without its bottom bar.</summary>
    public static UISettings BuildSettings(Transform panels, bool bottomBarVisible)
    {
        UISettings settings = Panel<UISettings>(panels, "Settings");
        settings.boottomBarVisible = bottomBarVisible;
        settings.iCloudButton = UiPrefabs.OpenButton(settings.transform, "iCloudButton", "iCloud", "ICloudPopup").gameObject;
        UiPrefabs.Wire(settings);
        UnityEventTools.AddPersistentListener(settings.soundSlider.onValueChanged, value => settings.SoundChanged());
        UnityEventTools.AddPersistentListener(settings.musicSlider.onValueChanged, value => settings.MusicChanged());
        UiPrefabs.Button(settings.transform, "BackButton", "Back", settings.Back);
        return settings;
    }

    static void BuildCredits(Transform panels)
    {
        UICredits credits = Panel<UICredits>(panels, "Credits");
        UiPrefabs.Wire(credits);
        UiPrefabs.Button(credits.transform, "DevPageButton", "Developer", credits.OpenDevPage);
        UiPrefabs.Button(credits.transform, "HomePageButton", "Home page", credits.OpenHomePage);
        UiPrefabs.Button(credits.transform, "SupportEmailButton", "Support", credits.OpenSupportEmail);
        UiPrefabs.Button(credits.transform, "FanpageButton", "Fanpage", credits.OpenFanpage);
        UiPrefabs.Button(credits.transform, "RateButton", "Rate", credits.OpenRate);
        UiPrefabs.BackButton(credits.transform);
    }

    /// <summary>The gem store (also a game panel): one GemsBox per pack.</summary>
    public static UIStore BuildStore(Transform panels)
    {
        UIStore store = Panel<UIStore>(panels, "Store");
        foreach (string pack in new[] { GameData.Inapps.Gems100, GameData.Inapps.Gems550, GameData.Inapps.Gems1200 })
        {
            GemsBox box = UiPrefabs.Node(store.transform, pack.Substring(pack.LastIndexOf('/') + 1)).gameObject.AddComponent<GemsBox>();
            box.product = GameData.Inapp(pack);
            UiPrefabs.Wire(box);
        }
        UiPrefabs.Button(store.transform, "ProfileButton", "Profile", store.OpenProfile);
        UiPrefabs.Button(store.transform, "CloseButton", "Close", store.ClosePanel);
        return store;
    }

    static void BuildICloudPopup(Transform panels)
    {
        ICloudPopup popup = Panel<ICloudPopup>(panels, "ICloudPopup");
        popup.okButton = UiPrefabs.ModalButton;
        popup.saveButton = UiPrefabs.Button(popup.transform, "saveButton", "Save to iCloud", popup.SaveToIcloud);
        UiPrefabs.Button(popup.transform, "LoadButton", "Load from iCloud", popup.LoadFromIcloud);
        UiPrefabs.BackButton(popup.transform);
    }

    /// <summary>
    /// The scene's dialog: ModalWindow on an object that stays active, its window (the frame)
    /// inactive until shown. The text and the buttons sit beside the frame, not in it: AddButton
    /// labels a new button through GetComponentInChildren&lt;Text&gt;(), which finds nothing in
    /// an inactive hierarchy, and the buttons are added before Show.
    /// </summary>
    public static ModalWindow BuildModalWindow(Transform canvas)
    {
        RectTransform rect = UiPrefabs.Node(canvas, "ModalWindow");
        ModalWindow modal = rect.gameObject.AddComponent<ModalWindow>();
        modal.window = UiPrefabs.Node(rect, "Window").gameObject;
        modal.window.SetActive(false);
        modal.description = UiPrefabs.Add<Text>(rect, "description");
        modal.buttonsContainer = UiPrefabs.Node(rect, "buttonsContainer");
        return modal;
    }
}

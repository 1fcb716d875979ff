/*
 * Drives the game through Host's text commands to check boot, the menu's profile flows, saving,
 * the cloud copy, the consist editor and the workshop end to end. Every fact boots on a fresh
 * folder from StartTests.NewSaveFolder, so no save files carry over between tests, while
 * PlayerPrefs and singletons such as GameController.Instance are read after each boot. Run
 * executes command lines in order and fails on the first reply that starts with "error", naming
 * the line and the reply. PlayNew, BackToMenu and OpenEditor chain the usual navigation. SaveFiles
 * reads a slot's save history from disk, and the tests treat its last name as the newest save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 6, jobs 1-9 from the start: boot, the menu's profile flows (Play, the corrupted-save
/// dialog, the named start, restore, delete), saving, the cloud copy, the consist editor and the
/// workshop.
/// </summary>
public class ProfileGarageTests
{
    /// <summary>
    /// Reads the live profile on every access rather than caching it, so it follows the swaps made
    /// by boots, deletes and restores; the boot test expects null while the menu runs.
    /// </summary>
    static Profile Current
    {
        get { return GameController.Instance.currentProfile; }
    }

    static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            string result = Host.Execute(line);
            // The assert message carries both the command and the reply, so a failure shows which
            // step of a chain was refused.
            Assert.False(result.StartsWith("error"), line + " -> " + result);
        }
    }

    /// <summary>Boots with a new save folder, presses Play and waits until the Missions panel is up.</summary>
    static string PlayNew()
    {
        string saves = StartTests.NewSaveFolder();
        Host.Boot(saves);
        // A fixed four seconds is waited rather than polling; the callers read Current straight
        // afterwards and rely on the profile being loaded by then.
        Run("click PlayButton", "seconds 4");
        return saves;
    }

    static void BackToMenu()
    {
        // Pause then Menu leaves the map, and the two frames let the menu settle before the next
        // command is sent.
        Run("click PauseButton", "click MenuButton", "frames 2");
    }

    /// <summary>The text of the dialog while it is shown, else null.</summary>
    static string Dialog()
    {
        // The description is read only while the window is active, so text left over from a closed
        // dialog is never returned; tests assert null to prove no dialog came up.
        return ModalWindow.Instance.window.activeSelf ? ModalWindow.Instance.description.text : null;
    }

    static string[] SaveFiles(string saves, string id)
    {
        // Only files matching save_*.json are counted, and the suffix of each name (_USERSAVE or
        // _AUTOSAVE) tells how the save was made. Directory.GetFiles throws if the slot folder
        // does not exist.
        return Directory.GetFiles(Path.Combine(saves, "Profiles", id), "save_*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void BootSetsGraphicsDefaultsOnceInitsTheUnpaidStoreAndCountsPlaytimeOnceAProfileIsSet()
    {
        // Collects the text of every exception logged from boot through play; the handler is
        // removed in finally so it never stays attached for other tests.
        List<string> exceptions = new List<string>();
        Application.LogCallback log = (text, stack, type) =>
        {
            if (type == LogType.Exception)
            {
                exceptions.Add(text);
            }
        };
        Application.logMessageReceived += log;
        try
        {
            string saves = StartTests.NewSaveFolder();
            Host.Boot(saves);
            Assert.Equal(1, PlayerPrefs.GetInt("DefaultGraphicSettings"));
            Assert.Equal(1, PlayerPrefs.GetInt("GraphicsQuality"));
            Assert.Equal(0.05f, Time.fixedDeltaTime);
            Assert.False(GameController.Instance.TrainEngineUnlocked);
            // The first purchase is refused until the test tells the store to answer as paid.
            Assert.False(AppStoreStandIn.AppStore.Purchase("Gems100"));
            AppStoreStandIn.AppStore.SetAnswerPaidForTests(true);
            Assert.True(AppStoreStandIn.AppStore.Purchase("Gems100"));

            // A later choice survives the next start; the menu runs with no profile.
            PlayerPrefs.SetInt("GraphicsQuality", 3);
            // The second boot on the same folder must leave GraphicsQuality at 3, so the defaults
            // from the first boot are not written again.
            Host.Boot(saves);
            Assert.Equal(3, PlayerPrefs.GetInt("GraphicsQuality"));
            Run("seconds 3");
            Assert.Null(Current);

            Run("click PlayButton", "seconds 3");
            // After three seconds of play at least two must be counted, which allows for loading
            // time.
            Assert.True(Current.profileData.realtimeSeconds >= 2);
            Assert.Empty(exceptions);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    [Fact]
    public void PlayWithACorruptedSaveOffersAnEarlierSaveOrANewProfileInTheSameSlot()
    {
        PlayNew();
        string id = Current.profileID;
        // Saving a profile with no locomotives gives a save that the next Play reports as
        // corrupted.
        Current.playerLocos.Clear();
        Run("key S");
        BackToMenu();

        Run("click PlayButton");
        Assert.StartsWith("Your last save file was corrupted", Dialog());
        // Choosing the earlier save opens the restore panel, which must list at least one point.
        Run("click \"load previous save\"");
        Assert.True(Object.FindObjectOfType<UIRestoreProfile>().restorePointsContainer.childCount > 0);

        // Creating a new profile keeps the slot id but resets coins and the squad to the starting
        // values and spawns a train.
        Run("click BackButton", "click PlayButton", "click \"create new profile\"", "frames 2");
        Assert.Equal(id, Current.profileID);
        Assert.True(GameController.Instance.newProfile);
        Assert.Equal(GameController.Instance.environmentConfiguration.startCoinsValue, Current.profileData.coins);
        Assert.Equal(GameController.Instance.firstSquad.Count, Current.playerSquad.playerRailVehicles.Count);
        Assert.NotNull(Object.FindObjectOfType<TrainSquad>());
    }

    [Fact]
    public void ACorruptedSaveWithNoEarlierSavesIsReplacedWithoutAsking()
    {
        string saves = PlayNew();
        string id = Current.profileID;
        BackToMenu();
        // The wagons are cleared after leaving for the menu and saved through Profiles directly;
        // then every save_*.json file is deleted, so the slot has no earlier save to offer.
        Current.playerWagons.Clear();
        Profiles.GetInstance().SaveProfile(Current);
        foreach (string file in SaveFiles(saves, id))
        {
            File.Delete(Path.Combine(saves, "Profiles", id, file + ".json"));
        }

        Run("click PlayButton", "frames 2");
        Assert.Null(Dialog());
        Assert.Equal(id, Current.profileID);
        // The replaced profile has the two wagons the test expects a fresh profile to start with.
        Assert.Equal(2, Current.playerWagons.Count);
    }

    [Fact]
    public void StartGameButtonNeedsANameThenStartsANewProfileAndLaterContinuesIt()
    {
        string saves = StartTests.NewSaveFolder();
        Host.Boot(saves);
        // With the name field empty the click starts nothing: Current stays null and the menu
        // stays open.
        Run("call StartGameButton OnPointerClick x");
        Assert.Null(Current);
        Assert.Contains("[Menu]", Host.Panels());

        // A name typed into PlayerName lets the same click create the profile, record its id under
        // SlotId and open Missions.
        Run("set PlayerName:Text text Ann", "call StartGameButton OnPointerClick x", "seconds 4");
        string id = Current.profileID;
        Assert.Equal(id, PlayerPrefs.GetString("SlotId"));
        Assert.Equal(GameController.Instance.environmentConfiguration.startGemsValue, Current.profileData.gems);
        Assert.Equal(3, Current.playerSquad.playerRailVehicles.Count);
        Assert.NotNull(Object.FindObjectOfType<TrainSquad>());
        Assert.True(GameController.Instance.TrainEngineUnlocked);
        Assert.Contains("[Missions]", Host.Panels());

        Host.Boot(saves);
        // Booting again and giving the same name continues the recorded slot instead of making a
        // new profile.
        Run("set PlayerName:Text text Ann", "call StartGameButton OnPointerClick x", "frames 2");
        Assert.Equal(id, Current.profileID);
    }

    [Fact]
    public void RestoreListsEarlierSavesNewestFirstInPacksAndTheChosenOneIsPlayedNext()
    {
        string saves = PlayNew();
        string id = Current.profileID;
        // The save holding 1234 coins is recorded by name, then 35 more saves with 999 coins push
        // it deep into the history.
        Current.profileData.coins = 1234;
        Run("key S");
        string chosen = SaveFiles(saves, id).Last();
        Current.profileData.coins = 999;
        for (int i = 0; i < 35; i++)
        {
            Run("key S");
        }
        int earlier = Profiles.GetInstance().GetPreviousList(id).Count;
        // More than 30 earlier saves guarantees the list needs more than two packs of 15.
        Assert.True(earlier > 30);
        BackToMenu();

        Run("click RestoreButton");
        UIRestoreProfile restore = Object.FindObjectOfType<UIRestoreProfile>();
        List<RestorePointItem> items = restore.restorePointsContainer.GetComponentsInChildren<RestorePointItem>().ToList();
        Assert.Equal(15, items.Count);
        // Newest first means the first item's file name sorts above the second's.
        Assert.True(string.CompareOrdinal(items[0].fileName, items[1].fileName) > 0);
        // Scrolling to the bottom loads one more pack, giving 30 rows; one further frame brings
        // the list to every earlier save.
        Run("set scrollRect:ScrollRect verticalNormalizedPosition 0", "frames 1");
        Assert.Equal(30, restore.restorePointsContainer.childCount);
        Run("frames 1");
        Assert.Equal(earlier, restore.restorePointsContainer.childCount);

        // The chosen row's button is invoked directly because the row may be scrolled out of view.
        restore.restorePointsContainer.GetComponentsInChildren<RestorePointItem>().First(item => item.fileName == chosen).restoreButton.onClick.Invoke();
        Run("frames 1");
        Assert.Contains("[Menu]", Host.Panels());
        Run("click PlayButton");
        // Play then loads the restored save, so the coins are 1234 and not the later 999.
        Assert.Equal(1234, Current.profileData.coins);
    }

    [Fact]
    public void DeleteProfileRemovesTheSlotAndTheNextPlayStartsFresh()
    {
        string saves = PlayNew();
        string id = Current.profileID;
        Current.profileData.coins = 77;
        Run("key S");
        BackToMenu();

        Run("click DeleteProfileButton");
        // Deleting removes both the SlotId key and the slot's folder, so the next Play creates a
        // different id with starting coins.
        Assert.False(PlayerPrefs.HasKey("SlotId"));
        Assert.False(Directory.Exists(Path.Combine(saves, "Profiles", id)));
        Run("click PlayButton");
        Assert.NotEqual(id, Current.profileID);
        Assert.Equal(GameController.Instance.environmentConfiguration.startCoinsValue, Current.profileData.coins);
    }

    [Fact]
    public void AutosaveAndTheSKeyEachAddASaveToTheSlotHistory()
    {
        string saves = PlayNew();
        string id = Current.profileID;
        int saveId = Current.lastSaveID;
        int history = SaveFiles(saves, id).Length;

        // The S key raises lastSaveID by exactly one and writes a file ending _USERSAVE.
        Run("key S");
        Assert.Equal(saveId + 1, Current.lastSaveID);
        Assert.EndsWith("_USERSAVE", SaveFiles(saves, id).Last());

        // Closing Missions and waiting 31 seconds must produce at least one autosave.
        Run("click BackButton", "seconds 31");
        Assert.True(Current.lastSaveID >= saveId + 2);
        Assert.EndsWith("_AUTOSAVE", SaveFiles(saves, id).Last());
        // Every increase of lastSaveID since the start added exactly one history file, and the
        // main "profile" file carries the same lastSaveID.
        Assert.Equal(history + Current.lastSaveID - saveId, SaveFiles(saves, id).Length);
        Assert.Equal(Current.lastSaveID, Profiles.GetInstance().LoadProfile(id, "profile").lastSaveID);
    }

    [Fact]
    public void CloudCopySavesAndLoadsTheProfileAndTellsWhenThereIsNothing()
    {
        string saves = StartTests.NewSaveFolder();
        Host.Boot(saves);
        // With no profile yet, saving to the cloud says there is nothing to save and loading says
        // nothing was loaded.
        Run("call PanelsManager Open ICloudPopup", "click saveButton");
        Assert.Equal("You don't have any saved games", Dialog());
        Run("click ok", "click LoadButton");
        Assert.Contains("has not been loaded", Dialog());
        Run("click ok", "click BackButton");

        Run("click PlayButton", "frames 2");
        string id = Current.profileID;
        Current.profileData.coins = 4321;
        Run("key S");
        BackToMenu();
        Run("call PanelsManager Open ICloudPopup", "click saveButton");
        Assert.Equal("Your profile has been saved to iCloud.", Dialog());
        Assert.Contains("[Menu]", Host.Panels());

        // After the local slot is deleted, loading the cloud copy writes back the same SlotId, and
        // Play then finds the saved 4321 coins.
        Run("click ok", "click DeleteProfileButton", "call PanelsManager Open ICloudPopup", "click LoadButton");
        Assert.Equal("Your profile has been loaded from iCloud", Dialog());
        Assert.Equal(id, PlayerPrefs.GetString("SlotId"));
        Run("click ok", "click PlayButton");
        Assert.Equal(id, Current.profileID);
        Assert.Equal(4321, Current.profileData.coins);
    }

    // ---- the consist editor (ConsistEditor over the workshop) ----

    static void OpenEditor()
    {
        // Closes Missions, opens the workshop and then the consist editor over it.
        Run("click BackButton", "click GarageButton", "click EditButton");
    }

    /// <summary>The command target of the active editor item showing this vehicle.</summary>
    static string Item(PlayerRailVehicle vehicle)
    {
        // n counts only active objects with this name, so the returned "#n" path addresses the
        // same object when Host resolves that index among active matches; inactive items in a pool
        // are skipped.
        int n = 0;
        foreach (GameObject go in Host.AllObjects())
        {
            GarageVehicleItem item = go.GetComponent<GarageVehicleItem>();
            if (go.activeInHierarchy && go.name == "GarageVehicleItemTresc(Clone)" && item != null)
            {
                n++;
                if (item.playerVehicle == vehicle)
                {
                    return "GarageVehicleItemTresc(Clone)#" + n + ":GarageVehicleItem";
                }
            }
        }
        // Throws when no active item shows the vehicle, so a test fails at once instead of
        // dragging the wrong item.
        throw new KeyNotFoundException("no item for " + vehicle.railVehicleSO.name);
    }

    /// <summary>
    /// While a drag runs, the dragged item is addressed under onTopHandler, so the drag is ended on
    /// that object.
    /// </summary>
    const string Dragged = "onTopHandler/GarageVehicleItemTresc(Clone):GarageVehicleItem";

    static void DragOut(PlayerRailVehicle vehicle)
    {
        // Ending the drag at 0,300 with no drop takes the vehicle out of the consist.
        Run("call " + Item(vehicle) + " OnBeginDrag x", "call " + Dragged + " OnEndDrag 0,300");
    }

    static void DropAt(PlayerRailVehicle vehicle, bool front)
    {
        // Slot #1 is the front of the consist and #2 the rear; the drop is sent to the slot before
        // the drag ends at 0,0.
        Run("call " + Item(vehicle) + " OnBeginDrag x", "call GarageSlot(Clone)#" + (front ? 1 : 2) + ":GarageSlot OnDrop x", "call " + Dragged + " OnEndDrag 0,0");
    }

    /// <summary>
    /// The live list of the current squad, so edits made through it change the profile directly.
    /// </summary>
    static List<PlayerRailVehicle> Squad
    {
        get { return Current.playerSquad.playerRailVehicles; }
    }

    [Fact]
    public void ConsistEditorUncouplesAndCouplesWithAutosavesAndRideRespawnsTheTrain()
    {
        PlayNew();
        OpenEditor();
        PlayerRailVehicle coach = Squad[2];
        int saveId = Current.lastSaveID;

        // Uncoupling marks squadChanged, saves at once, and the freed vehicle then shows a count
        // of 1.
        DragOut(coach);
        Assert.Equal(2, Squad.Count);
        Assert.True(Current.playerSquad.squadChanged);
        Assert.True(Current.lastSaveID > saveId);
        Assert.Contains("countValueUI=\"1\"", Host.Panels());

        DropAt(coach, false);
        // Dropping at the rear puts the same instance back as the third vehicle.
        Assert.Same(coach, Squad[2]);
        TrainSquad oldTrain = Object.FindObjectOfType<TrainSquad>();
        Run("click RideButton");
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see; Ride destroys the old train and spawns one with three slots.
        Assert.True(oldTrain == null);
        Assert.Equal(3, Object.FindObjectOfType<TrainSquad>().GetComponentsInChildren<TrainWagonMissionSlot>().Length);
        // Ride also clears squadChanged, resumes time at 1 and closes every panel.
        Assert.False(Current.playerSquad.squadChanged);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("", Host.Panels());
    }

    [Fact]
    public void ConsistEditorRefusesMixedCarsOtherLocoModelsTooManyLocosAndWagonsAtTheLocoEnd()
    {
        PlayNew();
        GameController gc = GameController.Instance;
        // wagonList[0] is expected to be a different car class from the start consist, locoList[1]
        // a different loco model, and the two locoList[0] locos match the start loco.
        PlayerRailVehicle hopper = new PlayerWagon(gc.wagonList[0]);
        PlayerRailVehicle heavy = new PlayerDieselLoco((DieselLocoObject)gc.locoList[1]);
        PlayerRailVehicle second = new PlayerDieselLoco((DieselLocoObject)gc.locoList[0]);
        Current.playerWagons.Add(hopper);
        Current.playerLocos.Add(heavy);
        Current.playerLocos.Add(second);
        Current.playerLocos.Add(new PlayerDieselLoco((DieselLocoObject)gc.locoList[0]));
        OpenEditor();

        // Each refused drop shows a dialog and leaves the consist at three vehicles.
        DropAt(hopper, false);
        Assert.Equal("You can't mix Passenger and Freight cars in the same consist", Dialog());
        Run("click Ok");
        DropAt(heavy, true);
        Assert.Equal("You can't mix locomotive types in one consist", Dialog());
        Run("click Ok");
        Assert.Equal(3, Squad.Count);

        // Two free locos of the model: the popup lists them, its button couples one.
        DropAt(second, true);
        Assert.Contains("Connected to the consist: 1", Host.Panels());
        Run("click connectButton");
        Assert.True(Squad[0].IsLoco() && Squad[1].IsLoco());
        Run("click CloseButton");
        // The last free loco of that model would be the third one, so it is refused.
        DropAt(Current.playerLocos.First(l => !l.IsConnected() && l != heavy), true);
        Assert.Equal("Up to two locomotives of this type may form a Multiple Unit", Dialog());
        Run("click Ok");

        // With two locos at the front, Squad[3] is a coach; dropping it back at the front is
        // refused, and the message is compared verbatim.
        PlayerRailVehicle coach = Squad[3];
        DragOut(coach);
        DropAt(coach, true);
        Assert.Equal("You must place your locomotives either at the fromt or rear of the consist", Dialog());
        Assert.Equal(3, Squad.Count);
    }

    [Fact]
    public void ConsistEditorBackDropsTheChangesSaveKeepsThemAndRefusesConsistsWithoutALoco()
    {
        PlayNew();
        OpenEditor();
        List<PlayerRailVehicle> before = new List<PlayerRailVehicle>(Squad);
        DragOut(Squad[1]);
        // Back asks first; Yes restores the same instances in the same order and clears
        // squadChanged.
        Run("click BackButton");
        Assert.Equal("This will abandon any changes made to the consist. Continue?", Dialog());
        Run("click Yes");
        Assert.Equal(before, Squad);
        Assert.False(Current.playerSquad.squadChanged);
        Assert.Contains("[SquadGarage]", Host.Panels());

        Run("click EditButton");
        DragOut(Squad[2]);
        TrainSquad oldTrain = Object.FindObjectOfType<TrainSquad>();
        // Save keeps the workshop open, respawns the train and writes a profile whose squad has
        // two vehicles.
        Run("click SaveButton");
        Assert.Contains("[SquadGarage]", Host.Panels());
        Assert.True(oldTrain == null);
        Assert.Equal(2, Profiles.GetInstance().LoadProfile(Current.profileID, "profile").playerSquad.playerRailVehicles.Count);

        Run("click EditButton");
        // A consist without a loco is refused by Save and by Ride, and Ride leaves the old train
        // in place.
        DragOut(Squad[0]);
        Run("click SaveButton");
        Assert.Equal("You need to have at least one locomotive in your consist", Dialog());
        // Ride refuses the same consist and leaves the train in the world.
        TrainSquad train = Object.FindObjectOfType<TrainSquad>();
        Run("click Ok", "click RideButton", "frames 1");
        Assert.Equal("You need to have at least one locomotive in your consist", Dialog());
        Assert.True(train != null);
        Run("click Ok");
        // Removing the last vehicle gives an empty consist, which Save refuses with its own
        // message while the editor stays open.
        DragOut(Squad[0]);
        Run("click SaveButton");
        Assert.Equal("You can't save an empty consist", Dialog());
        Assert.Contains("[ConsistEditor]", Host.Panels());

        // So does the workshop's Ride, for a changed consist without a loco.
        Run("click Ok", "click BackButton", "click Yes");
        // The squad is edited directly and flagged as changed, so the workshop's Ride sees a
        // changed consist without a loco.
        Squad.RemoveAt(0);
        Current.playerSquad.squadChanged = true;
        Run("click RideButton", "frames 1");
        Assert.Equal("You need to have at least one locomotive in your consist", Dialog());
        Assert.True(train != null);
    }

    [Fact]
    public void ConsistEditingIsLockedWhileMovingAndAwayFromStationsAndYards()
    {
        PlayNew();
        // Full throttle for eight seconds leaves the train moving when the editor is opened.
        Run("click BackButton", "slider Throttle 1", "seconds 8", "click GarageButton", "click EditButton");
        Run("click SquadEditDisabled");
        Assert.Equal("You have to stop the train to modify the consist", Dialog());

        // No track of the start's map is 500 units from a station or yard: move them away.
        Run("click Ok", "click BackButton", "click BackButton");
        foreach (string group in new[] { "Stations", "FreightPoints" })
        {
            ((GameObject)Host.Resolve(group)).transform.position += new Vector3(10000f, 0f, 0f);
        }
        // With the station and yard groups moved 10000 units along x, the stopped train is far
        // from both and editing stays locked.
        Run("click GarageButton", "click EditButton", "click SquadEditDisabled");
        Assert.Equal("You have to be at a station or a freight yard to modify the consist", Dialog());
    }

    // ---- the workshop (SquadGarage) ----

    [Fact]
    public void WorkshopRepairsAndRefuelsForTheCoinsItShows()
    {
        PlayNew();
        Run("click BackButton");
        PlayerDieselLoco loco = (PlayerDieselLoco)Squad[0];
        // The burn levels and fuel amount set here give the three prices the row must show.
        loco.SetBrakesBurnProgress = 0.255f;
        loco.SetEngineBurnProgress = 0.374f;
        loco.SetCurrentFuelAmount(1234f);
        Squad[1].SetBrakesBurnProgress = 0.5f;
        Run("click GarageButton", "click FixRefuelButton");
        WorkshopVehicleItem row = Object.FindObjectOfType<WorkshopVehicleItem>();
        Assert.Equal("260", row.brakePriceValueUI.text);
        Assert.Equal("570", row.enginePriceValueUI.text);
        Assert.Equal("1885", row.fuelPriceValueUI.text);

        int coins = Current.profileData.coins;
        // Each button charges exactly its shown price, and the three together take 260 + 570 +
        // 1885 = 2715 coins.
        Run("click fixBrakeButton");
        Assert.Equal(coins - 260, Current.profileData.coins);
        Run("click fixEngineButton", "click refuelButton");
        Assert.Equal(coins - 260 - 570 - 1885, Current.profileData.coins);
        Assert.True(loco.IsBrakeOk() && loco.IsEngineOk() && loco.IsFuelOk());

        coins = Current.profileData.coins;
        // Fixing all brakes from the map charges 500 for the second vehicle's brakes, and the
        // saved profile has the same coins, so the repair is saved.
        Run("click CloseButton", "click onMapFixAllBrakesButton");
        Assert.Equal(coins - 500, Current.profileData.coins);
        Assert.True(Squad[1].IsBrakeOk());
        Assert.Equal(Current.profileData.coins, Profiles.GetInstance().LoadProfile(Current.profileID, "profile").profileData.coins);
    }

    [Fact]
    public void WorkshopRefusesRepairsWithoutEnoughCoinsButRefuelsOnDebt()
    {
        PlayNew();
        Run("click BackButton");
        PlayerDieselLoco loco = (PlayerDieselLoco)Squad[0];
        loco.SetBrakesBurnProgress = 0.5f;
        loco.SetCurrentFuelAmount(4001f);
        Current.profileData.coins = 100;
        // With 100 coins the brake repair is refused both in the workshop and from the map, and
        // nothing is charged.
        Run("click GarageButton", "click FixRefuelButton", "click fixBrakeButton");
        Assert.Equal(100, Current.profileData.coins);
        Assert.False(loco.IsBrakeOk());
        Run("click CloseButton", "click onMapFixAllBrakesButton");
        Assert.Equal(100, Current.profileData.coins);
        Assert.False(loco.IsBrakeOk());

        // Refuelling goes ahead on debt: 100 − 500 leaves −400 coins and a full tank.
        Run("click onMapRefuelAllButton");
        Assert.Equal(100 - 500, Current.profileData.coins);
        Assert.True(loco.IsFuelOk());
    }
}

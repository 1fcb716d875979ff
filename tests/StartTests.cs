/*
 * Checks a player's first start from the outside: boot to the menu, press Play, find a fresh
 * profile saved on disk with a spawned train that gains speed, then boot again on the same save
 * folder. Boot, clicks, sliders and time steps all go through Host.Execute text commands. The
 * second Host.Boot must reuse the folder so that a saved profile is loaded rather than a new one
 * made.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as a player meets it: menu, Play, the map with the train, driving, and a second run.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Each call gives a new random, empty folder under the temp path, so a run never sees earlier
    /// profiles; TrainSquadTests.Play uses it too.
    /// </summary>
    public static string NewSaveFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "train-game-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void PlayCreatesProfileSpawnsTrainThatMovesAndSecondRunLoadsIt()
    {
        string saves = NewSaveFolder();
        Host.Boot(saves);
        Assert.Contains("[Menu]", Host.Panels());

        Host.Execute("click PlayButton");
        Host.Execute("seconds 4");
        Profile profile = GameController.Instance.currentProfile;
        Assert.Equal(GameController.Instance.environmentConfiguration.startCoinsValue, profile.profileData.coins);
        Assert.Equal(GameController.Instance.firstSquad.Count, profile.playerSquad.playerRailVehicles.Count);
        // The profile must already be written as Profiles/<profileID>/profile.json inside the save
        // folder.
        Assert.True(File.Exists(Path.Combine(saves, "Profiles", profile.profileID, "profile.json")));
        Assert.NotNull(Object.FindObjectOfType<TrainSquad>());
        Assert.Equal("True", Host.Execute("get GameController TrainEngineUnlocked"));

        Host.Execute("click BackButton");
        Host.Execute("slider Throttle 1");
        Host.Execute("seconds 10");
        // The speed comes back as text and is parsed with the invariant culture, so a
        // comma-decimal locale cannot break the check.
        Assert.True(float.Parse(Host.Execute("get TrainEngine currentSpeed"), System.Globalization.CultureInfo.InvariantCulture) > 1);

        string id = profile.profileID;
        // Rebooting on the same folder after Play must load the saved profile: the same profileID
        // and newProfile false.
        Host.Boot(saves);
        Host.Execute("click PlayButton");
        Assert.Equal(id, GameController.Instance.currentProfile.profileID);
        Assert.False(GameController.Instance.newProfile);
    }
}

// Boot, platform and the save list through the start program's scenes.
using System.IO;
using System.Linq;
using FMODUnity;
using PlatformFunc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootShowsSplashThenMainMenuWithContinueAndLoadHiddenWithoutSaves()
    {
        // No save is written before booting, so the menu is expected to come up with both Continue
        // and Load hidden.
        SceneManager.LoadScene(Scenes.Boot);
        // 900 frames is the budget for the splash to finish and hand over to the main menu scene.
        Engine.Run(900);

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.True(StartupScreen.HasShownSplash);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.False(menu.ContinueGameButton.gameObject.activeSelf);
        Assert.False(menu.LoadGameButton.gameObject.activeSelf);
    }

    [Fact]
    public void TheSplashPlaysTheLogosSlideInStingThenItsDotSting()
    {
        SceneManager.LoadScene(Scenes.Boot);
        // The startup screen is looked up right after the load and before any step, so its two
        // event references can be checked on every frame of the splash.
        StartupScreen startup = Object.FindObjectOfType<StartupScreen>();
        // A value of -1 means the sting has not been heard yet; otherwise it holds the first frame
        // on which a live instance of that sting existed.
        int slideIn = -1, dot = -1;

        for (int frame = 0; frame < 300; frame++)
        {
            Engine.Step();
            // The `< 0` guard keeps only the first frame, so later frames on which the sting is
            // still playing don't move the recorded value.
            if (slideIn < 0 && Playing(startup.SlideInAudioEventReference))
                slideIn = frame;
            if (dot < 0 && Playing(startup.DotAnimateAudioEventReference))
                dot = frame;
        }

        // A sting never heard stays at -1 and fails this range.
        Assert.InRange(slideIn, 0, 299);
        // The dot sting must start strictly after the slide-in: slide-in at frame 40 and dot at
        // frame 40 fails, dot at 41 passes.
        Assert.InRange(dot, slideIn + 1, 299);
    }

    [Fact]
    public void PlatformIsInitialisedOnceAndASecondPlatformHandlerGoes()
    {
        Assert.True(Scenes.ReachMainMenu());
        PlatformHandler first = Object.FindObjectOfType<PlatformHandler>();

        GameObject second = new GameObject("PlatformHandler (2)");
        second.AddComponent<PlatformHandler>();
        Engine.Step();

        // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
        // that the extra handler's whole GameObject was destroyed after one step; Assert.Null
        // would not see that.
        Assert.True(second == null);
        Assert.Same(first, Object.FindObjectOfType<PlatformHandler>());
        Assert.True(PlatformFunctionality.Initialized);
        Assert.True(PlatformFunctionality.Instance.ActivePlatform.Storage.IsPrepared);
    }

    [Fact]
    public void SavesInTheDataFolderAreListedAndTheMenuShowsContinueAndLoadLeavingOutOldVersions()
    {
        WriteASaveInTheWorld();
        string saves = Path.Combine(DataPath, "lake", "saves");
        // The save system version "0.05" marks this save as an old version, which the list should
        // leave out, so only the slot-1 save written through the world remains.
        var old = new SaveData("100", 2, "old") { SaveSystemVersion = "0.05" };
        // Each save is a pair of files named from its Name with "-meta.txt" and "-data.txt", under
        // lake/saves in the data folder.
        File.WriteAllText(Path.Combine(saves, old.Name + "-meta.txt"), JsonUtility.ToJson(old));
        File.WriteAllText(Path.Combine(saves, old.Name + "-data.txt"), JsonUtility.ToJson(new GameData()));
        // Resetting the engine and registering the scenes again drops the world loaded while
        // writing the save, so the next boot reads the saves folder afresh.
        Engine.Reset();
        Scenes.Register();

        Assert.True(Scenes.ReachMainMenu());

        Assert.Single(DataManager.cachedSaves);
        Assert.Equal(1, DataManager.cachedSaves[0].SaveData.SaveSlot);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.True(menu.ContinueGameButton.gameObject.activeSelf);
        Assert.True(menu.LoadGameButton.gameObject.activeSelf);
    }

    [Fact]
    public void AnEmptyMetadataFileInTheDataFolderStillLetsTheSaveListFinishLoading()
    {
        string saves = Path.Combine(DataPath, "lake", "saves");
        Directory.CreateDirectory(saves);
        // Only a metadata file is written, with empty text and no data file beside it.
        File.WriteAllText(Path.Combine(saves, new SaveData("100", 1, "empty").Name + "-meta.txt"), "");

        // A larger frame budget is passed here, and the empty save must end up left out of the
        // cached list.
        Assert.True(Scenes.ReachMainMenu(900));

        Assert.Empty(DataManager.cachedSaves);
    }

    [Fact]
    public void TheMenuLoadsTheSelectedCampaignsBanksOnly()
    {
        Assert.True(Scenes.ReachMainMenu());

        Assert.True(RuntimeManager.HasBankLoaded("Master"));
        Assert.True(RuntimeManager.HasBankLoaded("Classic"));
        Assert.False(RuntimeManager.HasBankLoaded("Segr"));
    }

    /// <summary>
    /// Walks FMOD's live instances, which are held as weak references. An instance counts only if
    /// its target is still alive, is not destroyed, and its description id equals the reference's
    /// Guid.
    /// </summary>
    private static bool Playing(EventReference sting) => FMOD.Studio.StudioState.Live.Exists(live =>
        live.TryGetTarget(out FMOD.Studio.InstanceState state) && !state.destroyed && state.description.id == sting.Guid);

    private static void WriteASaveInTheWorld()
    {
        // SetCurrentTime takes the day first and the hour second, so the save is made on day 2 at
        // 9. One step lets the time settle, the save button writes the save, and three more frames
        // let it finish.
        Assert.True(Scenes.LoadWorld());
        GameManager.Instance.EnablePlayerPostIntro();
        TimeManager.Instance.Timer.SetCurrentTime(2, 9, 0, null);
        Engine.Step();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
    }
}

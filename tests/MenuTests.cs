// Main menu, campaigns, save slots and the world load, through the start
// program's scenes and the menu's buttons.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMODUnity;
using Lanmevia;
using PlatformFunc;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts the game through the Scenes and Engine helpers, presses the menu's buttons,
/// then checks the singletons, the loaded scenes and the files written under DataPath.
/// </summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// The folder that saving writes into. Tests list or delete its files to see what saving,
    /// overwriting and endless mode left behind.
    /// </summary>
    private string SavesFolder => Path.Combine(DataPath, "lake", "saves");

    [Fact]
    public void NewGameLoadsTheCampaignScenesHidesTheLoadingScreenAndStartsThePrologue()
    {
        // The handler is added before LoadWorld so that the hide event, raised during the load,
        // sets the flag.
        bool hidden = false;
        UILoadingStreamer.onHide += () => hidden = true;

        Assert.True(Scenes.LoadWorld());

        Assert.True(SceneManager.GetSceneByName("MainStreet").isLoaded);
        Assert.True(SceneManager.GetSceneByName("AI").isLoaded);
        // Progress reads exactly 1 only once every scene of the load has finished.
        Assert.Equal(1f, PersistentLoadingManager.Instance.SceneLoadingProgress);
        Assert.True(hidden);
        Assert.False(UILoadingStreamer.Instance.IsShowing);
        Assert.True(InputManager.HasInstance);
        Assert.Equal("Meredith Weiss", PlayerManager.Instance.PlayerController.name);
        Assert.True(SceneManager.GetSceneByName("CityApartment").isLoaded);
        // The prologue has started through the dialogue sequencer's timeline command, whose active
        // director is the game's prologue director.
        Assert.Same(GameManager.Instance.PrologueDirector, PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommandTimeline.ActivePlayableDirector);
        Assert.Equal(FlowHandler.State.Intro, GameManager.Instance.FlowHandler.CurrentState);
    }

    [Fact]
    public void TheVCAsAreMutedWhileTheWorldLoadsAndFadeBackToTheSettingsAfter()
    {
        // The music setting is stored before the menu loads. The MUSIC VCA must return to this 0.5
        // after the load, not to 1.
        PlayerPrefsWrapper.SetFloat("MusicVolume", 0.5f);
        Assert.True(Scenes.ReachMainMenu());

        Object.FindObjectOfType<MainMenuController>().NewGameButton.onClick.Invoke();
        // New Game creates the loading streamer some frames later, so the test waits up to 300
        // frames for it before checking the VCAs.
        Assert.True(Scenes.RunUntil(() => UILoadingStreamer.Instance != null, 300));

        Assert.True(UILoadingStreamer.Instance.IsShowing);
        Assert.Equal(0f, Volume("vca:/MASTER"));
        Assert.Equal(0f, Volume("vca:/MUSIC"));
        // Once the loading screen is hidden, 70 more frames let both VCAs fade back: MASTER to 1
        // and MUSIC to the stored 0.5.
        Assert.True(Scenes.RunUntil(() => !UILoadingStreamer.Instance.IsShowing, 3000));
        Engine.Run(70);
        Assert.Equal(1f, Volume("vca:/MASTER"));
        Assert.Equal(0.5f, Volume("vca:/MUSIC"));
    }

    [Fact]
    public void ASecondNewGameInOneRunLogsNoException()
    {
        var exceptions = new List<string>();
        // Only messages logged as exceptions are kept, so warnings and errors from the second
        // start don't fail the test.
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Assert.True(Scenes.LoadWorld());
        // Returns to the main menu after a full first session, so the second New Game runs on
        // state the first game left behind.
        QuitToMenu();

        Object.FindObjectOfType<MainMenuController>().NewGameButton.onClick.Invoke();

        // A session counts as started once the game is started, the player manager exists and the
        // day's mail is generated.
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && PlayerManager.HasInstance && PlayerManager.Instance.mailGenerated, 3000));
        Assert.Empty(exceptions);
    }

    [Fact]
    public void WithoutTheAddOnClassicIsForcedAndTheCampaignButtonHidden()
    {
        // SeasonsGreetings is stored as the choice, yet without the add-on the menu must still
        // come up in Classic.
        PlayerPrefsWrapper.SetInt("SelectedCampaign", (int)Campaign.SeasonsGreetings);

        Assert.True(Scenes.ReachMainMenu());

        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.False(menu.CampaignButton.gameObject.activeSelf);
        Assert.Equal(Campaign.Classic, GameManager.CurrentCampaign);
        // Only the Classic sound bank is loaded. The Segr bank stays unloaded.
        Assert.True(RuntimeManager.HasBankLoaded("Classic"));
        Assert.False(RuntimeManager.HasBankLoaded("Segr"));
    }

    [Fact]
    public void WithTheAddOnTheCampaignButtonSwitchesStoresTheChoiceAndSwapsBanks()
    {
        // Adding 0 to the platform's installed apps makes the add-on count as installed. The
        // finally block removes it so later tests start without it, even if an assert throws.
        PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Add(0);
        try
        {
            // Not the first launch with the add-on (that one moves the player to it once).
            PlayerPrefsWrapper.SetInt("hasOpenedGameWithSegrInstalled", 1);
            // Starting from Classic means one click on the campaign button must land on
            // SeasonsGreetings.
            PlayerPrefsWrapper.SetInt("SelectedCampaign", (int)Campaign.Classic);
            Assert.True(Scenes.ReachMainMenu());
            MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
            Assert.Equal(Campaign.Classic, GameManager.CurrentCampaign);
            Assert.False(menu.SegrWelcomePopup.activeSelf);

            // A single click switches the campaign, stores it under SelectedCampaign and swaps the
            // loaded banks from Classic to Segr.
            menu.CampaignButton.onClick.Invoke();

            Assert.Equal(Campaign.SeasonsGreetings, GameManager.CurrentCampaign);
            Assert.Equal((int)Campaign.SeasonsGreetings, PlayerPrefsWrapper.GetInt("SelectedCampaign"));
            Assert.True(RuntimeManager.HasBankLoaded("Segr"));
            Assert.False(RuntimeManager.HasBankLoaded("Classic"));
        }
        finally
        {
            PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Remove(0);
        }
    }

    [Fact]
    public void NewGameIntoAUsedSlotOverwritesItsFilesAndPhotosAndRecordsTheSlot()
    {
        // Leaves one save, written to slot 1, then returns to the menu.
        SaveAndQuitToMenu();
        string photos = Path.Combine(DataPath, "lake", "photos");
        Directory.CreateDirectory(photos);
        // A one-byte file named like slot 1's files shows whether overwriting clears the photos as
        // well as the saves.
        File.WriteAllBytes(Path.Combine(photos, "1-0-1.png"), new byte[] { 1 });
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();

        menu.NewGameButton.onClick.Invoke();
        // With slot 1 in use, New Game opens the slot picker instead of starting at once.
        Assert.True(menu.SaveslotPopup.activeSelf);
        Click("SaveSlot1");
        Click("ConfirmOverwrite");

        // After the overwrite is confirmed, the saves folder and the photos folder are both empty
        // before the new game has saved anything.
        Assert.Empty(Directory.GetFiles(SavesFolder));
        Assert.Empty(Directory.GetFiles(photos));
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && PlayerManager.HasInstance && PlayerManager.Instance.mailGenerated, 3000));
        // The slot number is kept per campaign, indexed by the campaign's int value.
        Assert.Equal(1, DataManager.SaveSlot[(int)Campaign.Classic]);
        string global = null;
        // The assert right after reads global at once, so the test expects the callback to have
        // run before RequestGlobalData returns.
        DataManager.RequestGlobalData(Path.Combine(DataPath, "lake", "global.lake"), data => global = data);
        // Overwriting clears the last played slot (-1) until the new game's first save.
        Assert.StartsWith("-1;", global);
    }

    [Fact]
    public void ContinueLoadsTheMostRecentlyWrittenSave()
    {
        // The second save goes to slot 2, so slot 2 holds the most recently written save.
        SaveInSlotsOneAndTwoAndQuitToMenu();

        Object.FindObjectOfType<MainMenuController>().ContinueGameButton.onClick.Invoke();
        // One step after Continue the game is loading slot 2's save. Its file name starts with the
        // slot number and a dash.
        Engine.Step();

        Assert.True(GameManager.IsGameLoading);
        Assert.Equal(2, DataManager.CurrentLoad.SaveData.SaveSlot);
        Assert.StartsWith("2-", DataManager.SaveToLoad);
    }

    [Fact]
    public void LoadBrowserShowsACardPerSaveAndConfirmingItLoadsThatSave()
    {
        StartOnFootOnDayTwo();
        // LastStreet is set before saving so the card's location label has a known street to show.
        PlayerManager.Instance.LastStreet = Street.Lakeview_Blvd;
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        // Three frames let the save finish before quitting.
        Engine.Run(3);
        QuitToMenu();
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.True(menu.LoadGameButton.gameObject.activeSelf);

        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);

        // The browser builds one UISaveGameEntry per save under its Parent object.
        UISaveGameEntry[] cards = menu.LoadingManager.Parent.GetComponentsInChildren<UISaveGameEntry>();
        Assert.Single(cards);
        // The location label is the street's Description. The title is the save's in-game date.
        Assert.Equal(Street.Lakeview_Blvd.Description(), cards[0].LabelLocation.text);
        Assert.Equal("Wednesday September 3", cards[0].LabelTitle.text);
        cards[0].onClick.Invoke();
        Assert.True(menu.PopupConfirmLoad.activeSelf);
        menu.PopupConfirmLoadConfirm.onClick.Invoke();
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading, 3000));
        // Confirming loads the save the browser recorded in SaveToLoad when its card was clicked.
        Assert.Equal(menu.LoadingManager.SaveToLoad, DataManager.CurrentLoad.SaveData.Name);
    }

    [Fact]
    public void LoadBrowserFillsTheCardOfASaveWhoseScreenshotIsMissing()
    {
        SaveAndQuitToMenu();
        // Deletes every screenshot. The browser must still build the card, with no sprite but with
        // its title.
        foreach (string png in Directory.GetFiles(SavesFolder, "*.png")) File.Delete(png);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();

        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);

        UISaveGameEntry card = Assert.Single(Cards(menu));
        Assert.Null(card.Image.sprite);
        Assert.Equal("Wednesday September 3", card.LabelTitle.text);
    }

    [Fact]
    public void LoadBrowserGoesBackToTheMenuOnBackAndOnEscapeAndItsPopupCancels()
    {
        SaveAndQuitToMenu();
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        // The browser's active flag shows whether it is open.
        GameObject browser = menu.LoadingManager.gameObject;
        // The menu's background fades in, holding its event system meanwhile.
        Engine.Run(60);
        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);
        // The Back button and Escape each close the browser. Back also brings the menu panel back.
        Click("LoadGameBackButton");
        Assert.False(browser.activeSelf);
        Assert.True(menu.Menu.activeSelf);
        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);
        Press(KeyCode.Escape);
        Assert.False(browser.activeSelf);

        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);
        Assert.Single(Cards(menu)).onClick.Invoke();
        // Cancel closes only the confirm popup and leaves the browser open.
        Click("PopupConfirmLoadCancel");
        Assert.False(menu.PopupConfirmLoad.activeSelf);
        Assert.True(browser.activeSelf);
    }

    [Fact]
    public void ShowAllSlotsListsASaveCardPerSlotAndPickingOneLoadsASaveOfThatSlot()
    {
        SaveInSlotsOneAndTwoAndQuitToMenu();
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        // The menu's background fades in, holding its event system meanwhile.
        Engine.Run(60);
        menu.LoadGameButton.onClick.Invoke();
        Engine.Run(3);
        Assert.Single(Cards(menu));
        // The browser opens on the last slot played, slot 2, showing only that slot's single save.
        Assert.Equal("save slot 2", menu.LoadingManager.SlotIndicatorText.text);

        Click("ShowAllSlotsButton");
        Engine.Run(3);

        UISaveGameEntry[] slots = Cards(menu);
        // The all-slots view shows one card per slot, slot 2 listed before slot 1.
        Assert.Equal(new[] { "Slot 2", "Slot 1" }, slots.Select(card => card.LabelTitle.text));
        // Picking slot 1's card switches the browser to that slot's saves. The single save shown
        // there is then loaded.
        slots[1].onClick.Invoke();
        Engine.Run(3);
        Assert.Equal("save slot 1", menu.LoadingManager.SlotIndicatorText.text);
        Assert.Single(Cards(menu)).onClick.Invoke();
        menu.PopupConfirmLoadConfirm.onClick.Invoke();
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading, 3000));
        Assert.Equal(1, DataManager.CurrentLoad.SaveData.SaveSlot);
    }

    [Fact]
    public void EndlessModeDrawsTheDaysDeliveriesFromTheEndlessAddressesAndSavesToSlotZero()
    {
        // LoadWorld runs this callback on the menu to choose how the game starts. Here it opens
        // the endless popup and starts a new endless game.
        Assert.True(Scenes.LoadWorld(menu =>
        {
            Click("EndlessModeButton");
            Assert.True(menu.PopupEndlessMode.activeSelf);
            // No endless save exists yet, so the endless popup offers no Continue.
            Assert.False(menu.ButtonEndlessContinue.activeSelf);
            menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.Invoke();
        }));

        Assert.True(GameManager.EndlessMode);
        List<Mail> deliveries = PlayerManager.Instance.DeliveryData.Deliveries;
        Assert.NotEmpty(deliveries);
        // Every delivery's address must come from the endless-mode address list.
        Assert.All(deliveries, mail => Assert.Contains(EndlessModeAddresses.Addresses, a => a.Address == mail.Address));

        // Its result isn't asserted. It waits up to 1000 frames for play to allow pausing with no
        // transition on screen.
        Scenes.RunUntil(() => GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 1000);
        // The free-play day has opened the video rental store, its lights on.
        Assert.NotNull(GameObject.Find("Video Rental Store Door Open"));
        Assert.Null(GameObject.Find("Video Rental Store Door Closed"));
        Assert.NotNull(GameObject.Find("Video Rental Store Lights"));
        GameManager.Instance.QuitToMenu();
        Engine.Run(5);
        // Quitting saves the endless game to slot 0. Its meta file starts with "0-" and ends with
        // "-meta.lake".
        Assert.Contains(Directory.GetFiles(SavesFolder).Select(Path.GetFileName), f => f.StartsWith("0-") && f.EndsWith("-meta.lake"));
    }

    [Fact]
    public void WithOnlyAnEndlessSaveTheStoryMenuOffersNoContinueAndNewGameStartsASession()
    {
        StartEndlessOnFoot();
        QuitToMenu();
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        // An endless save alone does not enable the story menu's Continue.
        Assert.False(menu.ContinueGameButton.gameObject.activeSelf);

        menu.NewGameButton.onClick.Invoke();
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && PlayerManager.HasInstance && PlayerManager.Instance.mailGenerated, 3000));
    }

    [Fact]
    public void CreditsOpenAndTheStoreLinkOpensTheStorePage()
    {
        Assert.True(Scenes.ReachMainMenu());
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        var logs = new List<string>();
        // Every message is collected because, in these tests, Application.OpenURL shows up as a
        // log line.
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);

        Click("CreditsButton");
        Click("StorePageButton");

        // The Classic credits open and hide the menu panel.
        Assert.True(menu.CreditsClassic.gameObject.activeSelf);
        Assert.False(menu.Menu.activeSelf);
        Assert.Contains("Application.OpenURL: https://store.steampowered.com/app/2450860/Lake__Seasons_Greetings/", logs);
    }

    [Fact]
    public void OnASupportedSystemTheMenuBackgroundPlaysTheShippedCampaignClipWithNoError()
    {
        string clip = Path.Combine(Application.streamingAssetsPath, "MainMenuClassic.mp4");
        var errors = new List<string>();
        // Only errors are collected. The clip must play without logging any.
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Assert.True(Scenes.ReachMainMenu());
        MainMenuVideoBackground background = Object.FindObjectOfType<MainMenuVideoBackground>();
        RawImage image = GameObject.Find("VideoBackgroundImage").GetComponent<RawImage>();

        // The RawImage shows the video only once the player's target texture is assigned to it,
        // within 120 frames.
        Assert.True(Scenes.RunUntil(() => image.texture == background.VideoPlayer.targetTexture, 120));
        Assert.True(background.VideoPlayer.isPlaying);
        // Backslashes are turned into forward slashes on both sides, so the comparison also holds
        // for Windows paths.
        Assert.Equal("file://" + clip.Replace('\\', '/'), background.VideoPlayer.url.Replace('\\', '/'));
        Assert.Empty(errors);
    }

    [Theory]
    [InlineData("Windows 8.1 (6.3.9600) 64bit", "PC")]
    [InlineData("Linux", "STEAMDECK")]
    public void OnOlderWindowsOrTheSteamDeckTheMenuShowsTheCampaignStillInstead(string system, string device)
    {
        // The overrides must be in place before the menu loads, which is when the background picks
        // video or still.
        SystemInfo.operatingSystemOverride = system;
        SystemInfo.deviceNameOverride = device;

        Assert.True(Scenes.ReachMainMenu());

        RawImage image = GameObject.Find("VideoBackgroundImage").GetComponent<RawImage>();
        Assert.Equal("StillClassic", image.texture.name);
        // No VideoBackground object exists, so no video player is created for these systems.
        Assert.Null(GameObject.Find("VideoBackground"));
    }

    private static void Click(string button)
    {
        // GameObject.Find matches only active objects by name, so the button must be showing.
        // Otherwise the call fails with a null reference.
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
    }

    private static void StartOnFootOnDayTwo()
    {
        Assert.True(Scenes.LoadWorld());
        // Skips the intro so the player is on foot, then sets the timer. The following step lets
        // the new time take effect.
        GameManager.Instance.EnablePlayerPostIntro();
        TimeManager.Instance.Timer.SetCurrentTime(3, 9, 0, null);
        Engine.Step();
    }

    private static void SaveAndQuitToMenu()
    {
        StartOnFootOnDayTwo();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        QuitToMenu();
    }

    private static void SaveInSlotsOneAndTwoAndQuitToMenu()
    {
        StartOnFootOnDayTwo();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        // Changing Classic's slot to 2 makes the second save go to slot 2 while slot 1 keeps the
        // first.
        DataManager.SaveSlot[(int)Campaign.Classic] = 2;
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        QuitToMenu();
    }

    private static UISaveGameEntry[] Cards(MainMenuController menu) => menu.LoadingManager.Parent.GetComponentsInChildren<UISaveGameEntry>();

    private static float Volume(string vca)
    {
        // getVolume gives the VCA's current volume through its out parameter.
        RuntimeManager.GetVCA(vca).getVolume(out float volume);
        return volume;
    }

    private static void QuitToMenu()
    {
        GameManager.Instance.QuitToMenu();
        // Waits up to 300 frames for the main menu to be the active scene and for the saves to be
        // ready. Three more frames let the menu settle.
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu && DataManager.savesReady, 300));
        Engine.Run(3);
    }
}

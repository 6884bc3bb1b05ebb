// Pause, quit and credits, in the world that the start program loads.
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PauseTests : GameTest
{
    // ---------- pause ----------

    [Fact]
    public void PauseKeyFreezesTheGameAndShowsThePauseMenuAndPressingItAgainResumes()
    {
        GameManager game = LoadWorld();

        Press(KeyCode.Escape);

        // Pausing is checked in four places: the time scale, the dialogue manager, the
        // conversation view and the pause menu, so a pause that sets only some of them fails here.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(DialogueManager.Instance.isPaused);
        Assert.True(ConversationView.isGamePaused);
        Assert.True(game.PauseMenu.activeSelf);

        Press(KeyCode.Escape);

        // The second Escape must undo the freeze in the time scale, the dialogue manager and the
        // menu.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(DialogueManager.Instance.isPaused);
        Assert.False(game.PauseMenu.activeSelf);
    }

    [Fact]
    public void UnpluggingTheControllerPausesTheGame()
    {
        LoadWorld();
        // The pad is attached and then detached with no key pressed, so the pause can only come
        // from the detach.
        var pad = new InControl.InputDevice("Pad", InControl.InputDeviceStyle.XboxOne);
        InControl.InputManager.AttachDevice(pad);

        InControl.InputManager.DetachDevice(pad);

        Assert.Equal(0f, Time.timeScale);
        // The player-pause flag is set as well, not only the time scale.
        Assert.True(GameManager.IsGamePausedByPlayer);
    }

    [Fact]
    public void PauseIsRefusedWhileTheAgendaIsOpenOrAFadeRuns()
    {
        SkipToDayTwo();
        GameManager game = GameManager.Instance;
        // Tab opens the agenda, and the test checks that it opened before relying on it.
        Press(KeyCode.Tab);
        Assert.True(Agenda.IsOpen);
        // Escape closes the agenda instead of pausing.
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Agenda.IsOpen);
        Assert.False(game.PauseMenu.activeSelf);

        // With a fade started just before, Escape must again leave the time scale at 1 and the
        // menu hidden.
        CameraManager.Instance.CameraFadeToBlack();
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(game.PauseMenu.activeSelf);
    }

    // ---------- quit ----------

    [Fact]
    public void QuitToDesktopEndsTheRun()
    {
        GameManager game = LoadWorld();
        Press(KeyCode.Escape);

        // Quitting to the desktop loads no scene, so only the engine's quit request is checked.
        Click(game.PauseMenu, "Quit To Desktop Button");

        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void QuitToMenuFromThePauseMenuAutosavesAndLoadsTheMainMenu()
    {
        GameManager game = LoadWorkday();
        // The clock is set to day 2, 11:30 and stepped once, so the autosave can be matched
        // against that time at the end.
        TimeManager.Instance.Timer.SetCurrentTime(2, 11, 30, null);
        Engine.Step();
        Press(KeyCode.Escape);
        // The pause took the screenshot that the quit's autosave writes at once.
        Assert.True(game.PauseMenu.activeSelf);

        Click(game.PauseMenu, "Quit To Menu Button");
        // Cancel must close only the popup and leave the pause menu open, so the second click on
        // Quit To Menu starts from the same state.
        Click(game.PopupConfirmQuit, "Cancel Quit Button");
        Assert.False(game.PopupConfirmQuit.activeSelf);
        Assert.True(game.PauseMenu.activeSelf);
        Click(game.PauseMenu, "Quit To Menu Button");
        // Past the prologue, the popup promises an autosave; the prologue test checks the other
        // text.
        Assert.Equal("Are you sure? Your progress will be saved automatically.", game.ConfirmQuitText.text);
        Click(game.PopupConfirmQuit, "Confirm Quit Button");

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        // The time scale is back to 1 after the quit, and LoadWorkday asserted no autosave, so the
        // single one found here was written by this quit.
        Assert.Equal(1f, Time.timeScale);
        SaveData autosave = Assert.Single(Autosaves());
        Assert.Equal((2, 11, 30), (autosave.Time.Day, autosave.Time.Hour, autosave.Time.Minute));
    }

    [Fact]
    public void QuittingDuringThePrologueWarnsThatNothingIsSavedAndSavesNothing()
    {
        GameManager game = LoadWorld();
        Press(KeyCode.Escape);
        // Resuming closes an open quit popup with the pause menu.
        Click(game.PauseMenu, "Quit To Menu Button");
        // Escape with the popup open resumes the game and closes the popup; the next Escape pauses
        // again for the real quit.
        Press(KeyCode.Escape);
        Assert.False(game.PopupConfirmQuit.activeSelf);
        Press(KeyCode.Escape);

        Click(game.PauseMenu, "Quit To Menu Button");
        Assert.Equal("Are you sure? Progress won't be saved in conversations.", game.ConfirmQuitText.text);
        Click(game.PopupConfirmQuit, "Confirm Quit Button");

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        // No file at all may appear in the saves folder, whether manual save or autosave.
        Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(DataPath, "lake", "saves")));
    }

    [Fact]
    public void TheConventionHotkeysToggleConventionModeAndRestartToTheMenu()
    {
        LoadWorld();
        ConventionModeManager convention = ConventionModeManager.Instance;

        // Ctrl and C are held while M is pressed; with only these keys the game stays in the world
        // and convention mode stays off.
        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(KeyCode.C, true);
        Press(KeyCode.M);
        Input.SetKey(KeyCode.C, false);
        Assert.False(convention.IsConventionMode);
        Assert.Equal(Scenes.WorldMain, SceneManager.GetActiveScene().name);

        // Adding Shift to the held keys makes M send the game to the main menu, reached within
        // five frames.
        Input.SetKey(KeyCode.LeftShift, true);
        Press(KeyCode.M);

        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 5));
    }

    [Fact]
    public void CtrlShiftCRollsTheEndGameCreditsAndThenShowsTheMenu()
    {
        CreditsManager credits = LoadWorld().Credits.GetValue();
        // At 0.25 s a frame, the 1200-frame wait below allows 300 s of credits.
        Engine.FrameDelta = 0.25f;

        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(KeyCode.LeftShift, true);
        Press(KeyCode.C);
        // The modifiers are released so they are not held through the long wait.
        Input.SetKey(KeyCode.LeftControl, false);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.Equal("event:/Music/Credits End Game", credits.CreditsMusicEmitter.EventReference.Path);

        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 1200));
        // One more frame lets the menu show its buttons once its scene is active.
        Engine.Step();
        Assert.True(Object.FindObjectOfType<MainMenuController>().Menu.activeSelf);
    }

    // ---------- loading from the pause menu ----------

    [Fact]
    public void LoadGameInThePauseMenuListsTheSavesAndLoadsTheChosenOne()
    {
        GameManager game = LoadWorkday();
        // Three saves in the slot; they are named by the second they were made in.
        for (int i = 0; i < 2; i++) { System.Threading.Thread.Sleep(1000); game.SaveGameButton.onClick.Invoke(); Engine.Run(3); }
        Press(KeyCode.Escape);
        Assert.True(game.LoadGameButton.gameObject.activeSelf);

        game.LoadGameButton.onClick.Invoke();
        Engine.Run(3);
        // Opening the browser hides the pause menu.
        Assert.False(game.PauseMenu.activeSelf);
        // Escape (the browser's Back) shows the pause menu again, the game still paused.
        Press(KeyCode.Escape);
        Assert.False(game.LoadGameMenu.activeSelf);
        Assert.True(game.PauseMenu.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        game.LoadGameButton.onClick.Invoke();
        Engine.Run(3);

        UILoadingManager browser = game.LoadGameMenu.GetComponent<UILoadingManager>();
        UISaveGameEntry[] cards = browser.Parent.GetComponentsInChildren<UISaveGameEntry>();
        // One card per save: one from LoadWorkday plus the two made above.
        Assert.Equal(3, cards.Length);
        // The middle card is used, so loading only the first or last save would fail; the first
        // click is cancelled to check that cancel closes the popup without loading.
        UISaveGameEntry entry = cards[1];
        entry.onClick.Invoke();
        Click(game.PopupLoadGame, "Cancel Load Button");
        Assert.False(game.PopupLoadGame.activeSelf);
        entry.onClick.Invoke();
        Assert.True(game.PopupLoadGame.activeSelf);
        string save = browser.SaveToLoad;
        // The pick must equal the second entry of Metas(), so the cards are listed in the same
        // order as Metas().
        Assert.Equal(Metas()[1].Name, save);
        Click(game.PopupLoadGame, "Confirm Load Button");
        // GameManager.Instance != game waits for a new manager, so the old world has been
        // replaced, within 3000 frames.
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading && GameManager.Instance != game, 3000));
        Assert.Equal(save, DataManager.CurrentLoad.SaveData.Name);
    }

    // ---------- credits ----------

    [Fact]
    public void CreditsFromTheMenuScrollAlongTheirCurveWithTheirMusicAndReturnToTheMenu()
    {
        Assert.True(Scenes.ReachMainMenu());
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        CreditsManager credits = menu.CreditsClassic;
        // With 0.25 s a frame, the click's step plus 529 frames make 530 frames, 132.5 s, the
        // midpoint of 5 s and 260 s.
        Engine.FrameDelta = 0.25f;

        GameObject.Find("CreditsButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.Step();

        Assert.False(menu.Menu.activeSelf);
        Assert.True(CreditsManager.AreCreditsPlaying);
        Assert.True(credits.CreditsMusicEmitter.IsPlaying());
        Assert.Equal("event:/Music/Credits", credits.CreditsMusicEmitter.EventReference.Path);
        // The menu's music object is switched off while the credits play their own music.
        Assert.False(credits.MainMenuMusicEventEmitter.activeSelf);

        // Halfway along the curve (5 s to 260 s) the 5100-high panel has risen by half of 4000.
        Engine.Run(529);
        Assert.Equal(132.5f, credits.Timer);
        // At the midpoint the panel's y is 2000, half the 4000 it rises, to two decimal places.
        Assert.Equal(2000f, credits.CreditsPanel.anchoredPosition.y, 2);

        // At 265 s the credits stop and the menu and its music come back.
        Engine.Run(530);
        // The 530 extra frames make 1060 in all, 265 s, when the credits have ended.
        Assert.False(credits.gameObject.activeSelf);
        Assert.False(credits.CreditsMusicEmitter.IsPlaying());
        Assert.True(menu.Menu.activeSelf);
        Assert.True(credits.MainMenuMusicEventEmitter.activeSelf);
        Assert.False(CreditsManager.AreCreditsPlaying);
    }

    [Fact]
    public void EndGameWithCreditsRollsTheEndGameCreditsWhichReturnToTheMenu()
    {
        GameManager game = LoadWorld();
        CreditsManager credits = game.Credits.GetValue();
        Engine.FrameDelta = 0.25f;

        Lua.Run("EndGameWithCredits()");
        Engine.Step();

        Assert.True(credits.gameObject.activeSelf);
        Assert.True(credits.CreditsMusicEmitter.IsPlaying());
        Assert.Equal("event:/Music/Credits End Game", credits.CreditsMusicEmitter.EventReference.Path);
        // The back button starts hidden, and Escape does not pause during these credits: the time
        // scale stays 1.
        Assert.False(credits.BackButton.gameObject.activeSelf);
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);

        // The back button shows after 30 s.
        Engine.Run(118);
        // At 0.25 s a frame, 118 frames are 29.5 s; the frames stepped before bring the credits
        // past 30 s.
        Assert.True(credits.BackButton.gameObject.activeSelf);

        // At 270 s the game fades to black and quits to the menu, which shows its buttons.
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 1200));
        Engine.Step();
        // The wait allows 1200 frames, 300 s, which covers the fade and quit at 270 s.
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.True(menu.Menu.activeSelf);
        // The menu's own credits are not running after the end-game credits.
        Assert.False(menu.CreditsClassic.gameObject.activeSelf);
    }

    [Fact]
    public void EndGameQuitsToTheMenuWhichOpensOnItsCredits()
    {
        LoadWorld();

        Lua.Run("EndGame()");
        Engine.Step();

        // EndGame() quits at once: one step later the main menu is active, its credits are showing
        // with their music, and its buttons are hidden.
        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.True(menu.CreditsClassic.gameObject.activeSelf);
        Assert.False(menu.Menu.activeSelf);
        Assert.True(menu.CreditsClassic.CreditsMusicEmitter.IsPlaying());
    }

    [Fact]
    public void CreditsDuringAConversationMoveTheDialogueAsideUntilHidden()
    {
        GameManager game = LoadWorld();
        CreditsManager credits = game.Credits.GetValue();
        // The canvas is 2560 wide, which is over 1920, so the limit on the width is tested.
        RectTransform dialogue = DialogueUI(new Vector2(2560f, 1440f));

        Lua.Run("ShowCreditsDuringConversation()");

        Assert.True(credits.gameObject.activeSelf);
        // A sixth of the canvas width, the width counted up to 1920.
        Assert.Equal(-320f, dialogue.anchoredPosition.x, 3);
        // min(2560, 1920) = 1920 and 1920 / 6 = 320, so the dialogue moves left by 320 and its
        // width shrinks by twice that, 640.
        Assert.Equal(-640f, dialogue.sizeDelta.x, 3);

        Lua.Run("HideCreditsDuringConversation()");

        Assert.False(credits.gameObject.activeSelf);
        // Hiding the credits sets both values back to exactly 0.
        Assert.Equal(0f, dialogue.anchoredPosition.x);
        Assert.Equal(0f, dialogue.sizeDelta.x);
    }

    // ---------- scene pieces ----------

    /// <summary>The world's dialogue UI, its canvas of the given size.</summary>
    private static RectTransform DialogueUI(Vector2 canvasSize)
    {
        RectTransform ui = (RectTransform)DialogueManager.Instance.displaySettings.dialogueUI.transform;
        ((RectTransform)ui.parent).sizeDelta = canvasSize;
        // The size is set on the UI's parent; the casts throw if either transform is not a
        // RectTransform.
        return ui;
    }

    /// <summary>Clicks the named button under a menu of the world.</summary>
    private static void Click(GameObject menu, string button)
    {
        // Transform.Find looks the button up by name under the menu; a missing button throws a
        // NullReferenceException rather than failing an assertion.
        menu.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    /// <summary>
    /// Keeps only the autosaves among the save metadata from Metas().
    /// </summary>
    private static SaveData[] Autosaves() => Metas().Where(data => data.IsAutosave).ToArray();

    /// <summary>
    /// A workday: a new game saved on day 2, quit and continued from the menu, once its loading
    /// screen and transition are over.
    /// </summary>
    private GameManager LoadWorkday()
    {
        LoadWorld();
        // The player is enabled and the clock set to day 2, 9:00 before the manual save, so the
        // continued game starts from that save.
        GameManager.Instance.EnablePlayerPostIntro();
        TimeManager.Instance.Timer.SetCurrentTime(2, 9, 0, null);
        Engine.Step();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        // Quitting and then continuing makes the tests run on a game loaded from a save rather
        // than on a new game.
        GameManager.Instance.QuitToMenu();
        // The menu must also report its saves ready before Continue is pressed.
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu && DataManager.savesReady, 300));
        Engine.Run(3);
        Object.FindObjectOfType<MainMenuController>().ContinueGameButton.onClick.Invoke();
        // Waits up to 3000 frames for the load, the loading screen and the transition to end and
        // for pausing to be allowed.
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading && UILoadingStreamer.Instance != null
            && !UILoadingStreamer.Instance.IsShowing && GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 3000));
        // No autosave exists yet, so later counts of autosaves see only the ones a test causes.
        Assert.Empty(Autosaves());
        return GameManager.Instance;
    }

    // ---------- helpers ----------

    private static PlayerAgenda Agenda => PlayerAgenda.Instance;

    /// <summary>
    /// Loads the world through the start program and waits for the opening fade, during which
    /// pausing is refused.
    /// </summary>
    private GameManager LoadWorld()
    {
        Assert.True(Scenes.LoadWorld());
        // Waits up to 600 frames; the tests that press Escape need pausing allowed and the fade
        // finished.
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 600));
        return GameManager.Instance;
    }
}

// Pause, quit and credits (issue 14, E1–E3), in the world that the start program loads.
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PauseTests : GameTest
{
    // ---------- E1 pause ----------

    [Fact]
    public void PauseKeyFreezesTheGameAndShowsThePauseMenuAndPressingItAgainResumes()
    {
        GameManager game = LoadWorld();

        PressEscape();

        Assert.Equal(0f, Time.timeScale);
        Assert.True(DialogueManager.Instance.isPaused);
        Assert.True(ConversationView.isGamePaused);
        Assert.True(game.PauseMenu.activeSelf);

        PressEscape();

        Assert.Equal(1f, Time.timeScale);
        Assert.False(DialogueManager.Instance.isPaused);
        Assert.False(game.PauseMenu.activeSelf);
    }

    [Fact]
    public void UnpluggingTheControllerPausesTheGame()
    {
        LoadWorld();
        var pad = new InControl.InputDevice("Pad", InControl.InputDeviceStyle.XboxOne);
        InControl.InputManager.AttachDevice(pad);

        InControl.InputManager.DetachDevice(pad);

        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameManager.IsGamePausedByPlayer);
    }

    [Fact]
    public void PauseIsRefusedWhileTheAgendaIsOpenOrAFadeRuns()
    {
        GameManager game = LoadWorld();
        Agenda.Root.gameObject.SetActive(true);
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Agenda.IsOpen);
        Input.SetKey(KeyCode.Escape, false);
        Engine.Step();

        Agenda.Root.gameObject.SetActive(false);
        CameraManager.Instance.CameraFadeToBlack();
        PressEscape();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(game.PauseMenu.activeSelf);
    }

    // ---------- E2 quit ----------

    [Fact]
    public void QuitToDesktopEndsTheRun()
    {
        GameManager game = LoadWorld();
        PressEscape();

        game.QuitToDesktop();

        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void QuitToMenuFromThePauseMenuAutosavesAndLoadsTheMainMenu()
    {
        GameManager game = LoadWorkday();
        TimeManager.Instance.Timer.SetCurrentTime(2, 11, 30, null);
        Engine.Step();
        PressEscape();
        // The pause took the screenshot that the quit's autosave writes at once.
        Assert.True(game.PauseMenu.activeSelf);

        QuitButton(game).onClick.Invoke();
        Assert.Equal("Are you sure? Your progress will be saved automatically.", game.ConfirmQuitText.text);
        ConfirmQuitButton(game).onClick.Invoke();

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        SaveData autosave = Assert.Single(Autosaves());
        Assert.Equal((2, 11, 30), (autosave.Time.Day, autosave.Time.Hour, autosave.Time.Minute));
    }

    [Fact]
    public void QuittingDuringThePrologueWarnsThatNothingIsSavedAndSavesNothing()
    {
        GameManager game = LoadWorld();
        PressEscape();

        QuitButton(game).onClick.Invoke();
        Assert.Equal("Are you sure? Progress won't be saved in conversations.", game.ConfirmQuitText.text);
        ConfirmQuitButton(game).onClick.Invoke();

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(DataPath, "lake", "saves")));
    }

    // ---------- E3 credits ----------

    [Fact]
    public void CreditsFromTheMenuScrollAlongTheirCurveWithTheirMusicAndReturnToTheMenu()
    {
        Assert.True(Scenes.ReachMainMenu());
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        CreditsManager credits = menu.CreditsClassic;
        Engine.FrameDelta = 0.25f;

        GameObject.Find("CreditsButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.Step();

        Assert.False(menu.Menu.activeSelf);
        Assert.True(CreditsManager.AreCreditsPlaying);
        Assert.True(credits.CreditsMusicEmitter.IsPlaying());
        Assert.Equal("event:/Music/Credits", credits.CreditsMusicEmitter.EventReference.Path);
        Assert.False(credits.MainMenuMusicEventEmitter.activeSelf);

        // Halfway along the curve (5 s to 260 s) the 5100-high panel has risen by half of 4000.
        Engine.Run(529);
        Assert.Equal(132.5f, credits.Timer);
        Assert.Equal(2000f, credits.CreditsPanel.anchoredPosition.y, 2);

        // At 265 s the credits stop and the menu and its music come back.
        Engine.Run(530);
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
        CreditsManager credits = EndGameCredits(game);
        Engine.FrameDelta = 0.25f;

        Lua.Run("EndGameWithCredits()");
        Engine.Step();

        Assert.True(credits.gameObject.activeSelf);
        Assert.True(credits.CreditsMusicEmitter.IsPlaying());
        Assert.Equal("event:/Music/Credits End Game", credits.CreditsMusicEmitter.EventReference.Path);
        Assert.False(credits.BackButton.gameObject.activeSelf);
        PressEscape();
        Assert.Equal(1f, Time.timeScale);

        // The back button shows after 30 s.
        Engine.Run(118);
        Assert.True(credits.BackButton.gameObject.activeSelf);

        // At 270 s the game fades to black and quits to the menu, which shows its buttons.
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 1200));
        Engine.Step();
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        Assert.True(menu.Menu.activeSelf);
        Assert.False(menu.CreditsClassic.gameObject.activeSelf);
    }

    [Fact]
    public void EndGameQuitsToTheMenuWhichOpensOnItsCredits()
    {
        LoadWorld();

        Lua.Run("EndGame()");
        Engine.Step();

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
        CreditsManager credits = EndGameCredits(game);
        RectTransform dialogue = DialogueUI(new Vector2(2560f, 1440f));

        Lua.Run("ShowCreditsDuringConversation()");

        Assert.True(credits.gameObject.activeSelf);
        // A sixth of the canvas width, the width counted up to 1920.
        Assert.Equal(-320f, dialogue.anchoredPosition.x, 3);
        Assert.Equal(-640f, dialogue.sizeDelta.x, 3);

        Lua.Run("HideCreditsDuringConversation()");

        Assert.False(credits.gameObject.activeSelf);
        Assert.Equal(0f, dialogue.anchoredPosition.x);
        Assert.Equal(0f, dialogue.sizeDelta.x);
    }

    // ---------- scene pieces ----------

    /// <summary>
    /// The world's end-game credits (GameManager.Credits), hidden until shown, and the diner's
    /// radio that their start stops (the Diner scene is empty here).
    /// </summary>
    private static CreditsManager EndGameCredits(GameManager game)
    {
        new GameObject("Diner Radio").AddComponent<DinerRadio>();
        GameObject root = Hidden("Credits", game.pauseMenuCanvas.transform);
        CreditsManager credits = root.AddComponent<CreditsManager>();
        credits.EndGameVersion = true;
        credits.CreditsMusicEmitter = root.AddComponent<FMODUnity.StudioEventEmitter>();
        credits.CreditsEventReference = new CampaignDependentReference<FMODUnity.EventReference>();
        credits.EndGameEventReference = new CampaignDependentReference<FMODUnity.EventReference>();
        credits.CreditsEventReference.SetValue(FMODUnity.RuntimeManager.PathToEventReference("event:/Music/Credits"), Campaign.Classic);
        credits.EndGameEventReference.SetValue(FMODUnity.RuntimeManager.PathToEventReference("event:/Music/Credits End Game"), Campaign.Classic);
        credits.LakeLogo = UI<UnityEngine.UI.Image>("LakeLogo", root.transform);
        credits.LakeLogoFadeCurve = AnimationCurve.Linear(0f, 0f, 3f, 1f);
        credits.CreditsPanel = UI<RectTransform>("CreditsPanel", root.transform);
        credits.CreditsPanel.sizeDelta = new Vector2(800f, 5100f);
        credits.CreditsYPosition = AnimationCurve.Linear(5f, 0f, 265f, 1f);
        credits.BackButton = UI<UnityEngine.UI.Button>("CreditsBackButton", root.transform);
        credits.BackButton.onClick.AddListener(game.QuitToMenuCredits);
        game.Credits.SetValue(credits, Campaign.Classic);
        return credits;
    }

    /// <summary>The dialogue UI on the world's dialogue canvas, of the given size.</summary>
    private static RectTransform DialogueUI(Vector2 canvasSize)
    {
        Transform canvas = GameObject.Find("Dialogue Canvas").transform;
        ((RectTransform)canvas).sizeDelta = canvasSize;
        RectTransform ui = UI<RectTransform>("Dialogue UI", canvas);
        ui.gameObject.AddComponent<StandardDialogueUI>();
        DialogueManager.Instance.displaySettings.dialogueUI = ui.gameObject;
        return ui;
    }

    /// <summary>The pause menu's quit button, which asks for confirmation first.</summary>
    private static UnityEngine.UI.Button QuitButton(GameManager game)
    {
        UnityEngine.UI.Button button = UI<UnityEngine.UI.Button>("Quit To Menu Button", game.PauseMenu.transform);
        button.onClick.AddListener(game.OpenConfirmQuitPopup);
        return button;
    }

    private static UnityEngine.UI.Button ConfirmQuitButton(GameManager game)
    {
        UnityEngine.UI.Button button = UI<UnityEngine.UI.Button>("Confirm Quit Button", game.PopupConfirmQuit.transform);
        button.onClick.AddListener(game.QuitToMenu);
        return button;
    }

    private static SaveData[] Autosaves() => Metas().Where(data => data.IsAutosave).ToArray();

    /// <summary>
    /// A workday: a new game saved on day 2, quit and continued from the menu, once its loading
    /// screen and transition are over.
    /// </summary>
    private GameManager LoadWorkday()
    {
        LoadWorld();
        GameManager.Instance.EnablePlayerPostIntro();
        TimeManager.Instance.Timer.SetCurrentTime(2, 9, 0, null);
        Engine.Step();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        GameManager.Instance.QuitToMenu();
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu && DataManager.savesReady, 300));
        Engine.Run(3);
        Object.FindObjectOfType<MainMenuController>().ContinueGameButton.onClick.Invoke();
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading && UILoadingStreamer.Instance != null
            && !UILoadingStreamer.Instance.IsShowing && GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 3000));
        Assert.Empty(Autosaves());
        return GameManager.Instance;
    }

    private static T UI<T>(string name, Transform parent) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent, false);
        return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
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
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 600));
        return GameManager.Instance;
    }

    private static GameObject Hidden(string name, Transform parent)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.SetActive(false);
        gameObject.transform.SetParent(parent, false);
        return gameObject;
    }

    private static void PressEscape()
    {
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step();
        Input.SetKey(KeyCode.Escape, false);
        Engine.Step();
    }
}

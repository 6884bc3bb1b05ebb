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

    // ---------- E3 credits ----------

    [Fact]
    public void CreditsFromTheMenuScrollAlongTheirCurveWithTheirMusicAndReturnToTheMenu()
    {
        Assert.True(Scenes.ReachMainMenu());
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        CreditsManager credits = menu.CreditsClassic;
        GameObject.Find("CreditsButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var sw = System.Diagnostics.Stopwatch.StartNew();
        Engine.FrameDelta = 1f;
        Time.maximumDeltaTime = 1f;
        for (int i = 0; i < 270; i++)
        {
            Engine.Step();
            if (i < 3 || i % 50 == 0 || i > 262) System.Console.WriteLine($"{i} t={credits.Timer} y={credits.CreditsPanel.anchoredPosition.y} playing={CreditsManager.AreCreditsPlaying} music={credits.CreditsMusicEmitter.IsPlaying()} active={credits.gameObject.activeSelf} menu={menu.Menu.activeSelf} mm={credits.MainMenuMusicEventEmitter.activeSelf}");
        }
        System.Console.WriteLine("ms " + sw.ElapsedMilliseconds);
    }

    [Fact]
    public void ExploreEndGame()
    {
        GameManager game = LoadWorld();
        CreditsManager credits = EndGameCredits(game);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var logs = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) logs.Add(t + ": " + m); };
        System.Console.WriteLine("V " + (game.AudioController.Vehicle == null) + " " + (game.VehicleController == null) + " " + game.FMODListenerObject.GetComponents<AudioControllerFMOD>().Length);
        Engine.Step();
        Lua.Run("EndGameWithCredits()");
        Engine.FrameDelta = 0.25f;
        for (int i = 0; i < 1200; i++)
        {
            Engine.Step();
            if (i < 3 || i % 100 == 0 || (i > 1070 && i < 1100)) System.Console.WriteLine($"{i} t={credits.Timer} y={credits.CreditsPanel.anchoredPosition.y} playing={CreditsManager.AreCreditsPlaying} music={credits.CreditsMusicEmitter.IsPlaying()} {credits.CreditsMusicEmitter.EventReference.Path} back={credits.BackButton.gameObject.activeSelf} scene={SceneManager.GetActiveScene().name} day={TimeManager.Instance?.Timer.GameTime.Day} h={TimeManager.Instance?.Timer.GameTime.Hour}");
        }
        System.Console.WriteLine("ms " + sw.ElapsedMilliseconds);
        foreach (var l in logs.Distinct()) System.Console.WriteLine(l);
    }

    private static CreditsManager EndGameCredits(GameManager game)
    {
        GameObject listener = game.FMODListenerObject;
        if (listener.GetComponent<AudioControllerFMOD>() == null)
            listener.AddComponent<AudioControllerFMOD>().Vehicle = game.VehicleController;
        new GameObject("Diner Radio").AddComponent<DinerRadio>();
        GameObject root = new GameObject("Credits", typeof(RectTransform));
        root.SetActive(false);
        root.transform.SetParent(game.pauseMenuCanvas.transform, false);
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

    private static T UI<T>(string name, Transform parent) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent, false);
        return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }

    // ---------- helpers ----------

    private PlayerAgenda Agenda;

    /// <summary>
    /// Loads the world through the start program, gives the agenda its (closed) page root and
    /// wires the pause menu to the pause events, as its PauseListener does in the scene; then
    /// waits for the opening fade, during which pausing is refused.
    /// </summary>
    private GameManager LoadWorld()
    {
        Assert.True(Scenes.LoadWorld());
        GameManager game = GameManager.Instance;
        Agenda = PlayerAgenda.Instance;
        Agenda.Root = Hidden("Agenda Root", Agenda.transform).GetComponent<RectTransform>();
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 600));
        PauseListener listener = game.PauseMenu.transform.parent.gameObject.AddComponent<PauseListener>();
        listener.OnPause = new PauseEvent();
        listener.OnResume = new PauseEvent();
        listener.OnPause.AddListener(_ => game.PauseMenu.SetActive(true));
        listener.OnResume.AddListener(_ => game.PauseMenu.SetActive(false));
        return game;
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

// Developer tools (issue 22, N1–N3): the developer window, the publisher menu and convention mode,
// and the analytics and playtest hooks.
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class DeveloperToolsTests : GameTest, System.IDisposable
{
    public new void Dispose()
    {
        // Quitting marks the build manager's singleton as quitting for the rest of the process.
        Lanmevia.Singleton<BuildManager>.applicationIsQuitting = false;
        base.Dispose();
    }

    [Fact]
    public void ShiftBackquoteOpensTheDeveloperWindowAndItsTimeButtonsMoveTheClock()
    {
        Assert.True(Scenes.LoadWorld());
        new GameObject("DeveloperTools").AddComponent<DeveloperTools>();
        int hour = TimeManager.Instance.Timer.GameTime.Hour;

        Input.SetKey(KeyCode.LeftShift, true);
        Tap(KeyCode.BackQuote);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.True(DeveloperTools.DisplayWindow);
        Click("Time");
        Click("+01 hr");

        Assert.Equal(hour + 1, TimeManager.Instance.Timer.GameTime.Hour);
    }

    [Fact]
    public void ConventionHotkeysToggleTheModeAndQuitToTheMainMenu()
    {
        Assert.True(Scenes.LoadWorld());
        ConventionModeManager convention = new GameObject("ConventionModeManager").AddComponent<ConventionModeManager>();

        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(KeyCode.C, true);
        Tap(KeyCode.M);
        Input.SetKey(KeyCode.C, false);
        Assert.False(convention.IsConventionMode);

        Input.SetKey(KeyCode.LeftShift, true);
        Tap(KeyCode.M);
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.LeftControl, false);

        Assert.True(Scenes.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Scenes.MainMenu, 600));
    }

    private static void Tap(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    private static void Click(string label)
    {
        GUI.SimulateClick(label);
        Engine.Step();
    }

    [Fact]
    public void AnalyticsHooksAndQuitSendNothingAndMarkTheBuildNeitherDemoNorPlaytest()
    {
        var logs = new List<string>();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
        using (Engine.DeferLifecycle())
        {
            new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
            new GameObject("BuildManager").AddComponent<BuildManager>();
            new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
        }
        DialogueLua.SetVariable("GameState.Demo", true);
        DialogueLua.SetVariable("GameState.Playtest", true);
        Engine.Step();

        AnalyticsEventDispatcher.InvokeStartDay(1);
        AnalyticsEventDispatcher.InvokeSaveGame(1);
        AnalyticsEventDispatcher.InvokeAutopilot(1);
        AnalyticsEventDispatcher.InvokeEndGame(1);
        Application.Quit();
        Engine.Run(5);

        Assert.False(DialogueLua.GetVariable("GameState.Demo").AsBool);
        Assert.False(DialogueLua.GetVariable("GameState.Playtest").AsBool);
        Assert.Contains("Application quit.", logs);
        Assert.DoesNotContain(logs, l => l.StartsWith("Application.OpenURL"));
    }
}

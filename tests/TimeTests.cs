using System.Collections.Generic;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimeTests : GameTest
{
    private static T Add<T>(string name) where T : Component
    {
        return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
    }

    /// <summary>The dialogue manager, the camera manager and the clock, as the world scene holds them.</summary>
    private static TimeManager BuildClock()
    {
        Add<DialogueSystemController>("Dialogue Manager");
        CameraManager cameras = Add<CameraManager>("CameraManager");
        cameras.CameraFade = cameras.gameObject.AddComponent<CanvasGroup>();
        GameObject clock = new GameObject("TimeManager");
        clock.SetActive(false);
        TimeManager time = clock.AddComponent<TimeManager>();
        time.Timer = new GameTimer();
        time.DateUIText = Add<Text>("DateText");
        time.LargeTimeUIText = Add<Text>("LargeTimeText");
        time.LoadingIndicatorGroup = Add<CanvasGroup>("LoadingIndicator");
        clock.SetActive(true);
        Engine.Step();
        return time;
    }

    [Fact]
    public void ClockRunsAtItsSpeedFasterInDialogueAndStopsAtEndOfWorkday()
    {
        TimeManager time = BuildClock();
        time.Timer.GameTime.Hour = 17;
        time.Timer.GameTime.Minute = 20;
        Lua.Run("SetTimeSpeed(60, 600, 0)");
        Lua.Run("PauseTime(false)");
        time.InitTime();
        time.ForcedPause = false;
        Engine.FrameDelta = 0.25f;

        Engine.Run(8);
        Assert.Equal(22, time.Timer.GameTime.Minute);

        DialogueManager.StartConversation("Beth Parker Chat");
        Engine.Run(5);
        Assert.True(DialogueManager.IsConversationActive);
        Assert.True(time.Timer.GameTime.Minute >= 25);
        Engine.Run(10);
        Assert.Equal(17, time.Timer.GameTime.Hour);
        Assert.Equal(30, time.Timer.GameTime.Minute);
        Assert.False(time.TimeCounting);
    }

    [Fact]
    public void CrossingMidnightRaisesNextDayAndTheDateStaysInTheCampaignRange()
    {
        Assert.True(Scenes.LoadWorld());
        GameTime time = TimeManager.Instance.Timer.GameTime;
        List<int> days = new List<int>();
        GameTimer.TimeEvent onNextDay = (day, normal) => days.Add(day);
        GameTimer.OnNextDay += onNextDay;
        try
        {
            Lua.Run("AddTime(0, 14, 0)");
            Assert.Equal(new[] { 2 }, days);
            Assert.Equal((2, 2), (time.Day, time.Hour));
            Assert.Equal(2, DialogueLua.GetVariable("GameState.CurrentDay").AsInt);

            Lua.Run("AddTime(30, 0, 0)");
            Assert.Equal((1986, 9, 16, 23, 59), (time.Year, time.Month, time.Day, time.Hour, time.Minute));
            Lua.Run("AddTime(-40, 0, 0)");
            Assert.Equal((9, 1, 6, 0), (time.Month, time.Day, time.Hour, time.Minute));
        }
        finally { GameTimer.OnNextDay -= onNextDay; }
    }
}

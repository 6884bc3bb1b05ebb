using System.Collections.Generic;
using System.IO;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimeTests : GameTest
{
    /// <summary>
    /// The world's clock on a workday, at the speeds a dialogue script sets (a minute a second,
    /// ten in dialogue): faster while the player talks to Beth Parker, stopped at the end of the
    /// workday.
    /// </summary>
    [Fact]
    public void ClockRunsAtItsSpeedFasterInDialogueAndStopsAtEndOfWorkday()
    {
        SkipToDayTwo();
        TimeManager time = TimeManager.Instance;
        PlayerManager.Instance.PlayerController.transform.position = GameObject.Find("Beth Parker").transform.position + new Vector3(0f, 0f, 1f);
        Engine.Run(5);
        Lua.Run("SetTimeSpeed(60, 600, 0)");
        time.Timer.SetCurrentTime(2, 17, 20, null);
        Engine.FrameDelta = 0.25f;

        Engine.Run(8);
        Assert.Equal(22, time.Timer.GameTime.Minute);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.IsConversationActive, 300));
        // A minute each frame of a quarter second, where the clock outside dialogue takes four.
        int minute = time.Timer.GameTime.Minute;
        Engine.Run(3);
        Assert.Equal(minute + 3, time.Timer.GameTime.Minute);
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

    [Fact]
    public void TheClockRunsThroughTheWorkdayOfANewEndlessGame()
    {
        Assert.True(Scenes.LoadWorld(menu =>
        {
            menu.InitEndlessMode();
            menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.Invoke();
        }));
        GameTime time = TimeManager.Instance.Timer.GameTime;
        Assert.Equal(FlowHandler.State.Workday, GameManager.Instance.FlowHandler.CurrentState);
        Assert.Equal((2, 8, 0), (time.Day, time.Hour, time.Minute));

        // At the endless speed of 10 a game minute takes six seconds.
        Engine.FrameDelta = 0.25f;
        Engine.Run(100);
        Assert.Equal((2, 8, 4), (time.Day, time.Hour, time.Minute));
    }

    // ---- the day's flow, skipping the intro, the autosaves

    private static FlowHandler Flow => GameManager.Instance.FlowHandler;
    private static TMPro.TMP_Text FlowText => GameObject.Find("Flow Text").GetComponent<TMPro.TMP_Text>();
    private string[] Saves => Directory.Exists(Path.Combine(DataPath, "lake", "saves")) ? Directory.GetFiles(Path.Combine(DataPath, "lake", "saves"), "*-meta.lake") : new string[0];

    /// <summary>
    /// When the one save there is was written. Saves are named by the wall clock's second, so a
    /// newer save made within the same second keeps the old name.
    /// </summary>
    private System.DateTime SaveWritten() => File.GetLastWriteTimeUtc(Assert.Single(Saves));

    /// <summary>Runs frames until the flow is in the state and its fade has lifted.</summary>
    private static void RunUntilShown(FlowHandler.State state)
    {
        Assert.True(Scenes.RunUntil(() => Flow.CurrentState == state && !Flow.TransitionShown, 1500));
    }

    [Fact]
    public void SkipIntroButtonStartsTheWorkdayOfDayTwoWithItsDateTextAndAnAutosave()
    {
        SkipToDayTwo();

        Assert.Equal(2, TimeManager.Instance.Timer.GameTime.Day);
        Assert.Equal("Tuesday September 2 morning", FlowText.text);
        Assert.False(GameManager.IsIntroActive);
        Assert.True(DialogueLua.GetVariable("FrankColeman.Meeting2Done").asBool);
        Assert.True(PlayerManager.Instance.PlayerController.gameObject.activeSelf);
        // The day's mail, which its start-of-day conversation sets.
        Assert.Equal(new[] { "E_First_Street 103", "E_First_Street 104", "Heron_Circle 201" }, PlayerManager.Instance.DeliveryData.Deliveries.ConvertAll(mail => mail.Address.Street + " " + mail.Address.Number));
        Assert.Single(Saves);
        // The day's clock runs at the speed its start-of-day conversation sets: a minute each 6 s.
        int minute = TimeManager.Instance.Timer.GameTime.Minute;
        Engine.FrameDelta = 0.25f;
        Engine.Run(100);
        Assert.InRange(TimeManager.Instance.Timer.GameTime.Minute - minute, 4, 5);
    }

    /// <summary>
    /// A dialogue script's EndWorkday() ends the workday into the evening call, shown with its
    /// place and time.
    /// </summary>
    [Fact]
    public void EndWorkdayFromADialogueScriptEndsTheDayIntoTheEveningCallWithItsPlaceText()
    {
        SkipToDayTwo();

        Lua.Run("EndWorkday()");
        RunUntilShown(FlowHandler.State.EveningCall);
        Assert.Equal("Weiss Residence, Tuesday morning", FlowText.text);
    }

    private static void PressInteract()
    {
        Input.SetKey(KeyCode.E, true);
        Engine.Step();
        Input.SetKey(KeyCode.E, false);
        Engine.Run(5);
    }

    [Fact]
    public void InteractWhileParkedAtThePostOfficeEndsTheWorkdayOnlyOnceTheMailIsDelivered()
    {
        SkipToDayTwo();
        // Takes the truck at the day's start spot and parks it in the post office's end-of-day zone.
        EnterTruck();
        GameManager.Instance.VehicleController.transform.position = GameObject.Find("Complete Day Zone").transform.position;
        Engine.Run(5);
        PressInteract();
        Assert.Equal(FlowHandler.State.Workday, Flow.CurrentState);

        Lua.Run("DeliverAllMail()");
        Engine.Run(5);
        PressInteract();
        Assert.True(Scenes.RunUntil(() => Flow.CurrentState == FlowHandler.State.EveningCall, 300));
        Assert.False(PlayerManager.Instance.IsInVehicle);
    }

    [Fact]
    public void EndWorkdayOutsideTheWorkdayIsIgnored()
    {
        Assert.True(Scenes.LoadWorld());
        Lua.Run("EndWorkday()");
        Engine.Run(120);

        Assert.Equal(FlowHandler.State.Intro, Flow.CurrentState);
        Assert.False(Flow.TransitionShown);
    }

    [Fact]
    public void AStartOfDayAutosaveWithinTheCooldownIsSkippedAndAfterItReplacesTheOldOne()
    {
        SkipToDayTwo();
        System.DateTime first = SaveWritten();

        TimeManager.Instance.UpdateAutosave();
        Engine.Run(10);
        Assert.Equal(first, SaveWritten());

        Engine.Run(300);
        TimeManager.Instance.UpdateAutosave();
        Engine.Run(10);
        Assert.True(SaveWritten() > first);
    }

    /// <summary>
    /// A conversation held on the hour, past 7:02 (here 8:00), is followed by an autosave once it
    /// has ended and the screen is clear again.
    /// </summary>
    [Fact]
    public void AConversationOnTheHourIsFollowedByAnAutosave()
    {
        SkipToDayTwo();
        System.DateTime first = SaveWritten();
        Engine.Run(300);
        TimeManager.Instance.Timer.SetCurrentTime(2, 8, 0, null);
        PlayerManager.Instance.PlayerController.transform.position = GameObject.Find("Beth Parker").transform.position + new Vector3(0f, 0f, 1f);
        Engine.Run(5);

        PressInteract();
        Assert.True(Scenes.RunUntil(() => DialogueManager.isConversationActive && DialogueManager.conversationView.isShowingResponseMenu, 900));
        ChooseResponse("Move on");
        Assert.True(Scenes.RunUntil(() => !DialogueManager.isConversationActive, 900));

        Assert.True(Scenes.RunUntil(() => SaveWritten() > first, 600));
    }

    // ---- the agenda

    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Run(3);
    }

    private static string Notes(int weekday) => PlayerAgenda.Instance.UIDays[weekday].NotesText.text;

    [Fact]
    public void TabOpensTheAgendaWithActiveQuestsOnTheirDatesAndWalkingRightTurnsThePage()
    {
        SkipToDayTwo();
        // The day's dialogue starts Beth's quest and dates it a week on.
        QuestLog.SetQuestState("Beth Parcel", QuestState.Active);
        Lua.Run("SetQuestDate(\"Beth Parcel\", \"1986/09/09\")");

        Press(KeyCode.Tab);
        PlayerAgenda agenda = PlayerAgenda.Instance;
        Assert.True(agenda.IsOpen);
        Assert.Equal("Week 36", agenda.TextWeekNumber.text);
        Assert.Equal("2", agenda.UIDays[1].TextDayOfTheMonthNumber.text);
        Assert.True(agenda.UIDays[1].HighlightImage.enabled);
        Assert.Equal(string.Empty, Notes(1));

        Press(KeyCode.D);
        Assert.Equal("9", agenda.UIDays[1].TextDayOfTheMonthNumber.text);
        Assert.Equal("- Bring Beth her parcel.", Notes(1));

        Press(KeyCode.Tab);
        Assert.False(agenda.IsOpen);
    }

    [Fact]
    public void TheAgendaStaysShutOnTheIntroDayAndLeavesOutQuestsNotStartedAndPagesStopAtTheFirstWeek()
    {
        Assert.True(Scenes.LoadWorld());
        Engine.Run(200);
        Press(KeyCode.Tab);
        Assert.False(PlayerAgenda.Instance.IsOpen);

        GameManager.Instance.SkipIntroButton.onClick.Invoke();
        RunUntilShown(FlowHandler.State.Workday);
        // Day 2's dialogue has started Beth's quest on its date; a script takes it back.
        Lua.Run("SetQuestState(\"Beth Parcel\", \"unassigned\")");
        Press(KeyCode.Tab);
        Press(KeyCode.A);

        Assert.True(PlayerAgenda.Instance.IsOpen);
        Assert.Equal("1", PlayerAgenda.Instance.UIDays[0].TextDayOfTheMonthNumber.text);
        Assert.Equal(string.Empty, Notes(1));
    }
}

// Developer tools: the developer window, the publisher menu and convention mode,
// and the analytics and playtest hooks.
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The class lists System.IDisposable again, so the interface maps to the `new` Dispose below. That
/// Dispose is the one xUnit calls, and it runs the base cleanup after resetting the flag.
/// </summary>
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
        int hour = TimeManager.Instance.Timer.GameTime.Hour;

        // Shift is held only across the backquote press and released before the window state is
        // checked.
        Input.SetKey(KeyCode.LeftShift, true);
        Press(KeyCode.BackQuote);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.True(DeveloperTools.DisplayWindow);
        // The first click picks the Time tab, whose buttons the second click then finds by label.
        Click("Time");
        Click("+01 hr");

        Assert.Equal(hour + 1, TimeManager.Instance.Timer.GameTime.Hour);
    }

    [Fact]
    public void DeliverAllMailButtonDeliversEveryMailOfTheDay()
    {
        Assert.True(Scenes.LoadWorld());
        // At least one mail must be undelivered at the start, so "all delivered" afterwards shows
        // that the button did the work.
        Assert.Contains(PlayerManager.Instance.DeliveryData.Deliveries, mail => !mail.IsDelivered);

        OpenDeveloperWindow("Time");
        Click("Deliver All Mail");

        Assert.All(PlayerManager.Instance.DeliveryData.Deliveries, mail => Assert.True(mail.IsDelivered));
    }

    [Fact]
    public void TimeBackButtonsTurnTheClockBackButNeverBeforeTheIntroDay()
    {
        Assert.True(Scenes.LoadWorld());
        TimeManager.Instance.Timer.SetCurrentTime(3, 10, 0, null);

        OpenDeveloperWindow("Time");
        Click("-01 hr");
        // Day 3 at hour 10 minus one hour gives day 3 at hour 9.
        Assert.Equal((3, 9), (TimeManager.Instance.Timer.GameTime.Day, TimeManager.Instance.Timer.GameTime.Hour));

        TimeManager.Instance.Timer.SetCurrentTime(TimeManager.INTRO_DAY, 10, 0, null);
        Click("-01 day");
        // Going back a day from the intro day at hour 10 stays on the intro day and lands at hour
        // 6 rather than moving to an earlier day.
        Assert.Equal((TimeManager.INTRO_DAY, 6), (TimeManager.Instance.Timer.GameTime.Day, TimeManager.Instance.Timer.GameTime.Hour));
    }

    [Fact]
    public void EndWorkdayButtonDeliversTheMailAndEndsTheDayUnderTheFade()
    {
        SkipToDayTwo();
        OpenDeveloperWindow("Time");
        Click("End Workday");

        // Ending the workday is expected to reach the evening call within 600 frames, with every
        // mail delivered and both end-of-day flags set.
        Assert.True(Scenes.RunUntil(() => GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.EveningCall, 600));
        Assert.All(PlayerManager.Instance.DeliveryData.Deliveries, mail => Assert.True(mail.IsDelivered));
        Assert.True(TimeManager.EndingDay);
        Assert.True(Lake.CompleteDayInteractable.WrapUpDay);
    }

    [Fact]
    public void JumpToNextDayButtonStartsTheNextDay()
    {
        SkipToDayTwo();
        OpenDeveloperWindow("Time");
        Click("Jump to next Day");

        FlowHandler flow = GameManager.Instance.FlowHandler;
        // Waiting for TransitionShown to clear as well as for the Workday state makes sure the
        // transition has finished, not only that the state has changed; the clock then reads day 3
        // after day 2.
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown, 1500));
        Assert.Equal(3, TimeManager.Instance.Timer.GameTime.Day);
    }

    /// <summary>
    /// The day grid's 15, a day with no mail, ends into the evening; Jump to next Day from there
    /// reaches the last story day, whose evening call rolls the end-game credits, which end on the menu.
    /// </summary>
    [Fact]
    public void JumpingToTheLastStoryDayEndsItWithTheEndGameCreditsAndThenTheMenu()
    {
        SkipToDayTwo();
        OpenDeveloperWindow("Time");
        // "15" is a button in the day grid.
        Click("15");
        Assert.True(Scenes.RunUntil(() => GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.EveningEvent, 1500));
        OpenDeveloperWindow("Time");
        Click("Jump to next Day");

        Assert.True(Scenes.RunUntil(() => CreditsManager.IsPlayingCreditsEndGame, 1500));
        Assert.Equal(16, TimeManager.Instance.Timer.GameTime.Day);
        // With each step covering a quarter second, 1500 steps give 375 seconds of game time for
        // the credits to end. The null-conditional makes the check read false until a menu
        // controller exists.
        Engine.FrameDelta = 0.25f;
        Assert.True(Scenes.RunUntil(() => Object.FindObjectOfType<MainMenuController>()?.Menu.activeSelf == true, 1500));
    }

    [Fact]
    public void EndWorkdayButtonInAnEndlessGameOpensTheNextDayWithTheOverlayLiftedAndItsMailListed()
    {
        StartEndlessOnFoot();
        OpenDeveloperWindow("Time");
        Click("End Workday");

        FlowHandler flow = GameManager.Instance.FlowHandler;
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown, 1500));
        // An alpha of exactly 0 on the Flow Fade group means the overlay has been lifted.
        Assert.Equal(0f, GameObject.Find("HUD Canvas").transform.Find("Flow Fade").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(3, TimeManager.Instance.Timer.GameTime.Day);
        Assert.NotEmpty(PlayerManager.Instance.DeliveryData.Deliveries);
        // Each delivery must have a HUD line in the package list or the letter list, picked by
        // IsPackage, whose text equals its address and whose image is disabled.
        Assert.All(PlayerManager.Instance.DeliveryData.Deliveries, mail => Assert.Contains(mail.IsPackage ? PlayerManager.Instance.DeliveryTextsPackages : PlayerManager.Instance.DeliveryTextsLetters,
            line => line.text.text == mail.Address.ToString() && !line.image.enabled));
    }

    /// <summary>
    /// A double click on End Workday in an endless game, the second before the fade has covered
    /// the screen, moves on one day only.
    /// </summary>
    [Fact]
    public void EndWorkdayClickedTwiceInAnEndlessGameMovesOnOneDayOnly()
    {
        StartEndlessOnFoot();
        OpenDeveloperWindow("Time");
        Click("End Workday");
        // Click steps one frame, so the second click lands one frame after the first; the clock
        // must still end on day 3, not day 4.
        Click("End Workday");

        FlowHandler flow = GameManager.Instance.FlowHandler;
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown, 1500));
        Assert.Equal(3, TimeManager.Instance.Timer.GameTime.Day);
    }

    [Fact]
    public void SkipPrologueButtonStartsTheIntroSequence()
    {
        Assert.True(Scenes.LoadWorld());
        OpenDeveloperWindow("Time");
        Click("Skip prologue");

        Assert.True(Scenes.RunUntil(() => GameManager.Instance.IntroDirector.gameObject.activeSelf, 300));
        // The timeline sequencer's active director must be the intro director's start director,
        // and the audio must not be in its inside state.
        Assert.Same(GameManager.Instance.IntroDirector.StartIntroDirector, PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommandTimeline.ActivePlayableDirector);
        Assert.False(AudioControllerFMOD.IsInside);
    }

    [Fact]
    public void PhotoModeButtonFreesTheCameraAndHidesTheUiUntilToggledBack()
    {
        Assert.True(Scenes.LoadWorld());
        OpenDeveloperWindow("Graphics");
        Click("Toggle photo mode [OFF]");

        Assert.True(PhotoModeCamera.Instance.enabled);
        Assert.False(GameManager.Instance.cinemachineBrain.enabled);
        Assert.False(GameManager.Instance.pauseMenuCanvas.enabled);

        // The button's label shows the current state, so it is clicked as [OFF] to turn photo mode
        // on and then found again as [ON] to turn it off.
        Click("Toggle photo mode [ON]");
        Assert.False(PhotoModeCamera.Instance.enabled);
        Assert.True(GameManager.Instance.cinemachineBrain.enabled);
        Assert.True(GameManager.Instance.pauseMenuCanvas.enabled);
    }

    [Fact]
    public void PhotoModeTurnedOnWhilePausedStillFliesTheCamera()
    {
        Assert.True(Scenes.LoadWorld());
        // Pausing is tried only once pausing is allowed and no camera fade is running; Escape then
        // sets the time scale to 0.
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 600));
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        OpenDeveloperWindow("Graphics");
        Click("Toggle photo mode [OFF]");
        Transform camera = PhotoModeCamera.Instance.transform;
        Vector3 start = camera.position;

        // Right mouse held with the vertical axis at 1 for ten frames must move the photo camera
        // more than 0.1 units, even while the time scale is 0.
        Input.SetKey(KeyCode.Mouse1, true);
        Input.SetAxis("Vertical", 1f);
        Engine.Run(10);
        Input.SetAxis("Vertical", 0f);
        Input.SetKey(KeyCode.Mouse1, false);

        Assert.True(Vector3.Distance(start, camera.position) > 0.1f);
    }

    [Fact]
    public void WeatherButtonsBlendToTheChosenWeatherAndWinterBringsSnowAndFrost()
    {
        Assert.True(Scenes.LoadWorld());
        Atmos.WeatherController weather = Atmos.WeatherController.Instance;
        OpenDeveloperWindow("Graphics");
        Click("Rainy");
        Click("Winter");

        Assert.Equal(Atmos.SeasonController.Season.Winter, Atmos.SeasonController.Instance.season);
        // Snow accumulation 1 and temperature -1 are set at once by the season button, before the
        // weather blend ends.
        Assert.Equal((1f, -1), (weather.snowAccumulation, weather.temperature));
        Assert.True(Scenes.RunUntil(() => !weather.transitioning, 600));
        // The timeline is compared to three decimal places once the transition is over.
        Assert.Equal(4 / 7f, weather.timeline, 3);
    }

    [Fact]
    public void AchievementButtonsSetTheTestAchievementAndClearAllAchievements()
    {
        var logs = new List<string>();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
        Assert.True(Scenes.LoadWorld());
        OpenDeveloperWindow("Graphics");

        Click("Get Test Achievement");
        Click("Get Test Achievement");
        // Two clicks log the achievement only once, because it is already set the second time.
        Assert.Single(logs, "PlatformFunc: achievement ACH_FINDCHURCH");

        Click("Clear All Steam Stats & Achievements");
        Click("Get Test Achievement");
        // After clearing, the same achievement logs again, so the message appears twice in all.
        Assert.Equal(2, logs.FindAll(l => l == "PlatformFunc: achievement ACH_FINDCHURCH").Count);
    }

    [Fact]
    public void TeleportButtonsListTheLoadedScenesTeleportsAndMoveThePlayerThere()
    {
        SkipToDayTwo();
        OpenDeveloperWindow("Locations");
        Click("Diner Parking");

        // The wait ends when the player's position equals the diner parking position held by
        // Scenes.
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.ActivePlayer.transform.position == Scenes.DinerParkingPosition, 300));
    }

    /// <summary>
    /// P opens the publisher menu with a jump to each conversation teleport of the world;
    /// Beth Parker's puts the clock on its day and the player at her conversation spot, the truck
    /// parked in her street.
    /// </summary>
    [Fact]
    public void PublisherMenuTeleportJumpsToTheConversationsDayAndPlace()
    {
        SkipToDayTwo();
        PublisherMenu publisher = Object.FindObjectOfType<PublisherMenu>();
        // The first ConversationTeleport found is taken as Beth Parker's and supplies the expected
        // spots.
        ConversationTeleport beth = Object.FindObjectOfType<ConversationTeleport>();

        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 900));
        Press(KeyCode.P);
        Assert.True(publisher.Container.activeSelf);
        // Opening the publisher menu pauses the game; invoking its first button starts the jump
        // and closes the menu.
        Assert.Equal(0f, Time.timeScale);
        publisher.Container.GetComponentInChildren<Button>().onClick.Invoke();

        Assert.False(publisher.Container.activeSelf);
        Assert.True(Scenes.RunUntil(() => !publisher.curtain.activeSelf, 600));
        Assert.Equal(Scenes.BethChatDay, TimeManager.Instance.Timer.GameTime.Day);
        // The player controller must stand exactly on the conversation spot, and the static mail
        // truck exactly on the teleport's parked spot.
        Assert.Equal(beth.playerInteractableLocation.position, PlayerManager.Instance.PlayerController.transform.position);
        Assert.Equal(beth.vehicleParkedLocation.position, PlayerManager.Instance.MailTruckStatic.transform.position);
    }

    /// <summary>A publisher menu jump to a conversation that no teleport of the world holds lifts its curtain again.</summary>
    [Fact]
    public void PublisherMenuJumpWithNoTeleportForItsConversationLiftsTheCurtain()
    {
        SkipToDayTwo();
        PublisherMenu publisher = Object.FindObjectOfType<PublisherMenu>();
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 900));
        Press(KeyCode.P);

        // Called directly with a conversation name; the only check is that the curtain lifts again
        // within 600 frames.
        publisher.TeleportToConversation("Beth Parker Parcel, 2");

        Assert.True(Scenes.RunUntil(() => !publisher.curtain.activeSelf, 600));
    }

    /// <summary>
    /// Clicks the IMGUI control with this label, then steps one frame so the click's effects are in
    /// place before the next assertion.
    /// </summary>
    private static void Click(string label)
    {
        GUI.SimulateClick(label);
        Engine.Step();
    }

    /// <summary>
    /// The boot scene's analytics manager hears the save's hook and the world's build manager
    /// marks the build neither demo nor playtest; quitting to the desktop sends nothing and opens
    /// no feedback page.
    /// </summary>
    [Fact]
    public void AnalyticsHooksAndQuitSendNothingAndMarkTheBuildNeitherDemoNorPlaytest()
    {
        var logs = new List<string>();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
        SkipToDayTwo();
        // Both flags are set to true first, so reading them back as false after the save shows
        // they were set to false again.
        DialogueLua.SetVariable("GameState.Demo", true);
        DialogueLua.SetVariable("GameState.Playtest", true);

        Press(KeyCode.Escape);
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Assert.False(DialogueLua.GetVariable("GameState.Demo").AsBool);
        Assert.False(DialogueLua.GetVariable("GameState.Playtest").AsBool);

        GameManager.Instance.PauseMenu.transform.Find("Quit To Desktop Button").GetComponent<Button>().onClick.Invoke();
        // Five frames let the quit run; the log must show "Application quit." and no
        // Application.OpenURL message.
        Engine.Run(5);
        Assert.Contains("Application quit.", logs);
        Assert.DoesNotContain(logs, l => l.StartsWith("Application.OpenURL"));
    }
}

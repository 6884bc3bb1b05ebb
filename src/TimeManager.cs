/*
 * Runs the in-game clock: a single GameTimer is advanced each frame while counting is on, and
 * normal progress stops at a fixed evening cutoff. Dialogue System Lua scripts get functions to
 * add, set, queue, pause and speed up time. OnEnable subscribes to GameManager pause, resume,
 * save, load and loaded events and to the timer's next-day event, which starts coroutines that
 * fade the date text. Those coroutines set shared static flags such as FadeDateActive and the
 * camera fade flag, then turn the update loop back on. Autosaves are requested from the day fade
 * or from a conversation's end and run through one coroutine slot with a cooldown. Endless mode
 * draws a daily weather from a weighted table.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Lanmevia;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using Atmos;
using PlayerPrefsWrapping;

/// <summary>
/// Methods often reach state through Singleton&lt;TimeManager&gt;.Instance rather than this, so
/// they expect exactly one live instance.
/// </summary>
public class TimeManager : Singleton<TimeManager>, ISaveLoadHandler {
  public GameTimer Timer;
  public Text DateUIText;
  public Text LargeTimeUIText;
  public CanvasGroup LoadingIndicatorGroup;
  /// <summary>
  /// Gates clock advance in Update. Load and StartFadeNewDay clear it; InitTime (on OnGameLoaded)
  /// and the end of a date or location fade set it again.
  /// </summary>
  public bool AllowTimeUpdateLoop;
  /// <summary>
  /// While false, Update only refreshes the timer visuals and game time does not move.
  /// </summary>
  public bool TimeCounting;
  public float NextDayCountDown;
  public delegate void FadeDateEvent ();

  /// <summary>
  /// HandleUpdateAutosave refuses to autosave while this is true, so no save happens in the middle
  /// of a day change.
  /// </summary>
  public bool IsCountdownActive => CountdownRoutine != null;
  Coroutine CountdownRoutine;
  public const float END_OF_DAY_DELAY = 5;
  /// <summary>
  /// Set once the Lua functions are registered and cleared in OnDisable.
  /// </summary>
  public static bool IsInitialized = false;

  /// <summary> To check if we should save the next time we can. </summary>
  public static bool AllowSaveEndOfDialogue = false;
  /// <summary>
  /// Cleared only when CountDownCallback finishes its delay.
  /// </summary>
  public static bool EndingDay = false;
  public static bool FadeDateActive = false;
  /// <summary> For UILoadingStreamer to check if it should show. </summary>
  public static bool LoadingOnDateScreen = false;

  public const float DEMO_FINAL_DAY = 4f;
  const string dataFile = "timer/TimeManager";
  public const int FadeDateTimeSeconds = 2;

  #region Campaign specific date variables.
  /// <summary>
  /// Each campaign date property falls back to the Classic value for any campaign not listed in its
  /// switch.
  /// </summary>
  public static int INTRO_DAY {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 1;
        case Campaign.SeasonsGreetings: return 22;
      }
      return 1;
    }
  }
  public static int INTRO_MONTH {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 9;
        case Campaign.SeasonsGreetings: return 12;
      }
      return 9;
    }
  }
  public static int INTRO_YEAR {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 1986;
        case Campaign.SeasonsGreetings: return 1985;
      }
      return 1986;
    }
  }
  public static int LAST_DAY {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 16;
        case Campaign.SeasonsGreetings: return 1;
      }
      return 16;
    }
  }
  public static int LAST_MONTH {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 9;
        case Campaign.SeasonsGreetings: return 1;
      }
      return 9;
    }
  }
  public static int LAST_YEAR {
    get {
      switch (GameManager.CurrentCampaign) {
        case Campaign.Classic: return 1986;
        case Campaign.SeasonsGreetings: return 1986;
      }
      return 1986;
    }
  }
  #endregion

  /// <summary>
  /// Day and year are compared separately and the month is ignored. For example, a date in January
  /// 1986 is past the SeasonsGreetings intro because 1986 &gt; 1985, even though its day number is
  /// below 22. This is always false in endless mode.
  /// </summary>
  public bool IsIntroDay => Timer.GameTime.Day <= INTRO_DAY && Timer.GameTime.Year <= INTRO_YEAR && !GameManager.EndlessMode;

  /// <summary>
  /// SeasonsGreetings shifts the day by 10 and wraps it into 0..30 with Mathf.Repeat. For example,
  /// day 22 gives 32, which wraps to 1, and day 1 gives 11. Classic returns the day unchanged.
  /// </summary>
  public static int GetGameplayDay (int day) {
    switch (GameManager.CurrentCampaign) {
      case Campaign.Classic: return day;
      case Campaign.SeasonsGreetings: return (int)Mathf.Repeat (day + 10, 31);
    }
    return day;
  }

  public void TestRandomWeather () {
    GetRandomWeather ();
  }

  /// <summary>
  /// This list is static and shared. Only Awake in endless mode clears and refills it, so at other
  /// times it keeps whatever it held before.
  /// </summary>
  static WeightedRandomList<Weather> WeightedWeatherList { get; set; } = new WeightedRandomList<Weather> ();

  /// <summary>
  /// Each entry gives a start weather, an end weather and a weight. The weights in this table add
  /// up to 100, and so do those in the next one.
  /// </summary>
  readonly WeightedWeather[] EndlessmodeWeatherClassic = {
      new WeightedWeather(WeatherType.Sunny, WeatherType.Sunny, 27),
      new WeightedWeather(WeatherType.Sunny, WeatherType.Cloudy, 20),
      new WeightedWeather(WeatherType.Cloudy, WeatherType.Sunny, 13),
      new WeightedWeather(WeatherType.Cloudy, WeatherType.Overcast, 13),
      new WeightedWeather(WeatherType.HeavyRain, WeatherType.Cloudy, 13),
      new WeightedWeather(WeatherType.HeavyRain, WeatherType.Thunderstorm, 7),
      new WeightedWeather(WeatherType.Cloudy, WeatherType.Cloudy, 7),
  };

  readonly WeightedWeather[] EndlessmodeWeatherSegr = {
      new WeightedWeather(WeatherType.Sunny, WeatherType.Sunny, 37),
      new WeightedWeather(WeatherType.Drizzle, WeatherType.Drizzle, 36),
      new WeightedWeather(WeatherType.Drizzle, WeatherType.Sunny, 9),
      new WeightedWeather(WeatherType.Sunny, WeatherType.Drizzle, 9),
      new WeightedWeather(WeatherType.Sunny, WeatherType.Cloudy, 9),
  };

  /// <summary>
  /// Draws one entry from the shared weighted list. It serves both the daily weather and
  /// TestRandomWeather.
  /// </summary>
  public static Weather GetRandomWeather () {
    Weather weather = WeightedWeatherList.GetRandom ();
    Debug.Log ($"Daily random weather: Start {weather.StartWeather}, End: {weather.EndWeather}, Time: {weather.Time}");
    return weather;
  }

  public static Weather DailyRandomWeather { get; private set; }

  [Tooltip ("Time before we start fading out the date text again.")]
  public float FirstTimeFadeInDelay = 1;
  public float DateTextVisibleSeconds = 2;
  /// <summary>
  /// Stored as 1 or 0 under "TimeDisplay". A missing key reads as 0, so the default is false.
  /// </summary>
  public bool PlayerPrefTimeShowDisplay {
    get { return PlayerPrefsWrapper.GetInt ("TimeDisplay", 0) == 1; }
    set {
      PlayerPrefsWrapper.SetInt ("TimeDisplay", (value ? 1 : 0));
    }
  }

  /// <summary>
  /// Resets the date to the current campaign's intro date. In endless mode it also rebuilds the
  /// weather list, clearing it first so a repeated Awake adds no duplicate entries, and picks
  /// today's weather. It then waits for the WeatherController to exist before moving to that
  /// weather.
  /// </summary>
  void Awake () {
    // Intro days
    Timer.GameTime.Day = INTRO_DAY;
    Timer.GameTime.Month = INTRO_MONTH;
    Timer.GameTime.Year = INTRO_YEAR;

    if (GameManager.EndlessMode) {
      WeightedWeatherList.Clear ();

      var weatherList = GameManager.CurrentCampaign == Campaign.Classic ? EndlessmodeWeatherClassic : EndlessmodeWeatherSegr;

      for (int i = 0; i < weatherList.Length; i++)
        WeightedWeatherList.AddEntry (weatherList[i].Weather, weatherList[i].Weight);

      DailyRandomWeather = GetRandomWeather ();

      StartCoroutine (WaitForInitialization (() => {
        // Convert.ToInt32 turns the enum into its underlying integer, which is what
        // TransitionToWeather takes.
        WeatherController.Instance.TransitionToWeather (Convert.ToInt32 (DailyRandomWeather.StartWeather), 100f);
      }));
    }
  }

  /// <summary>
  /// Checks each frame until a WeatherController instance exists, then runs the callback once.
  /// </summary>
  IEnumerator WaitForInitialization (Action callback) {
    yield return new WaitUntil (() => WeatherController.Instance != null);
    callback?.Invoke ();
  }

  /// <summary>
  /// Only hour and minute are read. They set the cutoff (17:30) from which AllowNormalTimeAddition
  /// returns false and queued time is clamped.
  /// </summary>
  public TimeContainer ClampedTime = new TimeContainer (0, 17, 30);
  bool didSubscribeEvents;

  /// <summary>
  /// Creates a timer if none is assigned. The didSubscribeEvents guard keeps the subscriptions from
  /// doubling when Update calls this again. DialogueManager.instance is used directly here, so it
  /// must already exist.
  /// </summary>
  void OnEnable () {
    if (Timer == null)
      Timer = new GameTimer ();

    if (!didSubscribeEvents) {
      GameManager.OnPaused += OnGamePaused;
      GameManager.OnResume += OnGameResumed;
      GameManager.OnStartSave += Save;
      GameManager.OnStartLoad += Load;
      GameManager.OnGameLoaded += InitTime;
      GameTimer.OnNextDay += StartFadeNewDay;

      DialogueManager.instance.initializationComplete += RegisterLuaFunctions;
      DialogueManager.instance.conversationEnded += UpdateAutoSaveEndConversation;
      didSubscribeEvents = true;
    }

    if (TimeController.Instance)
      TimeController.Override = true;

    // fromAlpha equals toAlpha here, so the fade-in branch is skipped and the minimap is set to
    // alpha 0 right away.
    FadeMinimap (DefaultFadeOutDuration, 0, 0);
    ConversationView.isGamePaused = false;
  }

  /// <summary>
  /// Writes the current game time and the description of the player's last street into the current
  /// save, then has GameManager increment its save data.
  /// </summary>
  public void Save () {
    DataManager.CurrentSave.SaveData.SetData (Timer.GameTime);
    DataManager.CurrentSave.SaveData.SetLocation (Singleton<PlayerManager>.Instance.LastStreet.Description ());
    Singleton<GameManager>.Instance.IncrementSaveData ();
  }

  /// <summary>
  /// Stops the update loop until InitTime runs on OnGameLoaded. With no current load, the time
  /// stays as it is and an error is logged.
  /// </summary>
  public void Load () {
    AllowTimeUpdateLoop = false;
    if (DataManager.CurrentLoad != null)
      Timer.GameTime = DataManager.CurrentLoad.SaveData.Time;
    else
      Debug.LogError ("Failed to access current load file");
  }

  /// <summary>
  /// The lambdas only pick out each method; their argument values are ignored. Parameters are
  /// doubles because the registered signatures take doubles.
  /// </summary>
  void RegisterLuaFunctions () {
    Lua.RegisterFunction ("AddTime", this, SymbolExtensions.GetMethodInfo (() => AddTime (0, 0, 0)));
    Lua.RegisterFunction ("SetTime", this, SymbolExtensions.GetMethodInfo (() => SetTime (0, 0, 0)));
    Lua.RegisterFunction ("PauseTime", this, SymbolExtensions.GetMethodInfo (() => PauseTime (false)));
    Lua.RegisterFunction ("SetTimeSpeed", this, SymbolExtensions.GetMethodInfo (() => SetTimeSpeed (0, 0, 0)));
    Lua.RegisterFunction ("QueueTime", this, SymbolExtensions.GetMethodInfo (() => QueueTime (0, 0, 0)));

    IsInitialized = true;
  }

  [Serializable]
  public struct TimeContainer {
    public int day, hour, minute;
    public TimeContainer (int d, int h, int m) {
      day = d;
      hour = h;
      minute = m;
    }
  }

  /// <summary>
  /// First-in, first-out store of pending deltas, drained by AddQueuedTime.
  /// </summary>
  Queue<TimeContainer> TimeToAdd = new Queue<TimeContainer> ();

  /// <summary>
  /// Convert.ToInt32 rounds to the nearest integer and sends ties to the even value, so 1.5 gives 2
  /// and 2.5 also gives 2. The time is applied when the camera next reports that it is obscured.
  /// </summary>
  public void QueueTime (double day, double hour, double minute) {
    var iDay = Convert.ToInt32 (day);
    var iHour = Convert.ToInt32 (hour);
    var iMinute = Convert.ToInt32 (minute);

    if (!applicationIsQuitting)
      TimeToAdd.Enqueue (new TimeContainer (iDay, iHour, iMinute));

    Singleton<CameraManager>.Instance.OnCameraObscured += AddQueuedTime;
  }

  void AddQueuedTime () {
    // During a workday that is already past the cutoff, all pending time is dropped.
    if (!AllowNormalTimeAddition () && Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday)
      TimeToAdd.Clear ();
    while (TimeToAdd.Count > 0) {
      var dat = TimeToAdd.Dequeue ();
      // Applies each delta. The callback then checks the cutoff and, if the clock is at or past
      // it, sets the time to 17:30 on the same day. For example, 16:00 plus 3 hours would be 19:00
      // and is set back to 17:30.
      Singleton<TimeManager>.Instance.Timer.SetCurrentTimeDelta (dat.day, dat.hour, dat.minute, () => {
        if (!AllowNormalTimeAddition ())
          Singleton<TimeManager>.Instance.Timer.SetCurrentTime (Singleton<TimeManager>.Instance.Timer.GameTime.Day, ClampedTime.hour, ClampedTime.minute);
      });
    }
    // Unsubscribes so the queue is drained once per obscured event.
    Singleton<CameraManager>.Instance.OnCameraObscured -= AddQueuedTime;
  }

  /// <summary>
  /// Zero or negative input selects the default. For example, 0 gives the default and 3 gives 3.
  /// </summary>
  float ParseFloat (double d, float defaultValue = 1) {
    return d > 0 ? Convert.ToSingle (d) : defaultValue;
  }

  /// <summary>
  /// Defaults are 10 for general speed and 5 for dialogue speed. The minute interval defaults to 60
  /// divided by the general speed that was just set, so a speed of 10 gives 6 and a speed of 20
  /// gives 3.
  /// </summary>
  public void SetTimeSpeed (double _generalSpeed = 0, double _dialogueSpeed = 0, double _minuteInterval = 0) {
    Timer.GameTime.GeneralTimeSpeed = ParseFloat (_generalSpeed, 10);
    Timer.GameTime.DialogueTimeSpeed = ParseFloat (_dialogueSpeed, 5);
    Timer.GameTime.minuteInterval = ParseFloat (_minuteInterval, 60 / Timer.GameTime.GeneralTimeSpeed);
  }

  /// <summary>
  /// Applies at once, with no cutoff clamp, unlike QueueTime.
  /// </summary>
  public void AddTime (double day, double hour, double minute) {
    var iDay = Convert.ToInt32 (day);
    var iHour = Convert.ToInt32 (hour);
    var iMinute = Convert.ToInt32 (minute);
    if (!applicationIsQuitting)
      Singleton<TimeManager>.Instance.Timer.SetCurrentTimeDelta (iDay, iHour, iMinute);
  }

  /// <summary>
  /// Ignored while quitting, loading or returning to the menu, and when there is no GameManager.
  /// </summary>
  public void SetTime (double day, double hour, double minute = 0) {
    var iDay = Convert.ToInt32 (day);
    var iHour = Convert.ToInt32 (hour);
    var iMinute = Convert.ToInt32 (minute);
    if (!applicationIsQuitting && GameManager.HasInstance && !GameManager.IsQuittingToMenu && !GameManager.IsGameLoading)
      Singleton<TimeManager>.Instance.Timer.SetCurrentTime (iDay, iHour, iMinute);
  }

  public void PauseTime (bool pause) {
    Singleton<TimeManager>.Instance.TimeCounting = !pause;
  }

  /// <summary>
  /// Starts true, so Update does not advance the clock until this is cleared.
  /// </summary>
  public bool ForcedPause = true;

  public void InitTime () {
    AllowTimeUpdateLoop = true;
  }

  /// <summary>
  /// Goes to 00:00 and then adds one day and six hours, which lands on 06:00 of the next day.
  /// </summary>
  public void IncrementDay () {
    ResetDayTime ();
    Timer.SetCurrentTimeDelta (1, 6, 0);
  }

  /// <summary>
  /// Goes to 00:00 of the previous day.
  /// </summary>
  public void DecrementDay () {
    ResetDayTime ();
    Timer.SetCurrentTimeDelta (-1, 0, 0);
  }

  public void ResetDayTime () {
    Timer.SetCurrentTime (Timer.GameTime.Day, 0, 0);
  }

  /// <summary>
  /// Undoes the OnEnable subscriptions. Dialogue handlers and Lua functions are left alone when
  /// quitting or when no DialogueManager exists.
  /// </summary>
  void OnDisable () {
    if (didSubscribeEvents) {
      GameManager.OnPaused -= OnGamePaused;
      GameManager.OnResume -= OnGameResumed;
      GameManager.OnStartSave -= Save;
      GameManager.OnStartLoad -= Load;
      GameManager.OnGameLoaded -= InitTime;
      GameTimer.OnNextDay -= StartFadeNewDay;

      if (!Singleton<GameManager>.applicationIsQuitting && DialogueManager.HasInstance) {
        DialogueManager.instance.initializationComplete -= RegisterLuaFunctions;
        DialogueManager.instance.conversationEnded -= UpdateAutoSaveEndConversation;

        UnregisterLuaFunctions ();
      }

      didSubscribeEvents = false;
    }

    TimeController.Override = false;
    IsInitialized = false;
  }

  /// <summary>
  /// Waits until the camera is visible again before checking whether to autosave.
  /// </summary>
  private void UpdateAutoSaveEndConversation (Transform t) {
    if (!GameManager.EndlessMode)
      Singleton<CameraManager>.Instance.OnCameraVisible += HandleUpdateAutosave;
  }

  private void HandleUpdateAutosave () {
    // Every listed condition must hold. AllowSaveEndOfDialogue is consumed here, and a save
    // already running or cooling down causes the request to be dropped.
    if (!GameManager.EndlessMode && ShouldSaveEndOfDialogue && AllowSaveEndOfDialogue && !DialogueManager.IsConversationActive && !EveningMenu.EveningEventActive && !Singleton<TimeManager>.Instance.IsCountdownActive && !ArcadeInteractable.IsPlayerPlaying) {
      makeAutosave = true;
      AllowSaveEndOfDialogue = false;
      if (UpdateSaveRoutine == null) {
        UpdateSaveRoutine = StartCoroutine (UpdateAutoSave (0.3f));
      }
    }

    // Removed in every case, so each conversation end checks once.
    Singleton<CameraManager>.Instance.OnCameraVisible -= HandleUpdateAutosave;
  }

  void UnregisterLuaFunctions () {
    Lua.UnregisterFunction ("AddTime");
    Lua.UnregisterFunction ("SetTime");
    Lua.UnregisterFunction ("PauseTime");
    Lua.UnregisterFunction ("SetTimeSpeed");
    Lua.UnregisterFunction ("QueueTime");
  }

  void OnGameResumed (bool user) {

    TimeCounting = true;
  }

  void OnGamePaused (bool user) {
    TimeCounting = false;
  }

  /// <summary>
  /// Musings do not count as conversations, so the general speed applies during them.
  /// </summary>
  public bool IsConversationActive {
    get {
      return DialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing;
    }
  }

  /// <summary>
  /// Start and stop clock when Speeds are not correct.
  /// </summary>
  void CheckSpeedFactorRequirments () {
    // The clock stops when the active speed is zero or negative, which also avoids dividing by it.
    // Otherwise the minute interval comes from the active speed; a dialogue speed of 5 gives 12.
    // This runs every frame while the loop is allowed and not force-paused, and it sets
    // TimeCounting from the cutoff check, replacing whatever a pause handler or PauseTime set.
    if ((!IsConversationActive && Timer.GameTime.GeneralTimeSpeed <= 0) || (IsConversationActive && Timer.GameTime.DialogueTimeSpeed <= 0)) {
      TimeCounting = false;
    } else {
      if (!IsConversationActive) {
        Timer.GameTime.minuteInterval = 60 / Timer.GameTime.GeneralTimeSpeed;
      } else {
        Timer.GameTime.minuteInterval = 60 / Timer.GameTime.DialogueTimeSpeed;
      }
      TimeCounting = AllowNormalTimeAddition ();
    }
  }

  /// <summary>
  /// For example, 17:29 gives true, and 17:30 or 18:00 gives false.
  /// </summary>
  bool AllowNormalTimeAddition () =>
    Timer.GameTime.Hour < ClampedTime.hour ||
    (Timer.GameTime.Hour == ClampedTime.hour && Timer.GameTime.Minute < ClampedTime.minute);

  /// <summary>
  /// The clock advances only when the loop is allowed, there is no forced pause and time is
  /// counting. In every other case only the visuals refresh. The day is copied into
  /// ConversationView each frame.
  /// </summary>
  void Update () {
    if (Timer == null) {
      Timer = new GameTimer ();
      OnEnable ();
    }

    if (AllowTimeUpdateLoop) {
      if (!ForcedPause) {
        if (TimeCounting) {
          Timer.Update (Time.deltaTime, IsConversationActive);
        } else
          Timer.UpdateVisuals ();

        CheckSpeedFactorRequirments ();
      } else {
        Timer.UpdateVisuals ();
      }
    } else {
      Timer.UpdateVisuals ();
    }

    ConversationView.Day = Timer.GameTime.Day;
  }

  /// <summary>
  /// Stops any running countdown first, so only one day change is in progress at a time.
  /// </summary>
  public void TriggerCountdownRoutineDelay () {
    if (CountdownRoutine != null) {
      StopCoroutine (CountdownRoutine);
      CountdownRoutine = null;
    }

    CountdownRoutine = StartCoroutine (CountDownCallback (NextDayCountDown));
  }

  /// <summary>
  /// Clears the mail-delivered flag, skips the conversation camera fade and marks the camera fade
  /// active. It then advances to 06:00 of the next day and waits 5 seconds plus one frame before
  /// clearing the flags and its own handle.
  /// </summary>
  IEnumerator CountDownCallback (float fadeDuration) {
    PlayerManager.HasDeliveredMailForToday = false;

    ConversationCameraController.SkipFade = true;
    Singleton<CameraManager>.Instance.IsFadeActive = true;

    // With Classic's INTRO_DAY of 1, the minimap is hidden only from day 3 on.
    if (Minimap != null && Minimap.IsVisible && Timer.GameTime.Day > INTRO_DAY + 1) {
      FadeMinimap (0.1f, 0, 0);
    }

    IncrementDay ();

    yield return Yielders.Get (5);
    yield return null;

    EndingDay = false;
    ConversationCameraController.SkipFade = false;
    CountdownRoutine = null;
  }

  /// <summary>
  /// Looked up lazily. Unity's null check makes it search again if the minimap object was
  /// destroyed.
  /// </summary>
  public MinimapBehaviour Minimap {
    get {
      if (_minimap == null)
        _minimap = FindObjectOfType<MinimapBehaviour> ();

      return _minimap;
    }
  }

  MinimapBehaviour _minimap;
  const string ENDLESS_MODE_DATE_TEXT = "New day";

  /// <summary>
  /// A fade-in waits until the player is not in an action and replaces any pending fade-in. Fades
  /// out, or fades that keep the same alpha, apply at once.
  /// </summary>
  public void FadeMinimap (float duration, float fromAlpha, float toAlpha) {
    if (fromAlpha < toAlpha) // Only fade it in if player is free.
    {
      if (MinimapFadeRoutine != null)
        StopCoroutine (MinimapFadeRoutine);

      MinimapFadeRoutine = StartCoroutine (FadeMinimapWhenPlayerFree (duration, fromAlpha, toAlpha));
    } else
    if (Minimap) Minimap.FadeMinimap (duration, fromAlpha, toAlpha);
  }

  Coroutine MinimapFadeRoutine;

  IEnumerator FadeMinimapWhenPlayerFree (float duration, float fromAlpha, float toAlpha) {
    yield return new WaitUntil (() => !PlayerMovementController.isDoingAction);
    if (Minimap) Minimap.FadeMinimap (duration, fromAlpha, toAlpha);
    MinimapFadeRoutine = null;
  }

  IEnumerator StartFadeAfterSeconds (float seconds) {
    yield return Yielders.Get (seconds);

    StartFadeNewDay (0);
  }

  /// <summary>
  /// Runs on the timer's next-day event. Outside endless mode and loading, it starts the date fade
  /// unless one is already running. Endless mode draws new weather. In both cases the loop stops
  /// until a fade sets it again.
  /// </summary>
  public void StartFadeNewDay (int day = 0, bool normalDay = true) {
    if (!GameManager.IsGameLoading) {
      if (!GameManager.EndlessMode && fadingDateRoutine == null)
        fadingDateRoutine = StartCoroutine (FadeDateText (DateUIText, DefaultFadeInDuration, DefaultFadeOutDuration));
    }

    // Makes sure a new random weather is displayed on the date when in Endlessmode.
    if (GameManager.EndlessMode) {
      if (GameManager.IsGameLoadingEndlessMode) {
        Debug.Log ("---> StartFadeNewDay -> Get weather from save file.");
      } else {
        Debug.Log ("---> StartFadeNewDay -> Generating random weather.");
      }
      DailyRandomWeather = GetRandomWeather ();
    }
    AllowTimeUpdateLoop = false;
  }

  Coroutine fadingLocationRoutine;
  Coroutine fadingDateRoutine;

  /// <summary>
  /// Only one location fade runs at a time; later calls are ignored while it does.
  /// </summary>
  public void StartFadeLocation (float duration, string location, Action callback) {
    if (fadingLocationRoutine == null)
      fadingLocationRoutine = StartCoroutine (FadeLocationText (DateUIText, location, DefaultFadeInDuration, DefaultFadeOutDuration, duration, callback));
  }

  /// <summary>
  /// Drops the last character and every comma from the formatted date, then appends the part-of-day
  /// text.
  /// </summary>
  public string GetDateText () {
    if (GameManager.EndlessMode)
      return ENDLESS_MODE_DATE_TEXT;

    var text = Extensions.GetDateFromString (Timer.GameTime.Year, Timer.GameTime.Month, Timer.GameTime.Day);
    return string.Format ("{0} {1}", text.Remove (text.Length - 1).Replace (",", string.Empty), Timer.GetPartOfDayText ());
  }

  /// <summary>
  /// Keeps only the part of the date before the first comma and appends the part of day to it.
  /// </summary>
  public string GetLocationText (string location) {
    var dateParts = Extensions.GetDateFromString (Timer.GameTime.Year, Timer.GameTime.Month, Timer.GameTime.Day).Split (',');
    dateParts[0] += " " + Timer.GetPartOfDayText ();
    return location + ", " + dateParts[0];
  }

  public void FadeDate (Action callback) {
    if (fadingDateRoutine == null)
      fadingDateRoutine = StartCoroutine (FadeDateText (DateUIText, DefaultFadeInDuration, DefaultFadeOutDuration, callback));
  }

  public float DefaultFadeOutDuration = 1f;

  public float DefaultFadeInDuration = 1f;

  void SetFadeFlags () {
    FadeDateActive = true;
    Singleton<CameraManager>.Instance.IsFadeActive = true;
    GameManager.IsPauseAllowed = false;
  }

  /// <summary>
  /// Day and year are compared separately. For SeasonsGreetings (day 1, year 1986), any day in 1986
  /// qualifies.
  /// </summary>
  void UpdateEndGame () {
    var hasTransitioned = Singleton<GameManager>.Instance.hasDoneFirstTransition;
    if (Timer.GameTime.Day >= LAST_DAY && Timer.GameTime.Year >= LAST_YEAR) {
      FadeDateActive = false;
      GameManager.IsPauseAllowed = true;
      Singleton<CameraManager>.Instance.IsFadeActive = false;
    }
  }

  /// <summary>
  /// Shows the loading streamer only while the scene is not fully loaded, then waits until it is.
  /// </summary>
  IEnumerator UpdateDateLoading (float inRate) {
    if (PersistentLoadingManager.Instance.SceneLoadingProgress < 1) {
      UILoadingStreamer.Instance.Show ();
      yield return new WaitUntil (() => PersistentLoadingManager.Instance.SceneLoadingProgress >= 1);
    }
  }

  public static FadeDateEvent OnAbleToFadeDate;
  public static FadeDateEvent OnFadingDate;

  /// <summary>
  /// Fade(0, 0) makes the rate infinite, so the camera fade alpha reaches 0 on the first frame. The
  /// date stays visible for DateTextVisibleSeconds; then the text is hidden, the flags are cleared
  /// and the loop restarts one second later.
  /// </summary>
  IEnumerator FadeDateText (Text dateUIText, float durationIn, float durationOut, Action callback = null) {
    SetFadeFlags ();
    UpdateEndGame ();

    StartCoroutine (Fade (0, 0));
    yield return Yielders.Get (DateTextVisibleSeconds);

    OnAbleToFadeDate?.Invoke ();
    OnFadingDate?.Invoke ();

    dateUIText.color = Color.clear;
    LargeTimeUIText.color = Color.clear;
    LoadingIndicatorGroup.alpha = 0;

    yield return Yielders.Get (1);

    Singleton<CameraManager>.Instance.IsFadeActive = false;
    FadeDateActive = false;
    GameManager.IsPauseAllowed = true;
    AllowTimeUpdateLoop = true;

    if (!GameManager.EndlessMode)
      UpdateAutosave ();

    fadingDateRoutine = null;
  }

  public void UpdateAutosave () {
    if (GameManager.EndlessMode)
      return;

    // For example, a save loaded on day 3 allows this on day 4 or later. It needs a positive
    // loaded day and a day past the intro. During a conversation the save is deferred to the end
    // of the dialogue instead.
    if (GameManager.DayLoadedSave < Singleton<TimeManager>.Instance.Timer.GameTime.Day && GameManager.DayLoadedSave > 0 && Singleton<TimeManager>.Instance.Timer.GameTime.Day >= INTRO_DAY + 1) {
      makeAutosave = ShouldSaveStartOfDay;
      if (!DialogueManager.IsConversationActive) {
        if (UpdateSaveRoutine == null) {
          UpdateSaveRoutine = StartCoroutine (UpdateAutoSave (0));
        }
      } else {
        AllowSaveEndOfDialogue = ShouldSaveStartOfDay;
      }
    }
  }

  /// <summary>
  /// The callback runs only after scene loading completes, and the flags reset one second after
  /// that.
  /// </summary>
  IEnumerator FadeLocationText (Text dateUIText, string location, float durationIn, float durationOut, float durationInBackground, Action callback = null) {
    SetFadeFlags ();
    yield return UpdateDateLoading (1 / durationInBackground);
    callback?.Invoke ();

    OnAbleToFadeDate?.Invoke ();
    OnFadingDate?.Invoke ();

    yield return Yielders.Get (1);

    ResetFlags ();
  }

  void ResetFlags () {
    Singleton<CameraManager>.Instance.IsFadeActive = false;
    FadeDateActive = false;
    GameManager.IsPauseAllowed = true;
    AllowTimeUpdateLoop = true;

    fadingDateRoutine = null;
    fadingLocationRoutine = null;
  }

  /// <summary>
  /// Interpolates the camera fade from its current alpha. Mathf.Lerp clamps its input, so the final
  /// value equals the target.
  /// </summary>
  IEnumerator Fade (float target, float duration) {
    float i = 0.0f;
    float inRate = 1 / duration;
    float start = Singleton<CameraManager>.Instance.CameraFade.alpha;
    while (i < 1.0f) {
      i += Time.deltaTime * inRate;
      Singleton<CameraManager>.Instance.CameraFade.alpha = Mathf.Lerp (start, target, i);
      yield return null;
    }
  }

  public bool ShouldSaveStartOfDay;

  /// <summary> Should the game save after the next dialogue has ended? </summary>
  public bool ShouldSaveEndOfDialogue;
  public bool ShouldSaveQuitGame;

  Coroutine UpdateSaveRoutine;
  bool makeAutosave;
  public const int MAX_AUTOSAVE_SLOTS = 1;
  const float AUTOSAVE_COOLDOWN = 5;

  /// <summary>
  /// Waits until no transition is showing, then saves. The 5-second cooldown keeps the slot busy,
  /// so requests during that time are dropped.
  /// </summary>
  IEnumerator UpdateAutoSave (float delay = 0) {
    yield return new WaitUntil (() => !Singleton<GameManager>.Instance.FlowHandler.TransitionShown);

    UpdateAutoSave ();
    yield return null;

    yield return Yielders.Get (AUTOSAVE_COOLDOWN);

    UpdateSaveRoutine = null;
  }

  /// <summary>
  /// Sundays are excluded, except day 29 in SeasonsGreetings.
  /// </summary>
  bool IsWorkdayActive () =>
    SpecialEventHandler.CurrentEventType == SpecialEventHandler.EventTypes.None &&
    Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday &&
    (!Timer.GameTime.IsSunday || (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && Timer.GameTime.Day == 29));

  string[] saveFileNames;
  SaveData cachedSaveFile;

  /// <summary>
  /// On SeasonsGreetings day 29 the save is skipped until a Lua flag is true. Before saving, each
  /// autosave in the current campaign's slot is deleted, so this path leaves one fresh autosave
  /// there.
  /// </summary>
  void UpdateAutoSave () {
    if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
      if (Singleton<TimeManager>.Instance.Timer.GameTime.Day == 29) {
        if (!DialogueLua.GetVariable ("AngieEastman.Meeting2Done").asBool)
          return;
      }
    }
    if (makeAutosave && !IsIntroDay && IsWorkdayActive () && !Singleton<GameManager>.Instance.IsShowingCredits) {
      saveFileNames = DataManager.GetSortedFileNamesFiltered (GameManager.CurrentCampaign, DataManager.SaveSlot [(int)GameManager.CurrentCampaign]);
      for (int i = 0; i < saveFileNames.Length; i++) {
        cachedSaveFile = DataManager.LoadMetaDataFromCache (saveFileNames[i]);
        // Null entries are logged and skipped by the check below.
        if (cachedSaveFile == null) Debug.LogError ("Cached file was null: " + saveFileNames[i], gameObject);
        if (cachedSaveFile != null && cachedSaveFile.IsAutosave && cachedSaveFile.SaveSlot == DataManager.SaveSlot [(int)GameManager.CurrentCampaign])
          DataManager.DeleteSave (cachedSaveFile.Name);
      }

      DataManager.saveIsAutosave = true;
      Singleton<GameManager>.Instance.SaveGame ();
      makeAutosave = false;
      AllowSaveEndOfDialogue = false;
      DataManager.RefreshCachedSaves ();
    }
  }

  IEnumerator TestLoadIcon () {
    TimeManager.LoadingOnDateScreen = true;
    yield return Yielders.Get (10);
    TimeManager.LoadingOnDateScreen = false;
  }

  /// <summary>
  /// Same day-29 rule as UpdateAutoSave, and only during a workday with no conversation active.
  /// </summary>
  public bool AllowedSaveQuitGame {
    get {
      if (!CustomDialogueManager.IsConversationActive && Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday) {
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 29) {
          if (!DialogueLua.GetVariable ("AngieEastman.Meeting2Done").asBool)
            return false;
        }
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Endless mode saves directly as a normal save. Story mode goes through UpdateAutoSave with all
  /// of its checks.
  /// </summary>
  internal void UpdateAutoSaveQuit () {
    if (ShouldSaveQuitGame && AllowedSaveQuitGame) {
      makeAutosave = true;
      if (GameManager.EndlessMode) {
        DataManager.saveIsAutosave = false;
        Singleton<GameManager>.Instance.SaveGame ();
      } else
        UpdateAutoSave ();
    }
  }
}

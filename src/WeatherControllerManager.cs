/*
 * Drives each day's scheduled weather through WeatherController: a start weather applies until the
 * game clock passes the day's switch hour, then the end weather takes over. Checks run from a
 * repeating coroutine and on each passed hour. They also run instantly when a game loads or a new
 * day begins, which first resets the season, temperature and snow by campaign. Lua functions
 * registered on enable let dialogue scripts set temperature and snow or force a weather type,
 * which suspends the schedule for the rest of that day.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Atmos;
using PixelCrushers.DialogueSystem;
using Lanmevia;

[System.Serializable]
public class Weather
{
    public const float Min = 0;
    public const float Max = 24;
    /// <summary>
    /// The hour of day, compared with CurrentGameTime, at which EndWeather replaces StartWeather;
    /// Min and Max give the 0 to 24 hour range.
    /// </summary>
    public float Time = 0f;

    private bool IsNone => EndWeather == WeatherType.None;
    
    public WeatherType StartWeather = WeatherType.None;
    public WeatherType EndWeather = WeatherType.None;
}

[System.Serializable]
public class WeightedWeather
{
    /// <summary>
    /// Switch hour for weathers built from a start/end pair: 13 means the end weather takes over
    /// from 13:00.
    /// </summary>
    private const float TIME_VALUE = 13f;

    public Weather Weather { get; set; }
    public float Weight { get; set; }


    public WeightedWeather(Weather weather, float weight)
    {
        this.Weather = weather;
        this.Weight = weight;
    }

    public WeightedWeather(WeatherType startWeather, WeatherType endWeather, float weight)
    {
        this.Weather = new Weather
        {
            StartWeather = startWeather,
            EndWeather = endWeather,
            Time = TIME_VALUE
        };

        Weight = weight;
    }
}

public class WeatherControllerManager : MonoBehaviour
{
    /// <summary>
    /// Hours as a fraction of a day: 14:30 gives 14.5.
    /// </summary>
    private float CurrentGameTime => TimeManager.Instance.Timer.GameTime.Hour + (TimeManager.Instance.Timer.GameTime.Minute / 60f);
	private bool IsTimeManagerValid => TimeManager.HasInstance && TimeManager.Instance.Timer != null && TimeManager.Instance.Timer.GameTime != null;
    private bool IsControllerValid => Controller != null && !Controller.transitioning;
    private WeatherController Controller => WeatherController.Instance;
    
    private Weather WeatherToday
    {
        get
        {
            // Endless mode uses the daily random weather when one exists; otherwise the list is
            // indexed by gameplay day, so day 1 reads Weather[0], and days past the end of the
            // list have no weather.
            if (GameManager.EndlessMode && TimeManager.DailyRandomWeather != null)
                return TimeManager.DailyRandomWeather;
            else
            {
                int gameplayDay = TimeManager.GetGameplayDay(TimeManager.Instance.Timer.GameTime.Day);

                if (gameplayDay - 1 < Weather.Count)
                    return Weather[gameplayDay - 1];
                else
                    return null;
            }
        }
    }

    private Coroutine routine = null;
    /// <summary>
    /// Holds the game day minus 1 from when a Lua command forced the weather; while it matches
    /// today, scheduled updates are skipped, and from the next day it no longer matches.
    /// </summary>
    private int overrideDay = -1;
    private bool isUpdateWeatherAllowed = true;

    [Tooltip("Every x seconds the script will check if the weather type should be updated. Script also checks every time a full hour passes.")]
    public float UpdateIntervalSeconds = 15f;

    public bool Debugging;

    public static WeatherType CurrentWeather = WeatherType.None;
    public List<Weather> Weather = new List<Weather>(15);


    [Header("Debug (NaN check)")]
    public int startWeather;
    public int endWeather;

    private void Update()
    {
        if (!TimeManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && TimeManager.Instance.TimeCounting &&
            WeatherToday != null && routine == null)
        {
            routine = StartCoroutine(UpdateWeather());
        }
    }

    IEnumerator UpdateWeather()
    {
        while (isUpdateWeatherAllowed)
        {
            UpdateWeatherType();

            if (Debugging)
                Debug.Log(" --> Waiting: " + UpdateIntervalSeconds, this);

            yield return Yielders.Get(UpdateIntervalSeconds); 
        }
    }

    private void UpdateWeatherType(bool instantTransition = false)
    {
        // Skips the check while the clock, today's weather or the controller is missing, while a
        // transition is in progress, or on a day whose weather was forced by command.
        if (IsTimeManagerValid && WeatherToday != null && overrideDay != TimeManager.Instance.Timer.GameTime.Day - 1 &&
            IsControllerValid)
        {
            #region Start/End transition

            // Example: a switch hour of 13 and a game time of 14.5 take this branch if an end
            // weather is set; before 13, or with no end weather, the start weather applies.
            if (CurrentGameTime >= WeatherToday.Time && WeatherToday.EndWeather != WeatherType.None)
            {
                float time = Controller.settings.GetKeyframeTime(WeatherToday.EndWeather.Description());

                // Transitions only when the controller's timeline is not already within 0.01 of
                // the target keyframe, so repeated checks do not restart a finished transition.
                if (!Extensions.FastApproximately(Controller.timeline, time, 0.01f))
                {
                    endWeather = System.Convert.ToInt32(WeatherToday.EndWeather);
                    if (float.IsNaN(endWeather))
                        Debug.LogError("End weather value is NaN", gameObject);

                    // Instant requests, from a game load or a new day, use a near-zero duration;
                    // regular checks blend over 60.
                    if (instantTransition)
                        Controller.TransitionToWeather(endWeather, 0.0001f);
                    else
                        Controller.TransitionToWeather(endWeather, 60f);

                    if (Debugging)
                        Debug.Log("Transitioning to end weather: " + WeatherToday.EndWeather);

                    CurrentWeather = WeatherToday.EndWeather;
                }
            }
            else if (WeatherToday.StartWeather != WeatherType.None)
            {
                // The start weather finds its keyframe through the settings' weatherTypes list by
                // enum value, while the end weather uses its description.
                float time = Controller.settings.GetKeyframeTime(Controller.settings.weatherTypes[System.Convert.ToInt32(WeatherToday.StartWeather)]);

                if (!Extensions.FastApproximately(Controller.timeline, time, 0.01f))
                {
                    startWeather = System.Convert.ToInt32(WeatherToday.StartWeather);
                    if (float.IsNaN(startWeather))
                        Debug.LogError("Start weather value is NaN", gameObject);

                    Controller.TransitionToWeather(startWeather, 0.0001f);

                    if (Debugging)
                        Debug.Log("Transitioning to start weather: " + WeatherToday.StartWeather);

                    CurrentWeather = WeatherToday.StartWeather;
                }
            }

            #endregion
        }
    }

    private void OnEnable()
    {
        RegisterCommands();

        // Starts the loop here as well; Update starts one only while routine is null.
        routine = StartCoroutine(UpdateWeather());

        GameTime.OnTimePassed += OnHourPassed;

        GameTimer.OnNextDay += OnNextDay;

        GameManager.OnGameLoaded += InitializeTemperature;
		GameManager.OnGameLoaded += InitializeSeason;
    }

    private void OnDisable()
    {
        UnregisterCommands();

        GameTime.OnTimePassed -= OnHourPassed;

        GameTimer.OnNextDay -= OnNextDay;

        GameManager.OnGameLoaded -= InitializeTemperature;
		GameManager.OnGameLoaded -= InitializeSeason;
        
        if(routine!=null)
        {
            StopCoroutine(routine);
            routine = null;
        }
    }

    private void OnNextDay(int day, bool isNormalDay = true)
    {
        if (isUpdateWeatherAllowed)
        {
            if (Debugging)
                Debug.Log(" -- Update OnNextDay", this);

			InitializeSeason();
            // Season comes before temperature, and InitializeTemperature ends with an instant
            // weather check for the new day.
            InitializeTemperature();
        }
    }

    private void InitializeSeason()
    {
		SeasonController.Instance.SetSeason(GameManager.CurrentCampaign == Campaign.SeasonsGreetings ? SeasonController.Season.Winter : SeasonController.Season.Summer);
    }

    private void InitializeTemperature()
    {
        if (isUpdateWeatherAllowed)
        {
            // The SeasonsGreetings campaign gets -1 degrees with full snow; every other campaign
            // gets 22 degrees and no snow.
            WeatherController.Instance.SetTemperature(GameManager.CurrentCampaign == Campaign.SeasonsGreetings ? -1 : 22);
            WeatherController.Instance.SetSnowAccumulation(GameManager.CurrentCampaign == Campaign.SeasonsGreetings ? 1 : 0);

            UpdateWeatherType(true);
        }
    }

    private void OnHourPassed(int hoursPassed)
    {
        if (isUpdateWeatherAllowed && hoursPassed > 0)
        {
            if (Debugging)
                Debug.Log(" -- Update hour", this);

            UpdateWeatherType();
        }
    }

    private void SetWeatherType(double type)
    {
        Controller.TransitionToWeather(System.Convert.ToInt32(type), 60f);
        // Records today so that UpdateWeatherType leaves the forced weather in place until the day
        // changes.
        overrideDay = TimeManager.Instance.Timer.GameTime.Day - 1;
    }

    private void SetWeatherType(double type, double speed)
    {
        // This two-argument form, registered as SetWeather, does nothing in endless mode; the
        // one-argument SetWeatherType still applies there.
        if (GameManager.EndlessMode)
            return;

        Controller.TransitionToWeather(System.Convert.ToInt32(type), System.Convert.ToSingle(speed));
        overrideDay = TimeManager.Instance.Timer.GameTime.Day - 1;
    }

    private void SetTemperature(double celcius)
    {
        // Lua numbers arrive as double, and the cast drops any fraction, so 21.7 sets 21 degrees.
        Controller.SetTemperature((int)celcius);
    }

    private void SetSnowAccumulation(double snowAccumulation)
    {
        Controller.SetSnowAccumulation((float)snowAccumulation);
    }

    private void RegisterCommands()
    {
        // The lambdas identify which overload to register; SetWeather maps to the overload that
        // takes a speed.
        Lua.RegisterFunction(nameof(SetWeatherType), this, SymbolExtensions.GetMethodInfo(() => SetWeatherType(0)));
        Lua.RegisterFunction("SetWeather", this, SymbolExtensions.GetMethodInfo(() => SetWeatherType(0, 60)));
        Lua.RegisterFunction(nameof(SetTemperature), this, SymbolExtensions.GetMethodInfo(() => SetTemperature(0)));
        Lua.RegisterFunction(nameof(SetSnowAccumulation), this, SymbolExtensions.GetMethodInfo(() => SetSnowAccumulation(0)));
    }

    private void UnregisterCommands()
    {
        // These names must match the ones registered in RegisterCommands.
        Lua.UnregisterFunction(nameof(SetWeatherType));
        Lua.UnregisterFunction("SetWeather");
        Lua.UnregisterFunction(nameof(SetTemperature));
        Lua.UnregisterFunction(nameof(SetSnowAccumulation));
    }
}

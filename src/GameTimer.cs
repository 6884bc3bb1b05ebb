/*
 * Keeps the in-game calendar clock, advances it from frame time and pushes the result to the sky,
 * the dialogue variables and UI text. Update builds up elapsed real time and, once per minute
 * interval, calls SetCurrentTimeDelta to move the clock one minute. SetCurrentTimeDelta carries
 * minutes into hours, days, months and years, applies the workday and campaign limits, and writes
 * the result back to GameTime. After that it syncs the Lua variables and raises the day and hour
 * events. The SetCurrentTime overloads write fields directly and skip all of that.
 */
using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Lanmevia;

[Serializable]
public class GameTimer
{
	[Serializable]
	public class DigitalTime
	{
		public float hour;

		public float minute;

		public DigitalTime(float hr, float min)
		{
			hour = hr;
			minute = min;
		}
	}

	[Serializable]
	public class TimeRange
	{
		public DateTime TimeMin = new DateTime(2000, 1, 1, 0, 0, 0);

		public DateTime TimeMax = new DateTime(2000, 1, 1, 0, 0, 0);

		public string FullName = "Morning";

		public TimeRange(int minHr, int minMin, int maxHr, int maxMin, string name)
		{
			TimeMin = new DateTime(2000, 1, 1, minHr, minMin, 0);
			TimeMax = new DateTime(2000, 1, 1, maxHr, maxMin, 0);
			FullName = name;
		}

		public TimeRange(DateTime min, DateTime max, string name)
		{
			TimeMin = min;
			TimeMax = max;
			FullName = name;
		}
	}

	public delegate void TimeEvent(int day, bool isNormalDay = true);

	/// <summary>
	/// Scratch values for SetCurrentTimeDelta, reloaded from GameTime at the start of every call,
	/// so nothing carries over between calls.
	/// </summary>
	private int calculatedMinutes;

	private int calculatedHours;

	private int calculatedDays;

	private int calculatedMonths;

	private int calculatedYears;

	private GameTime gameTime = new GameTime();

	/// <summary>
	/// Ranges are inclusive and checked in order by GetPartOfDayText; the last one wraps past
	/// midnight.
	/// </summary>
	public TimeRange[] timeRanges = new TimeRange[5]
	{
		new TimeRange(5, 0, 11, 59, "morning"),
		new TimeRange(12, 0, 13, 59, "noon"),
		new TimeRange(14, 0, 17, 59, "afternoon"),
		new TimeRange(18, 0, 22, 59, "evening"),
		new TimeRange(23, 0, 4, 59, "night")
	};

	public GameTime GameTime
	{
		get
		{
			return gameTime;
		}
		set
		{
			gameTime = value;
		}
	}

	public static event TimeEvent OnNextDay;

	/// <summary>
	/// Increment is added to a running total; only crossing GameTime.minuteInterval advances the
	/// clock, by exactly one minute, and the total restarts at zero rather than keeping the
	/// overflow.
	/// </summary>
	public void Update(float increment, bool isConversationActive, Action OnUpdateComplete = null)
	{
		GameTime.currentTime += increment;
		if (GameTime.currentTime >= GameTime.minuteInterval)
		{
			GameTime.currentTime = 0f;
			SetCurrentTimeDelta(0, 0, 1, OnUpdateComplete);
			if (Lanmevia.Singleton<AICarManager>.HasInstance)
			{
				Lanmevia.Singleton<AICarManager>.Instance.spawnTimerMinutes++;
			}
			if (Lanmevia.Singleton<AICharacterManager>.HasInstance)
			{
				Lanmevia.Singleton<AICharacterManager>.Instance.spawnTimerMinutes++;
			}
		}
		// Seconds come from the leftover total scaled by the dialogue or general speed, so the sky
		// moves smoothly between whole-minute steps.
		GameTime.Second = Mathf.FloorToInt(GameTime.currentTime % 60f * (isConversationActive ? GameTime.DialogueTimeSpeed : GameTime.GeneralTimeSpeed));
		UpdateVisuals();
	}

	public void UpdateVisuals()
	{
		// Does nothing when no TimeController exists; otherwise forces clock mode so the sky
		// follows the game time instead of its own cycle.
		if (Atmos.TimeController.Instance)
		{
			Atmos.TimeController.Override = true;
			Atmos.TimeController.Instance.timeMode = Atmos.TimeController.TimeMode.Clock;
			Atmos.TimeController.Instance.SetTime(GameTime.Hour, GameTime.Minute, GameTime.Second);
		}
	}

	/// <summary>
	/// Each carry step below runs at most once, so a result is a valid clock time only if the
	/// minute sum lies in -60..119 and the hour sum in -24..47.
	/// </summary>
	public void SetCurrentTimeDelta(int dayDelta, int hourDelta, int minuteDelta, Action OnUpdateComplete = null)
	{
		int day = GameTime.Day;
		int hoursPassed = 0;
		calculatedMinutes = GameTime.Minute;
		calculatedHours = GameTime.Hour;
		calculatedDays = GameTime.Day;
		calculatedMonths = GameTime.Month;
		calculatedYears = GameTime.Year;
		calculatedMinutes += minuteDelta;
		if (calculatedMinutes >= 60)
		{
			calculatedMinutes -= 60;
			calculatedHours++;
			hoursPassed = 1;
		}
		if (calculatedMinutes < 0)
		{
			calculatedHours--;
			calculatedMinutes += 60;
			hoursPassed = -1;
		}
		// hoursPassed counts hours crossed, including a carry from the minutes, e.g. 10:50 +15 min gives
		// hoursPassed = 1; it is passed to InvokeHourPassed at the end.
		hoursPassed += hourDelta;
		calculatedHours += hourDelta;
		if (calculatedHours >= 24)
		{
			calculatedHours -= 24;
			calculatedDays++;
		}
		if (calculatedHours < 0)
		{
			calculatedHours += 24;
			calculatedDays--;
		}
		calculatedDays += dayDelta;
		// Days in month are taken from the month before any rollover, e.g. 31 Jan + 1 day gives 32
		// > 31, so 1 Feb.
		int daysInMonth = DateTime.DaysInMonth(calculatedYears, calculatedMonths);
		if (calculatedDays > daysInMonth)
		{
			calculatedDays -= daysInMonth;
			calculatedMonths++;
		}
		if (calculatedDays < 1)
		{
			// Borrowing from the month before: 1 Mar - 1 day gives day 0, month 2, then 0 + 28 or
			// 29 days.
			calculatedMonths--;
			if (calculatedMonths < 1)
			{
				calculatedMonths += 12;
				calculatedYears--;
			}
			calculatedDays += DateTime.DaysInMonth(calculatedYears, calculatedMonths);
		}
		if (calculatedMonths > 12)
		{
			calculatedMonths -= 12;
			calculatedYears++;
		}
		// During a work day, the time never passes the TimeManager clamp; hours and minutes are
		// clamped together, so 17:45 becomes 17:30 with a limit of 17:30.
		if (Lanmevia.Singleton<TimeManager>.HasInstance && Lanmevia.Singleton<GameManager>.HasInstance && Lanmevia.Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday && (calculatedHours > Lanmevia.Singleton<TimeManager>.Instance.ClampedTime.hour || (calculatedHours == Lanmevia.Singleton<TimeManager>.Instance.ClampedTime.hour && calculatedMinutes > Lanmevia.Singleton<TimeManager>.Instance.ClampedTime.minute)))
		{
			calculatedHours = Lanmevia.Singleton<TimeManager>.Instance.ClampedTime.hour;
			calculatedMinutes = Lanmevia.Singleton<TimeManager>.Instance.ClampedTime.minute;
		}
		DateTime t = new DateTime(calculatedYears, calculatedMonths, calculatedDays, calculatedHours, calculatedMinutes, 0);
		// Both limits are midnight of their day, so any time on the last day later than 00:00 is
		// clamped to 23:59 of that day, and anything before intro midnight becomes 06:00 on the
		// intro day.
		DateTime t2 = new DateTime(TimeManager.INTRO_YEAR, TimeManager.INTRO_MONTH, TimeManager.INTRO_DAY);
		DateTime t3 = new DateTime(TimeManager.LAST_YEAR, TimeManager.LAST_MONTH, TimeManager.LAST_DAY);
		if (t > t3)
		{
			calculatedMinutes = 59;
			calculatedHours = 23;
			calculatedDays = TimeManager.LAST_DAY;
			calculatedMonths = TimeManager.LAST_MONTH;
			calculatedYears = TimeManager.LAST_YEAR;
		}
		if (t < t2)
		{
			calculatedMinutes = 0;
			calculatedHours = 6;
			calculatedDays = TimeManager.INTRO_DAY;
			calculatedMonths = TimeManager.INTRO_MONTH;
			calculatedYears = TimeManager.INTRO_YEAR;
		}
		GameTime.Year = calculatedYears;
		GameTime.Month = calculatedMonths;
		GameTime.Day = calculatedDays;
		GameTime.Hour = calculatedHours;
		GameTime.Minute = calculatedMinutes;
		SetCurrentTimeInDialogueDatabase();
		// The day event fires only when the day number changed and someone is subscribed; the
		// analytics call shares that check. isNormalDay is false on Sundays.
		if (day != GameTime.Day && GameTimer.OnNextDay != null)
		{
			GameTimer.OnNextDay(GameTime.Day, !GameTime.IsSunday);
			AnalyticsEventDispatcher.InvokeStartDay(GameTime.Day);
		}
		if (OnUpdateComplete != null)
		{
			OnUpdateComplete();
		}
		// Runs last, after OnUpdateComplete, even when hoursPassed is 0 or negative.
		GameTime.InvokeHourPassed(hoursPassed);
	}

	/// <summary>
	/// Raises the day event for the current day whether or not the day changed; analytics runs even
	/// with no subscribers.
	/// </summary>
	public void InvokeNextDay()
	{
		GameTimer.OnNextDay?.Invoke(GameTime.Day, !GameTime.IsSunday);
		AnalyticsEventDispatcher.InvokeStartDay(GameTime.Day);
	}

	/// <summary>
	/// Passes no flag, so listeners get isNormalDay = true even on a Sunday.
	/// </summary>
	public void TestNewDay()
	{
		if (GameTimer.OnNextDay != null)
		{
			GameTimer.OnNextDay(GameTime.Day);
			AnalyticsEventDispatcher.InvokeStartDay(GameTime.Day);
		}
	}

	/// <summary>
	/// A value of -1 leaves that field as it is. Nothing is range-checked, and the Lua variables
	/// and day or hour events are not updated.
	/// </summary>
	public void SetCurrentTime(int newDay, int newHour, int newMinute, Action OnUpdateComplete = null)
	{
		if (newMinute != -1)
		{
			GameTime.Minute = newMinute;
		}
		if (newHour != -1)
		{
			GameTime.Hour = newHour;
		}
		if (newDay != -1)
		{
			GameTime.Day = newDay;
		}
		if (OnUpdateComplete != null)
		{
			OnUpdateComplete();
		}
	}

	public void SetCurrentTime(int newYear, int newMonth, int newDay, int newHour, int newMinute, Action OnUpdateComplete = null)
	{
		if (newYear != -1)
		{
			GameTime.Year = newYear;
		}
		if (newMonth != -1)
		{
			GameTime.Month = newMonth;
		}
		if (newMinute != -1)
		{
			GameTime.Minute = newMinute;
		}
		if (newHour != -1)
		{
			GameTime.Hour = newHour;
		}
		if (newDay != -1)
		{
			GameTime.Day = newDay;
		}
		if (OnUpdateComplete != null)
		{
			OnUpdateComplete();
		}
	}

	private void SetCurrentTimeInDialogueDatabase()
	{
		DialogueLua.SetVariable("GameState.CurrentYear", GameTime.Year);
		DialogueLua.SetVariable("GameState.CurrentMonth", GameTime.Month);
		DialogueLua.SetVariable("GameState.CurrentDay", GameTime.Day);
		DialogueLua.SetVariable("GameState.CurrentHour", GameTime.Hour);
		DialogueLua.SetVariable("GameState.CurrentMinute", GameTime.Minute);
	}

	/// <summary>
	/// Reads back the same five keys that SetCurrentTimeInDialogueDatabase writes.
	/// </summary>
	private void SetCurrentTimeFromDialogueDatabase()
	{
		GameTime.Year = DialogueLua.GetVariable("GameState.CurrentYear").AsInt;
		GameTime.Month = DialogueLua.GetVariable("GameState.CurrentMonth").AsInt;
		GameTime.Day = DialogueLua.GetVariable("GameState.CurrentDay").AsInt;
		GameTime.Hour = DialogueLua.GetVariable("GameState.CurrentHour").AsInt;
		GameTime.Minute = DialogueLua.GetVariable("GameState.CurrentMinute").AsInt;
	}

	public void SetTimeUI(Text txt)
	{
		string text = string.Empty;
		// 12-hour text: 13:05 gives "1:05 PM", 12:30 gives "12:30 PM", 9:07 gives "9:07 AM"
		// because of the zero pad below.
		text = text + ((GameTime.Hour < 13) ? GameTime.Hour : (GameTime.Hour - 12)) + ":";
		text = text + ((GameTime.Minute < 10) ? "0" : "") + GameTime.Minute;
		text = text + " " + ((GameTime.Hour < 12) ? "AM" : "PM");
		txt.text = text;
	}

	public string GetPartOfDayText()
	{
		DateTime dateTime = new DateTime(2000, 1, 1, GameTime.Hour, GameTime.Minute, 0);
		for (int i = 0; i < timeRanges.Length; i++)
		{
			TimeRange timeRange = timeRanges[i];
			// A range whose start is after its end wraps past midnight: for night, 02:00 passes
			// because it is <= 04:59 even though it is before 23:00.
			bool inRange = (timeRange.TimeMin <= timeRange.TimeMax) ? (dateTime >= timeRange.TimeMin && dateTime <= timeRange.TimeMax) : (dateTime >= timeRange.TimeMin || dateTime <= timeRange.TimeMax);
			if (inRange)
			{
				return timeRange.FullName;
			}
		}
		// Reached only if no range covers the time.
		return string.Empty;
	}

	public void SetDateUI(Text txt)
	{
		// Casting to Month gives its name when the number is a defined member; otherwise ToString
		// prints the number itself.
		string text = ((Month)GameTime.Month).ToString() + " " + GameTime.Day + ", " + GameTime.Year;
		txt.text = text;
	}
}

namespace Lanmevia
{
	using System;
	using UnityEngine;
	
	/// <summary>In game timekeeping class to keep track of date and time.</summary>
	[Serializable]
	public class GameTime : IPersistentData
	{
		public static event TimePassedEvent OnTimePassed;
		public delegate void TimePassedEvent(int hours);

		#region variables

		/// <summary>Current game year.</summary>
		public int Year = 1986;

		/// <summary>Current game month.</summary>
		public int Month = 9;

		/// <summary>Current day of the month.</summary>
		public int Day = 1;

		/// <summary>Current hour of the day.</summary>
		public int Hour = 12;

		/// <summary>Current minute of the hour.</summary>
		public int Minute;

		/// <summary>Second of the minute.</summary>
		public int Second;

		/// <summary>The current game time.</summary>
		public float currentTime;

		public float GeneralTimeSpeed = 0.01f;
		
		public float DialogueTimeSpeed = 5f;

		public float minuteInterval = 6000f;
		
		#endregion variables

		/// <summary>
		/// The Sunday rule depends on the campaign: Classic counts days 7, 14, … as Sundays, while
		/// SeasonsGreetings counts days 1, 8, 15 ….
		/// </summary>
		public bool IsSunday =>
			GameManager.CurrentCampaign switch
			{
				Campaign.Classic => Day % 7 == 0,
				Campaign.SeasonsGreetings => (Day - 1) % 7 == 0,
				_ => Day % 7 == 0
			};

		public GameTime()
		{
			// Derived from the default speed: 60 / 0.01 = 6000, which matches the field's
			// initializer. A zero or negative speed falls back to 60.
			if(GeneralTimeSpeed > 0)
				minuteInterval = 60 / GeneralTimeSpeed;
			else
				minuteInterval = 60;
		}
		
		public void InvokeHourPassed(int hours)
		{
			OnTimePassed?.Invoke(hours);
		}
		
		public DateTime GetDateTime()
		{
			try
			{
				// Seconds are left out, so the result is always at :00. An invalid date such as
				// day 31 of month 9 is caught and returns DateTime.MinValue.
				return new DateTime(Year, Month, Day, Hour, Minute, 0);	
			}
			catch (Exception e)
			{
				Debug.LogError("Creating DateTime with parameters: (" + Year + ", " + Month + ", " + Day + " " + Hour + ", " + Minute + ", " + Second + ") threw error: " + e);
				return DateTime.MinValue;
			}
		}
		
	}
}

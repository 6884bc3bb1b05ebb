/*
 * Keeps the game clock and turns it into normalised day and month timelines. Clock mode counts
 * scaled seconds into Hour, Minute and Second; Timeline mode uses a float hour from 0 to 24 and
 * rolls over days, months and years. Each Update advances time, raises OnChangeTime if DayTimeline
 * changed since the previous Update, then recomputes DayTimeline, MonthTimeline and the static
 * dateTime. Setting the static Override stops automatic progress, and the SetTime methods accept
 * values only while it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class TimeController : MonoBehaviour
    {
        public delegate void TimeChange();
        /// <summary>
        /// Raised by ListenForTimeChange before the timelines are recomputed, so listeners see the
        /// DayTimeline from the previous Update.
        /// </summary>
        public static event TimeChange OnChangeTime;

        /// <summary>
        /// Static and shared; while true, ProgressTime does nothing and the SetTime overloads
        /// accept input.
        /// </summary>
        public static bool Override = false;

        #region SINGLETON
        private static TimeController _Instance;
        /// <summary>
        /// Set in OnEnable and cleared in OnDisable, with no lookup fallback, so it is null before
        /// this component is enabled.
        /// </summary>
        public static TimeController Instance;
        #endregion

        /// <summary>
        /// Rebuilt every Update, as UTC, whenever the time fields are in range.
        /// </summary>
        public static DateTime dateTime;

        #region CLASSES

        #region ENUMS
        public enum TimelineType { Day, Month }

        public enum TimeMode
        {
            /// <summary> Time System based on a float value ranging from 0 - 24 </summary>
            Timeline,
            /// <summary> Time System based on hours, minutes and seconds, used to simulate the daily cycle </summary>
            Clock
        }
        #endregion

        #endregion
        [Header("Settings")]
        /// <summary>
        /// Defines the speed at which the time will progress
        /// </summary>
        [Range(1, 10000)]
        public float timeScaleMultiplier = 300;

        #region PRIVATE
        /// <summary>
        /// In Clock mode this holds seconds since midnight, starting at startTime; it is never
        /// wrapped, and Hour wraps with % 24 instead.
        /// </summary>
        private float gameTime;
        public string timeString;
        #endregion

        [Header("Time")]

        /// <summary>
        /// Determines what time system the TimeController uses.
        /// <br />
        /// <i>TimeSystem.Clock</i> will use Hours,Minutes and Seconds to form a regular Clock. <br />
        /// <i>TimeSystem.Timeline</i> will use a float value ranging from 0 - 24 to create a custom time system
        /// </summary>
        public TimeMode timeMode = TimeMode.Clock;

        /// <summary>
        /// Time advances only while this is true; otherwise the clock fields or timeline stay where
        /// they were set.
        /// </summary>
        [HideInInspector]
        public bool simulateTime = false;

        [Range(0, 24)]
        public float timeline = 12;
        [Space, Range(0, 24)]
        public int Hour = 10;
        [Range(0, 59)]
        public int Minute = 0;
        [Range(0, 59)]
        public int Second = 0;

        [Header("Calender")]
        [Range(1, 31)]
        public int Day = 1;
        [Range(1, 12)]

        public int Month = 9;
        public int Year = 2018;

        /// <summary>
        /// Added to the hour only by SetTime(int, int, int).
        /// </summary>
        [Header("Lake")]
        public int hourOffset = 0;

        /// <summary>
        /// These outputs are recomputed every Update: DayTimeline runs from 0 to 1 over a day, and
        /// MonthTimeline from 0 to 1 over a month.
        /// </summary>
        [Header("Output")]
        [Range(0f, 1f)]
        public float DayTimeline;
        [Range(0f, 1f)]
        public float MonthTimeline;
        /// <summary>
        /// Set from code only; in Clock mode it shifts DayTimeline with wraparound, so 0.9 with an
        /// offset of 0.2 becomes 0.1.
        /// </summary>
        [NonSerialized] // Remove field from inspector
        [Range(0f, 1f)]
        public float DayTimeLineOffset;

        /// <summary>
        /// Seconds since midnight, taken at Start; for example 10:00:00 gives 36000.
        /// </summary>
        public float startTime;

        /// <summary>
        /// Moves the timeline towards a target timeline over the given duration.
        /// </summary> 
        /// <param name="targetTimeline">Timeline to move to</param>
        public void JumpToTimeline(float targetTimeline, float duration)
        {
            // Only the timeline field is animated, and Clock mode derives DayTimeline from Hour,
            // Minute and Second, so the jump shows only in Timeline mode.
            bool simulateTimeCache = simulateTime;

            simulateTime = false;
            float currentTimeline = timeline;

            StartCoroutine(SetTimelineOverTime(currentTimeline, targetTimeline, duration));

            if (simulateTimeCache)
            {
                simulateTime = true;
            }
        }

        IEnumerator SetTimelineOverTime(float fromVal, float toVal, float duration)
        {
            float counter = 0f;

            //Set the timeline over time to smooth it out to the next time

            while (counter < duration)
            {
                // While the game is paused, unscaled time is counted, so the jump still completes.
                if (Time.timeScale == 0)
                {
                    counter += Time.unscaledDeltaTime;
                }
                else
                {
                    counter += Time.deltaTime;
                }

                // Lerp clamps t to 1, so the last step lands exactly on toVal; going from 6 to 18
                // over 2 s gives 12 at 1 s. A duration of 0 skips the loop and leaves the timeline
                // unchanged.
                timeline = Mathf.Lerp(fromVal, toVal, counter / duration);

                yield return null;
            }
        }

        #region PRIVATE
        float m_currentDayTimeline;
        #endregion

        #region ONTIMECHANGED EVENT
        private void ListenForTimeChange()
        {
            // This compares the DayTimeline from the last Update with the value seen one call
            // earlier, so a change raises the event one frame later.
            if (DayTimeline != m_currentDayTimeline)
            {
                if (OnChangeTime != null)
                    OnChangeTime();
            }

            m_currentDayTimeline = DayTimeline;
        }
        #endregion

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }

        void Start()
        {
            startTime = (Hour * 3600) + (Minute * 60) + Second;
            gameTime = startTime;
            // Runs once so the fields are consistent before the first Update.
            ProgressTime();
        }

        #region UPDATE

        public void Update()
        {
            ProgressTime();

            ListenForTimeChange();

            UpdateDayTimeline();
            UpdateMonthTimeline();

            // Only the time fields are checked, because the DateTime constructor throws for
            // out-of-range values such as Hour 24.
            if (Hour < 24 && Hour >= 0 &&
                Minute < 60 && Minute >= 0 &&
                Second < 60 && Second >= 0)
            {
                dateTime = new DateTime(Year, Month, Day, Hour, Minute, Second, DateTimeKind.Utc);
            }
        }

        public void SetTime(int Hour, int Minute, int Second)
        {
            // All three overloads require Override; because Override also stops ProgressTime, the
            // values that are set stay unchanged.
            if (!Override)
            {
                Debug.LogWarning("Trying to set time, but override is disabled. Ensure the static <b>Override</b> bool is true before calling this function");
                return;
            }

            if (timeMode != TimeMode.Clock)
            {
                Debug.LogWarning("Trying to set time by Hour/Minute/Second, but TimeMode is set to 'Timeline'. Pass a DateTime struct instead, or set the TimeMode to 'Clock'.");
                return;
            }

            this.Hour = Hour + hourOffset;
            this.Minute = Minute;
            this.Second = Second;
        }

        public void SetTime(DateTime dateTime)
        {
            if (!Override)
            {
                Debug.LogWarning("Trying to set time, but override is disabled. Ensure the <b>Override</b> bool is true before calling this function");
                return;
            }

            if (timeMode != TimeMode.Clock)
            {
                Debug.LogWarning("Trying to set time by Hour/Minute/Second, but TimeMode is set to 'Timeline'. Pass an int instead, or set the TimeMode to 'Clock'.");
                return;
            }

            // Only the time of day is taken; the date part of the argument is ignored, and
            // hourOffset is not applied here.
            this.Hour = dateTime.Hour;
            this.Minute = dateTime.Minute;
            this.Second = dateTime.Second;
        }

        public void SetTime(float timeline)
        {
            if (!Override)
            {
                Debug.LogWarning("Trying to set time, but override is disabled. Ensure the <b>Override</b> bool is true before calling this function");
                return;
            }

            if (timeMode != TimeMode.Timeline)
            {
                Debug.LogWarning("Trying to set time by float, but TimeMode is set to 'Clock'");
                return;
            }

            // Hours from 0 to 24; UpdateDayTimeline then divides by 24.
            this.timeline = timeline;
        }

        public static string TimelineToTimeString(float t)
        {
            // t runs from 0 to 1 over the day: 0.3 → 7.2 h → 7 h and 12 min → "07:12".
            float tmod = t * 24f;

            int hour = (int)Mathf.Floor(tmod);
            int minute = (int)Mathf.Floor((tmod - hour) * 60);

            return TimeToString(hour, minute);
        }

        #region Private
        /// <summary>
        /// Updates variables to keep track of the time and day timelines.
        /// </summary>
        private void ProgressTime()
        {
            // With Override set, the calendar rollover below is skipped as well.
            if (Override)
                return;

            if (timeMode == TimeMode.Clock)
            {
                if (simulateTime)
                {
                    // Game seconds advance by deltaTime × timeScaleMultiplier; at 300
                    // that is 300 game seconds per real second.
                    gameTime += Time.deltaTime * timeScaleMultiplier;
                    // For example, gameTime 45296 gives Hour 12, Minute 754 % 60 = 34 and Second
                    // 56, which is 12:34:56.
                    Hour = (Mathf.FloorToInt(gameTime / 3600) % 24);
                    Minute = (Mathf.FloorToInt(gameTime / 60) % 60);
                    Second = (Mathf.FloorToInt(gameTime % 60));
                }

                // Hour can reach 24 through its inspector range; only 24:00 exactly is mapped to
                // 0:00.
                if (Hour == 24 && Minute == 0)
                {
                    Hour = 0;
                    Minute = 0;
                }

            }

            if (timeMode == TimeMode.Timeline)
            {
                if (simulateTime)
                {
                    gameTime += Time.deltaTime;
                    // The step is the fractional part of gameTime + deltaTime scaled by
                    // timeScaleMultiplier × 0.0001; with 300 and a fraction of 0.5, the timeline
                    // advances 0.015 h. The step is stored back in gameTime and feeds the next
                    // frame.
                    gameTime = gameTime % 1f * (timeScaleMultiplier * 0.0001f);

                    timeline = timeline + gameTime;
                }

                Hour = (Mathf.FloorToInt(timeline));
                // For example, timeline 13.75 gives Hour 13, Minute 45 and Second floor(49500 %
                // 60) = 0.
                Minute = (Mathf.FloorToInt(1f * 60f * (timeline - (Mathf.Floor(timeline)))));
                Second = (Mathf.FloorToInt(1f * 3600f * (timeline) % 60f));

                // The day rolls over only once timeline exceeds 24, and months use their calendar
                // length.
                if (timeline > 24f)
                {
                    timeline = 0;
                    this.Day += 1;
                }

                // DaysInMonth accounts for leap years, so February 2020 rolls over after day 29.
                if (this.Day > DateTime.DaysInMonth(this.Year, this.Month))
                {
                    this.Day = 1;
                    this.Month += 1;
                }

                // Runs after the day rollover, so a month pushed to 13 is reset before the next
                // DaysInMonth call, which rejects 13.
                if (this.Month > 12)
                {
                    this.Month = 1;
                    this.Year += 1;
                }
            }
        }

        /// <summary>
        /// Updates the day timeline by converting hours and minutes/seconds to a float
        /// </summary>
        private void UpdateDayTimeline()
        {
            if (timeMode == TimeMode.Timeline)
            {
                // For example, 18 h gives 0.75.
                DayTimeline = timeline / 24f;
            }
            else
            {
                // For example, 06:00:00 gives 21600 / 86400 = 0.25.
                DayTimeline = (Hour * 3600f + Minute * 60f + 1f * Second) / 86400f;

                // Exactly 24:00:00 gives 1; anything past it, such as 24:30, resets to 0.
                if (DayTimeline > 1f)
                {
                    DayTimeline = 0f;
                }

                if (DayTimeline + DayTimeLineOffset > 1)
                {
                    DayTimeline += DayTimeLineOffset - 1f;
                }
                else
                {
                    DayTimeline += DayTimeLineOffset;
                }
            }

        }

        private void UpdateMonthTimeline()
        {
            // Day 1 adds nothing, while later days add their own number; day 15 at noon gives (0.5
            // + 15) / 31 = 0.5, and values above 1 reset to 0.
            MonthTimeline = (DayTimeline + (Day > 1 ? Day : 0f)) / 31f;

            if (MonthTimeline > 1f)
            {
                MonthTimeline = 0f;
            }
        }

        public static string TimeToString(int hour, int minute)
        {
            // Single digits get a leading zero, so (7, 5) gives "07:05"; the parts are built in
            // shared static fields.
            m_hourString = (hour <= 9 ? "0" : string.Empty) + hour.ToString();
            m_minuteString = (minute <= 9 ? "0" : string.Empty) + minute.ToString();
            m_timeString = m_hourString + ":" + m_minuteString;
            return m_timeString;
        }

        private static string m_hourString;
        private static string m_minuteString;
        private static string m_timeString;
        #endregion

        #endregion
    }
}

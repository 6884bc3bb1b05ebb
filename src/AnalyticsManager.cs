/*
 * Keeps one persistent analytics component that turns game events into named events with parameter
 * dictionaries. Outside the editor, it subscribes to the dispatcher delegates and the
 * mail-delivered event, and each handler sends only in playtest or demo builds. Start-day and
 * back-to-menu events are delayed until scene loading reaches full progress. Every send goes
 * through SendCustom with a shared static parameter dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Steamworks;
using PixelCrushers;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake. Later instances compare themselves against it and destroy their
    /// objects.
    /// </summary>
    private static AnalyticsManager runningAnalyticsManager;

    /// <summary>
    /// Shared buffer that each sender clears and refills immediately before calling SendCustom.
    /// </summary>
    private static Dictionary<string, object> parameters = new Dictionary<string, object>();
    /// <summary>
    /// Mail already reported as a first delivery, at most one package and one non-package. It is
    /// reset on each enable.
    /// </summary>
    private List<Mail> mailDelivered = new List<Mail>();
    /// <summary>
    /// A value of -1 means no save has been sent yet. Otherwise it holds the real time of the last
    /// save event sent.
    /// </summary>
    private static float timeSinceLastSave = -1;

    private const string KEY_START_DAY = "start_day";
    private const string KEY_BACK_TO_MENU = "back_to_menu";
    private const string KEY_CLOSE_GAME = "close_game";
    private const string KEY_FIRST_DELIVERY = "first_delivery";
    private const string KEY_DELIVERY = "delivery";
    private const string KEY_AUTOPILOT = "use_autopilot";
    private const string KEY_FASTTRAVEL = "use_fasttravel";
    private const string KEY_SAVE = "game_saved";

    private bool ShouldDestroy
    {
        get
        {
            return runningAnalyticsManager != null && runningAnalyticsManager != this;
        }
    }

    private void Awake()
    {
        if (ShouldDestroy || (runningAnalyticsManager != null && runningAnalyticsManager != this))
        {
            // A later duplicate removes its whole game object and skips registration.
            Destroy(gameObject);
            return;
        }
        runningAnalyticsManager = this;
    }

    private void OnEnable()
    {
        if (ShouldDestroy) return;

        DontDestroyOnLoad(this);

        // In the editor no handlers are added, so none of these sources produce events there.
        if (!Application.isEditor)
        {
            AnalyticsEventDispatcher.startDayDelegate += OnStartDay;
            AnalyticsEventDispatcher.backToMenuDelegate += OnBackToMenu;
            AnalyticsEventDispatcher.autopilotDelegate += OnUseAutoPilot;
            AnalyticsEventDispatcher.fastTravelDelegate += OnUseFastTravel;
            AnalyticsEventDispatcher.saveGameDelegate += OnSave;
            PlayerManager.OnMailDelivered += OnMailDelivered;
        }
        mailDelivered.Clear();
    }

    private void OnMailDelivered(Mail mail)
    {
        // Runs only on day INTRO_DAY + 1 while the delivered-mail count is at most INTRO_DAY + 1.
        if ((Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.MailDelivered.Count <= TimeManager.INTRO_DAY + 1)
            && (TimeManager.Instance.Timer.GameTime.Day == TimeManager.INTRO_DAY + 1))
        {
            if (mailDelivered.Count > 0)
            {
                foreach (Mail mailItem in mailDelivered)
                {
                    // Returns when a recorded item has the same kind as the new one, so only the
                    // first package and the first non-package are reported. For example, once a
                    // letter is recorded, a later package still passes, but a second letter is
                    // skipped.
                    if ((mailItem.IsPackage && mail.IsPackage) || (!mailItem.IsPackage && !mail.IsPackage))
                    {
                        return;
                    }
                }
            }
            Debug.Log("First mail");
            OnDeliverFirstPackage(TimeManager.Instance.Timer.GameTime.Day, (int)mail.Type, mail.Address.ToString());
            mailDelivered.Add(mail);
        }
    }

    private void OnDisable()
    {
        if (ShouldDestroy) return;
        // Removing a handler that was never added has no effect on a C# delegate, so this also
        // runs in the editor.
        AnalyticsEventDispatcher.startDayDelegate -= OnStartDay;
        AnalyticsEventDispatcher.backToMenuDelegate -= OnBackToMenu;
        AnalyticsEventDispatcher.autopilotDelegate -= OnUseAutoPilot;
        AnalyticsEventDispatcher.fastTravelDelegate -= OnUseFastTravel;
        AnalyticsEventDispatcher.saveGameDelegate -= OnSave;
        PlayerManager.OnMailDelivered -= OnMailDelivered;
    }

    private static void OnSave(int day)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            // Throttles saves to one event per two seconds of real time. For example, a save at
            // 10.0 is sent, a save at 11.5 is dropped because 12.0 is not below 11.5, and a save
            // at 12.5 is sent. The timestamp moves only when an event is sent.
            if (timeSinceLastSave < 0 || timeSinceLastSave + 2 < Time.realtimeSinceStartup)
            {
                timeSinceLastSave = Time.realtimeSinceStartup;
                parameters.Clear();
                parameters.Add("day", day);
                parameters.Add("time_elapsed", Time.realtimeSinceStartup);
                SendCustom(KEY_SAVE, parameters);
            }
        }
    }

    public static void OnDeliverFirstPackage(int day, int id, string address)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("mail", id);
            parameters.Add("address", address);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendCustom(KEY_FIRST_DELIVERY, parameters);
        }
    }

    /// <summary>
    /// Same parameters as the first-delivery event, posted under the general delivery key.
    /// </summary>
    public static void OnDelivery(int day, int id, string address)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("mail", id);
            parameters.Add("address", address);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendCustom(KEY_DELIVERY, parameters);
        }
    }

    public static void OnUseAutoPilot(int day)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendCustom(KEY_AUTOPILOT, parameters);
        }
    }

    public static void OnUseFastTravel(int day)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendCustom(KEY_FASTTRAVEL, parameters);
        }
    }

    public static void OnEndApplication()
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendCustom(KEY_CLOSE_GAME, parameters);
        }
    }

    /// <summary>
    /// Instance method because SendEvent starts a coroutine on this component.
    /// </summary>
    private void OnBackToMenu(int day)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendEvent(KEY_BACK_TO_MENU, true, parameters);
        }
    }

    private void OnStartDay(int day)
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            parameters.Clear();
            parameters.Add("day", day);
            parameters.Add("time_elapsed", Time.realtimeSinceStartup);
            SendEvent(KEY_START_DAY, true, parameters);
        }
    }

    private void SendEvent(string key, bool waitForLoading, Dictionary<string, object> dictionary)
    {
        // When waiting, the send is wrapped in a coroutine that runs after loading. Otherwise it
        // happens immediately.
        if (waitForLoading)
        {
            StartCoroutine(ExecuteAfterLoading(() => { SendCustom(key, dictionary); }));
        }
        else
            SendCustom(key, dictionary);
    }

    /// <summary>
    /// Common sink for every event in this file and for AnalyticsDialogueTracking. It receives the
    /// event key and a parameter dictionary.
    /// </summary>
    public static void SendCustom(string key, Dictionary<string, object> dictionary)
    {
    }

    public static void OnGameStart()
    {
    }

    private IEnumerator ExecuteAfterLoading(Action act)
    {
        // Polls every frame until the persistent loading manager reports progress of at least 1.
        yield return new WaitUntil(() => { return SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress >= 1f; });
        act?.Invoke();
    }

    public void RaiseEventGameStart()
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            OnGameStart();
        }
    }
}

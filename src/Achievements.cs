/*
 * Connects game events and dialogue scripts to the active platform's achievement and stat API.
 * Enum values index two parallel tables of platform IDs, so each enum member's position must match
 * its table entry. Once the dialogue system is ready, two Lua functions are registered.
 * QueueAchievement holds unlocks back while a conversation runs or pausing is not allowed, and a
 * coroutine sends them later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using PlatformFunc;
using UnityEngine;

public class Achievements : MonoBehaviour
{
    private void Awake()
    {
        //Register Functions to Dialogue
        StartCoroutine(WaitForDialogueManager());
    }

    private IEnumerator WaitForDialogueManager()
    {
        yield return new WaitUntil(()=>DialogueManager.HasInstance);
        
        // Subscribing and also registering when already initialized covers both cases:
        // initialization still pending, or already finished before this coroutine resumed.
        DialogueManager.instance.initializationComplete += RegisterLuaFunctions;
        if (DialogueManager.instance.isInitialized)
        {
            RegisterLuaFunctions();
        }
    }
    
    private void OnDestroy()
    {
        // Unhooking is skipped while the application quits.
        if (DialogueManager.HasInstance  && !Singleton<GameManager>.applicationIsQuitting) 
        {
            DialogueManager.instance.initializationComplete -= RegisterLuaFunctions;
            UnregisterLuaFunctions();
        }
    }

    public void IncrementStat(StatAchievement statAch, int incremental = 1)
    {
        var stat = _statAchievements[(int) statAch];
        stat.StatValue += incremental;
        // Reaching maxStat unlocks the linked achievement and skips the progress popup; with
        // ACH_BRIDGE_CROSS (max 5), the fifth crossing unlocks it.
        if (stat.StatValue >= stat.maxStat)
        {
            SetAchievement(stat.achId);
            return;
        }
        CheckIndicatingAchievementProgress(stat);
    }

    private void CheckIndicatingAchievementProgress(StatTypeAchievement statAch)
    {
        // Progress is shown at about half of maxStat or at each multiple of 4. For max 5,
        // Mathf.RoundToInt(2.5) rounds to even, giving 2, so values 2 and 4 report progress.
        if (Mathf.RoundToInt(statAch.maxStat / 2f) == statAch.StatValue || statAch.StatValue % 4 == 0)
        {
            PlatformFunctionality.Instance.ActivePlatform.UserStats.IndicateAchievementProgress(statAch.achId,
                statAch.StatValue, statAch.maxStat);
        }
    }

    public void SetAchievement(TriggerAchievement ach)
    {
        // The enum's integer value indexes _triggerAchievements, which holds one entry per enum
        // member in the same order.
        var achievementObject = _triggerAchievements[(int) ach];
        SetAchievement(achievementObject.achId);
    }

    public void SetAchievement(StatAchievement ach)
    {
        var stat = _statAchievements[(int) ach];
        SetAchievement(stat.achId);
    }

    public void SetAchievement(string key)
    {
        PlatformFunctionality.Instance.ActivePlatform.UserStats.SetAchievement(key);
    }

    public void ResetAllStatsAndAchievements()
    {
        PlatformFunctionality.Instance.ActivePlatform.UserStats.ClearAllStatsAndAchievements();
    }
    
    public void RegisterLuaFunctions()
    {
        // The lambda is never run; it only identifies the method whose MethodInfo Lua calls under
        // this name.
        Lua.RegisterFunction("SetAchievement", this, SymbolExtensions.GetMethodInfo(() =>
            ArticySetAchievement("")));
        Lua.RegisterFunction("QueueAchievement", this, SymbolExtensions.GetMethodInfo(() =>
            ArticyQueueAchievement("")));
    }
    
    public void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("SetAchievement");
        Lua.UnregisterFunction("QueueAchievement");
    }

    public void ArticySetAchievement(string articyKey)
    {
        Debug.Log("ArticySetAchievement: " + articyKey + "!");

        // Parsing ignores case and tries trigger names before stat names. A stat name unlocks its
        // achievement directly without touching the stat. Enum.TryParse also accepts numeric
        // strings.
        if (Enum.TryParse(articyKey, true, out TriggerAchievement ach))
        {
            SetAchievement(ach);
        }
        else if(Enum.TryParse(articyKey, true, out StatAchievement ach2))
        {
            SetAchievement(ach2);
        }
        else
        {
            Debug.LogWarning("[Achievements] Articy called " + articyKey + " but this achievement does not exist.");
        }
    }

    public void ArticyQueueAchievement(string articyKey)
    {
        Debug.Log("ArticyQueueAchievement: " + articyKey + "!");
        if (!CustomDialogueManager.IsConversationActive && GameManager.IsPauseAllowed)
        {
            ArticySetAchievement(articyKey);
        }
        else
        {
            // A null queue means no flush coroutine is running, so the first deferred key creates
            // the list and starts one; later keys just join it.
            if (_achievementQueue == null)
            {
                _achievementQueue = new List<string>();
                StartCoroutine(ArticyQueue());
            }
            
            _achievementQueue.Add(articyKey);
        }
    }

    private List<string> _achievementQueue;
    public IEnumerator ArticyQueue()
    {
        yield return null;
        yield return new WaitUntil(() => !CustomDialogueManager.IsConversationActive && GameManager.IsPauseAllowed);
        // Keys are replayed in arrival order, duplicates included. The list is then reset to null
        // so the next deferral starts a new coroutine.
        for (int i = 0; i < _achievementQueue.Count; i++)
        {
            ArticySetAchievement(_achievementQueue[i]);
        }
        _achievementQueue = null;
    }

    public enum TriggerAchievement
    {
        CityEnding,
        StayEnding,
        LeaveEnding,
        CatQuest,
        MovieBoxQuest,
        JobQuest,
        CameraQuest,
        FindChurch,
        FindWatchTower,
        FindDetectorist,
    }

    public enum StatAchievement
    {
        BRIDGE_CROSS
    }

    private readonly TriggerTypeAchievement[] _triggerAchievements = new[]
    {
        new TriggerTypeAchievement("ACH_CITYENDING"),
        new TriggerTypeAchievement("ACH_STAYENDING"),
        new TriggerTypeAchievement("ACH_LEAVEENDING"),
        new TriggerTypeAchievement("ACH_CATQUEST"),
        new TriggerTypeAchievement("ACH_MOVIEBOXQUEST"),
        new TriggerTypeAchievement("ACH_JOBQUEST"),
        new TriggerTypeAchievement("ACH_CAMERAQUEST"),
        new TriggerTypeAchievement("ACH_FINDCHURCH"),
        new TriggerTypeAchievement("ACH_FINDWATCHTOWER"),
        new TriggerTypeAchievement("ACH_FINDDETECTORIST"),
    };
    private readonly StatTypeAchievement[] _statAchievements = new[]
    {
        new StatTypeAchievement("ACH_BRIDGE_CROSS", "stat_ach_cross_bridge_5", 0, 5),
    };
}

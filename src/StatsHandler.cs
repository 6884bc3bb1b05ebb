/*
 * Remembers, for each stat achievement, which AchievementTrigger counted last and every trigger
 * that has counted, so triggers can refuse to fire twice in a row or more than once. This memory
 * lasts only as long as this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsHandler : MonoBehaviour
{
    private readonly Dictionary<Achievements.StatAchievement, AchievementTrigger> _lastUsedTriggers = new();
    private readonly Dictionary<Achievements.StatAchievement, List<AchievementTrigger>> _usedTriggers = new();
    
    public void HandleTriggerActivation(Achievements.StatAchievement achievement, AchievementTrigger trigger)
    {
        _lastUsedTriggers[achievement] = trigger;
        
        if (!_usedTriggers.ContainsKey(achievement))
        {
            _usedTriggers.Add(achievement, new List<AchievementTrigger>());
        }
                
        // The Contains check keeps each trigger in the list once, so the list acts as a set.
        if(!_usedTriggers[achievement].Contains(trigger))
            _usedTriggers[achievement].Add(trigger);
    }

    public bool CheckLastUsed(Achievements.StatAchievement achievement, AchievementTrigger trigger)
    {
        // A stat with no recorded activation reports false, which lets its first trigger count.
        if (!_lastUsedTriggers.ContainsKey(achievement))
        {
            return false;
        }
        return _lastUsedTriggers[achievement] == trigger;
    }

    public bool CheckUsed(Achievements.StatAchievement achievement, AchievementTrigger trigger)
    {
        if (!_usedTriggers.ContainsKey(achievement))
        {
            return false;
        }

        return _usedTriggers[achievement].Contains(trigger);
    }
}

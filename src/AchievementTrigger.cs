/*
 * Counts or unlocks an achievement when a matching collider enters this object's trigger volume,
 * and passes the event to the scene's Achievements component. Stat triggers can consult a shared
 * StatsHandler, so the same trigger cannot count twice in a row or more than once. They record
 * themselves there after each increment.
 */
using UnityEngine;

public class AchievementTrigger : MonoBehaviour
{
    [SerializeField] private bool _isTriggerAchievement;
    [SerializeField] private Achievements.StatAchievement _statAchievement;
    [SerializeField] private Achievements.TriggerAchievement _triggerAchievement;
    [SerializeField] private string _triggerTagName = "Player";
    [SerializeField] private float _cooldown;
    private float _lastActivation;
    [SerializeField] private AchievementTrigger[] _otherTriggers;
    private bool _waitingForOtherTrigger;
    
    
    [SerializeField] private bool _dontTriggerInRow;
    [SerializeField] private bool _dontTriggerTwice;
    private StatsHandler _statsHandler;

    [SerializeField] private string _triggerLayerName;

    /// <summary>
    /// Example: with a cooldown of 2, a last count at 10 s and an entry at 11.5 s, 1.5 &gt; 2 is
    /// false, so the entry is ignored. Only the stat path updates _lastActivation.
    /// </summary>
    private bool CooldownOver()
    {
        return Time.time - _lastActivation > _cooldown;
    }

    private void OnEnable()
    {
        _statsHandler = FindObjectOfType<StatsHandler>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_waitingForOtherTrigger || !CooldownOver())
            return;

        // The repeat checks run before the collider filter and apply only to stat triggers;
        // without a StatsHandler in the scene they are skipped.
        if (_statsHandler != null && !_isTriggerAchievement)
        {
            if(_dontTriggerInRow)
                if(_statsHandler.CheckLastUsed(_statAchievement, this)) return;
            if(_dontTriggerTwice)
                if (_statsHandler.CheckUsed(_statAchievement, this)) return;
        }
            
        // An empty layer name admits any collider, whatever its tag.
        if ((other.CompareTag(_triggerTagName) && other.gameObject.layer == LayerMask.NameToLayer(_triggerLayerName)) || string.IsNullOrEmpty(_triggerLayerName))
        {
            if (_isTriggerAchievement)
            {
                Debug.Log("AchievementTrigger: " + _triggerAchievement + "!");
                FindObjectOfType<Achievements>().SetAchievement(_triggerAchievement);
            }
            else
            {
                Debug.Log("AchievementTrigger: " + _statAchievement + "!");
                FindObjectOfType<Achievements>().IncrementStat(_statAchievement);
                SetTriggeredStatus();
            }
        }
    }

    private void SetTriggeredStatus()
    {
        _lastActivation = Time.time;
        if (_statsHandler != null)
            _statsHandler.HandleTriggerActivation(_statAchievement, this);
    }

    private void OnOtherAchievementTrigger(AchievementTrigger other)
    {
        _waitingForOtherTrigger = false;
    }
}

/*
 * Each frame, this component measures the squared distance from this object to the active player
 * and turns configured groups of behaviours on or off, depending on whether that distance falls
 * inside each group's range. The distance is computed at most once per frame: the first read
 * caches it, and LateUpdate clears the flag. With no player present the distance is infinite, so
 * every group counts as out of range. OnEnable first switches every group off.
 */
using System;
using UnityEngine;

public class PlayerRangeChecker : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Only updates when behaviours are added or when variable is called in code")]
    private float _distanceToPlayerSquared = 0f;

    private bool hasUpdatedDistance = false;

    [SerializeField]
    [Tooltip("Behaviours to be disabled when out of player's range")]
    private BehaviourDisableGroup[] BehavioursToDisable = new BehaviourDisableGroup[0];

    private void OnEnable()
    {
        // Cleanup disables each group and resets its recorded state to false, so the next in-range
        // CheckRange enables it again.
        if (BehavioursToDisable.Length > 0)
        {
            foreach(BehaviourDisableGroup behaviourGroup in BehavioursToDisable)
            {
                behaviourGroup.Cleanup();
            }
        }
    }

    float DistanceToPlayerSquared
    {
        get
        {
            if (!PlayerManager.HasInstance || PlayerManager.Instance.ActivePlayer == null)
            {
                // Infinity makes InRange false for any finite range and turns every group off in
                // CheckRange.
                return float.PositiveInfinity;
            }

            // Later reads in the same frame, from Update or InRange, return this cached value even
            // if either object has moved since.
            if (!hasUpdatedDistance && PlayerManager.Instance.ActivePlayer != null)
            {
                _distanceToPlayerSquared = (transform.position - PlayerManager.Instance.ActivePlayer.transform.position).sqrMagnitude;
                hasUpdatedDistance = true;
            }
            return _distanceToPlayerSquared;
        }
    }

    public bool InRange(float range)
    {
        // Squared values avoid a square root; for example, range 10 gives 100, and a player 9
        // units away (81) is in range.
        return DistanceToPlayerSquared < (range * range);
    }

    private void Update()
    {
        if (BehavioursToDisable.Length > 0)
        {
            foreach(BehaviourDisableGroup behaviourGroup in BehavioursToDisable)
            {
                behaviourGroup.CheckRange(DistanceToPlayerSquared);
            }
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so the next frame's first read recomputes the
        // distance.
        hasUpdatedDistance = false;
    }

    [System.Serializable]
    public class BehaviourDisableGroup
    {
        [SerializeField]
        private float range = 100f;

        [SerializeField]
        bool behaviourActiveState = false;

        [SerializeField]
        public MonoBehaviour[] behavioursToDisable;

        public void CheckRange(float distanceSquared)
        {
            // The test is strict, so a distance exactly equal to the range counts as out of range.
            bool inRange = distanceSquared < (range * range);

            // Behaviours are written only when the state changes, so code elsewhere can toggle
            // them between transitions without being overridden every frame.
            if(behaviourActiveState != inRange)
            {
                foreach (MonoBehaviour behaviour in behavioursToDisable)
                {
                    behaviour.enabled = inRange;
                }

                behaviourActiveState = inRange;
            }
        }

        public void Cleanup()
        {
            foreach (MonoBehaviour behaviour in behavioursToDisable)
            {
                behaviour.enabled = false;
            }

            behaviourActiveState = false;
        }
    }
}

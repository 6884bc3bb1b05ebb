/*
 * Switches an Animator between always animating and fully culled, depending on whether a sibling
 * PlayerRangeChecker reports the player within Range. Awake starts it culled. Update writes the
 * culling mode only when the in-range result flips, and it remembers the last result in
 * previousInRange.
 */
using UnityEngine;

public class AnimatorCullingManager : MonoBehaviour
{
    public float Range = 50f;
    private PlayerRangeChecker _distanceChecker;

    public PlayerRangeChecker DistanceChecker
    {
        get
        {
            if (this._distanceChecker == null)
                this._distanceChecker = GetComponent<PlayerRangeChecker>();
            return this._distanceChecker;
        }
    }

    private Animator _animator;

    private Animator Animator
    {
        get
        {
            if (this._animator == null)
                this._animator = this.gameObject.GetComponent<Animator>();
            return this._animator;
        }
    }

    bool inRange = false;
    bool previousInRange = false;

    void Awake()
    {
        Animator.cullingMode = AnimatorCullingMode.CullCompletely;
    }

    void Update()
    {
        if (DistanceChecker != null)
        {
            inRange = DistanceChecker.InRange(Range);
            // previousInRange starts false, so the first switch happens only when the player first
            // comes in range, which fits the culled start set in Awake.
            if (inRange != previousInRange)
            {
                Animator.cullingMode = inRange ? AnimatorCullingMode.AlwaysAnimate : AnimatorCullingMode.CullCompletely;
                previousInRange = inRange;
            }
        }
    }
}

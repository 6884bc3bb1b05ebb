/*
 * Marks one stop of a walk cycle: where the NPC goes, how long it waits there (zero or less passes
 * straight through), and which animator bool or trigger fires on arrival, with an empty string
 * meaning none. Child objects are hidden at runtime, and the gizmo shows the point and its facing.
 */
using UnityEngine;
using GraphLogger;

public class WalkPoint : MonoBehaviour
{
    public int Order;
    public string AnimatorBool;
    public string AnimatorTrigger;
    public bool ResetAnimatorBoolAfterwards = true;
    public float Duration;

    #region Transform Cache
    private Transform _transform;

    public Transform CachedTransform
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            return _transform;
        }
    }
    #endregion

    private void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Each direct child is deactivated when the point wakes.
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    
    private void OnDrawGizmos()
    {
        // Order 1, the first point after SetWalkCycle's numbering, is green and every other point
        // is yellow.
        Gizmos.color = Order == 1 ? Color.green : Color.yellow;
        Gizmos.DrawSphere(transform.position, .1f);
        DrawArrow.ForGizmo(transform.position, transform.forward * .5f);
    }
}

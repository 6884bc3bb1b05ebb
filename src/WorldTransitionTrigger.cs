/*
 * Ties this trigger object's active state to a WorldTransition: a transition to the player
 * deactivates the GameObject, and a transition to the world reactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class WorldTransitionTrigger : MonoBehaviour
{
    private Collider cachedCollider;
    private Collider Collider
    {
        get
        {
            if (cachedCollider == null)
            {
                cachedCollider = GetComponent<Collider>();
            }

            return cachedCollider;
        }
    }

    public WorldTransition Transition;

    private void OnEnable()
    {
        // When no transition is assigned, the first WorldTransition found on the parent or its
        // children is used, so the object then needs a parent.
        if (Transition == null)
        {
            Transition = transform.parent.GetComponentInChildren<WorldTransition>();
        }

        if (!Collider.isTrigger)
        {
            Collider.isTrigger = true;
        }

        // The listeners stay registered while the object is inactive, which is what lets
        // OnTransitionToWorld turn it back on.
        Transition.OnTransitionToPlayer.AddListener(Disable);
        Transition.OnTransitionToWorld.AddListener(Enable);
    }

    private void Disable()
    {
        gameObject.SetActive(false);
    }

    private void Enable()
    {
        gameObject.SetActive(true);
    }
}

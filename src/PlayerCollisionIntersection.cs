/*
 * Moves the player back to the position saved before the last conversation. This happens while the
 * player stays in contact with this object, or inside its trigger, and their bounds overlap.
 */
using Lanmevia;
using UnityEngine;

public class PlayerCollisionIntersection : MonoBehaviour
{
    private Collider _collider;

    /// <summary>
    /// The collider is looked up on first use and cached after that.
    /// </summary>
    private Collider Collider
    {
        get
        {
            if(_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider;
        }
    }

    private bool IsPlayerInsideOtherCollider(Collider collider)
    {
        if(collider != null && Collider != null)
        {
            // This compares axis-aligned world bounds, so it passes whenever the two boxes
            // overlap, not only when the shapes do. It returns false when either collider is
            // missing.
            return collider.bounds.Intersects(Collider.bounds);
        }
        return false;
    }

    void OnCollisionStay(Collision collision)
    {
        if(collision.transform.CompareTag("Player"))
        {
            if(IsPlayerInsideOtherCollider(collision.collider))
            {
                Debug.Log("Player is stuck", gameObject);
                Singleton<PlayerManager>.Instance.PlayerController.transform.position = ConversationHandler.positionBeforeConversation;
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if(other.transform.CompareTag("Player"))
        {
            if(IsPlayerInsideOtherCollider(other))
            {
                Debug.Log("Player is stuck", gameObject);
                Singleton<PlayerManager>.Instance.PlayerController.transform.position = ConversationHandler.positionBeforeConversation;
            }
        }
    }
}

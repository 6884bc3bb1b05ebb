/*
 * Turns this object's collider into a trigger and tells an AddressBuilder when an object on the
 * Vehicle layer enters or leaves it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class StreetChangeTrigger : MonoBehaviour
{
    private Collider mCollider;
    private AddressBuilder mBuilder;

    private Collider Collider
    {
        get
        {
            if (mCollider == null)
            {
                mCollider = GetComponent<Collider>();
            }

            return mCollider;
        }
    }

    private AddressBuilder Builder
    {
        get
        {
            // The builder is looked up once and cached: first on this object, then in its
            // children, then in its parents, and finally as any active one in the loaded scenes. A
            // null result is retried on the next access.
            if(mBuilder == null)
            {
                mBuilder = GetComponent<AddressBuilder>();
                if(mBuilder == null)
                {
                    mBuilder = GetComponentInChildren<AddressBuilder>();
                }
                
                if(mBuilder == null)
                {
                    mBuilder = GetComponentInParent<AddressBuilder>();
                }
                
                if(mBuilder == null)
                {
                    mBuilder = FindObjectOfType<AddressBuilder>();
                }                
            }

            return mBuilder;
        }
    }

    private void OnEnable()
    {
        // Forcing isTrigger on enable makes OnTriggerEnter and OnTriggerExit fire instead of
        // physical collisions.
        if (Collider)
        {
            Collider.isTrigger = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
        {
            Builder.EnterTrigger();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
        {
            Builder.ExitTrigger();
        }
    }
}

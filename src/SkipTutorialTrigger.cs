/*
 * Watches the distance between the active player and this object. Once the player is 50 units or
 * more away, it asks the GameManager to skip the tutorial and destroys this GameObject.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SkipTutorialTrigger : MonoBehaviour
{
    const string PLAYER_TAG = "Player";

    private Collider _collider;
    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider;
        }
    }

    const float DISTANCE = 50f;

    private float currentDistance;

    private bool isDestroying = false;
	
	/// <summary>
	/// A collider that is not a trigger only gets a warning here; it is not changed.
	/// </summary>
	private void OnEnable()
    {
        if (Collider != null)
        {
            if(!Collider.isTrigger)
            {
                Debug.LogWarning("SkipTutorialTrigger component has a collider not set as trigger.", gameObject);
            }
        }

        isDestroying = false;
    }

    private void Update()
    {
        if(!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            return;
        }

		if(!Singleton<PlayerManager>.HasInstance)
        {
            return;
        }

        if(Singleton<PlayerManager>.Instance.ActivePlayer == null)
        {
            return;
        }
		
		currentDistance = Vector3.Distance(Singleton<PlayerManager>.Instance.ActivePlayer.transform.position, transform.position);
        
		// While the player is closer than DISTANCE, nothing happens this frame.
		if(currentDistance < DISTANCE)
        {
            return;
        }
		
		// Guards against a second InvokeSkipTutorial while destruction is pending.
		if(isDestroying)
        {
            return;
        }

        Singleton<GameManager>.Instance.InvokeSkipTutorial();
        
        Destroy(gameObject);

        isDestroying = true;
    }
}

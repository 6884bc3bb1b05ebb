using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

/// <summary>
/// Scene object for a pickup. Any 2D trigger contact runs the BasePickup asset's effect; otherwise
/// the object blinks and despawns.
/// </summary>
public class PickupTrigger : MonoBehaviour
{
    public BasePickup pickupData;
    public EventReference pickupAudioEventReference;

    [SerializeField] private float _lifeSpan = 5f; // How long this item will live before despawing
    [SerializeField] private int _nBlinksBeforeDespawn = 3; // How many blinks the item will do before despawing
    [SerializeField] private float _nSecPerBlink = .5f; // How many seconds each blink is last (to appear again)
    [SerializeField] private float _blinkTransparency = 0.2f; // Transparency to set item to when blinking

    private Renderer _renderer;
    private Coroutine _lifespanRoutine;

    private void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _lifespanRoutine = StartCoroutine(LifespanRoutine()); // Start liefspan routine
    }

    /// <summary>
    /// With the defaults the object lives 5 s plus 3 blinks of 0.5 s each, so 6.5 s in total.
    /// </summary>
    private IEnumerator LifespanRoutine()
    {
        // First wait until the lifespan is over without blinking
        yield return new WaitForSeconds(_lifeSpan);

        // Blink
        for(int i = 0; i < _nBlinksBeforeDespawn * 2; ++i)
        {
            if(_renderer != null)
            {
                var col = _renderer.material.color;
                // Each pass toggles alpha. The pass count is doubled and so always even, which
                // means the sprite ends in the state it started in.
                col.a = col.a == _blinkTransparency ? 1 : _blinkTransparency;
                _renderer.material.color = col;
            }
            yield return new WaitForSeconds(_nSecPerBlink / 2);
        }

        // If the item has not been colided with destroy it after the lifespan
        DestroyPickup();
    }

    /// <summary>
    /// There is no tag check here, so any 2D collider that enters fires the effect. pickupData must
    /// be assigned.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        pickupData.ExecutePickupEffect();
        PlayAudio();
        DestroyPickup();
    }
    public void PlayAudio()
    {
        if (!pickupAudioEventReference.IsNull)
        {
            // The sound plays at the listener's position, so it is at zero distance from it.
            // Without a listener, the world origin is used instead.
            if(Singleton<GameManager>.HasInstance && GameManager.Instance.FMODListenerObject != null)
                RuntimeManager.PlayOneShot(pickupAudioEventReference, GameManager.Instance.FMODListenerObject.transform.position);
            else
                RuntimeManager.PlayOneShot(pickupAudioEventReference, Vector3.zero);
        }
    }
    void DestroyPickup()
    {
        // Stopping the routine first keeps a timed despawn from running after a contact despawn.
        if(_lifespanRoutine != null) StopCoroutine(_lifespanRoutine);
        _lifespanRoutine = null;

        GhostBlasterGame.Instance.RemovePickup(this.gameObject);

        //We deactivate the gameobject so it stays for a bit before
        //being properly destroyed
        gameObject.SetActive(false);
        // Inactive objects get no trigger callbacks, so the effect cannot fire again during the
        // 0.2 s delay.
        Destroy(gameObject, 0.2f);
    }
}

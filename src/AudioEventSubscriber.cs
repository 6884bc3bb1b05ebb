/*
 * Binds a StudioEventEmitter to the configured event and registers with CharacterManager, which
 * can then drive it through Play, Stop and Pause. When the manager does not exist yet,
 * registration is deferred through a WaitCallback coroutine. Both registration and unregistration
 * are skipped while the game is quitting or returning to the menu.
 */
using UnityEngine;
using FMODUnity;
using Lanmevia;

public class AudioEventSubscriber : MonoBehaviour 
{
    public EventReference EventReference;

    [Tooltip("Should this event pause while showing continue button? (Only applicable to oneshot events)")]
    public bool PauseDuringContinueButton;
    
    public StudioEventEmitter Emitter;

    private Coroutine delayedRegisterRoutine;
    
    void OnEnable() 
    {
        if (Singleton<GameManager>.applicationIsQuitting || GameManager.IsQuittingToMenu)
        {
            return;
        }

        if (Emitter != null) 
        {
            Emitter.ChangeEvent(EventReference);
        }
        else
        {
            Debug.LogError("AudioEventSubscriber does not have a StudioEventEmitter.", gameObject);
        }
        
        if (CharacterManager.HasInstance)
        {
            CharacterManager.Instance.RegisterAudioEvent(this);
        }
        else
        {
            delayedRegisterRoutine = StartCoroutine(Extensions.WaitCallback(() => {
                return CharacterManager.HasInstance;
            }, () => {
                CharacterManager.Instance.RegisterAudioEvent(this);
            }));
        }
    }

    void OnDisable()
    {
        if (GameManager.IsQuittingToMenu && !Singleton<GameManager>.applicationIsQuitting)
        {
            StopAllCoroutines();
        }

        if (!Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && CharacterManager.HasInstance)
        {
            // Unregisters by event GUID, not by this instance.
            CharacterManager.Instance.UnregisterAudioEvent(EventReference.Guid);

            if (delayedRegisterRoutine != null && gameObject.activeInHierarchy)
            {
                StopCoroutine(delayedRegisterRoutine);
            }
        }
    }

    /// <summary>
    /// Reloads the event only when the emitter holds a different GUID, so repeated plays reuse the
    /// loaded event.
    /// </summary>
    public void Play() 
    {
        if (Emitter.EventReference.Guid != EventReference.Guid)
        {
            Emitter.ChangeEvent(EventReference);
        }

        Emitter.Play();
    }

    public void Stop() 
    {
        Emitter.Stop();
    }

    /// <summary>
    /// Acts directly on the emitter's current event instance.
    /// </summary>
    public void Pause(bool pause)
    {
        Emitter.EventInstance.setPaused(pause);
    }
}

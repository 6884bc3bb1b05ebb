/*
 * Manages the lifetime of one pooled ambience emitter. Each frame it checks scene loading, its
 * player distance against the controller's kill range, the time of day it was spawned for and an
 * optional lifetime, and calls KillSelf when any check fails. KillSelf frees the controller's
 * slot, deactivates the object and releases its FMOD event instance.
 */
using UnityEngine;
using FMODUnity;
using Lanmevia;

public class PersistentAudioEmitter : MonoBehaviour 
{
    public float MaxTimeAlive = 10;
    public bool debugging;

    [HideInInspector] public AmbienceController Ambience;
    public StudioEventEmitter Emitter;

    [Tooltip("Should object be destroyed after given duration? If not, the object will only be destroyed after getting too far or too close from the player ")]
    public bool UseAliveTimer;

    /// <summary>
    /// Cached player distance, refreshed in LateUpdate, so Update checks the previous frame's
    /// value.
    /// </summary>
    private float distance = float.PositiveInfinity;
    private float timeAlive;

    public AmbienceController.TimeOfDay TimeOfDay;

    void OnEnable() 
    {
        if (Emitter == null) 
        {
            Emitter = GetComponent<StudioEventEmitter>();
        }

        distance = Distance;
    }

    /// <summary>
    /// Without an active player this is infinity, which always exceeds the kill range.
    /// </summary>
    public float Distance
    {
        get {
            if (PlayerManager.Instance.ActivePlayer == null) 
            {
                return float.PositiveInfinity;
            }
            return Vector3.Distance (transform.position, PlayerManager.Instance.ActivePlayer.transform.position);
        }
    }

    void Update() 
    {
        if (Ambience == null)
        {
            return;
        }

        if (SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1)
        {
            KillSelf();
        }

        if (distance < Ambience.MinKillDistance || distance > Ambience.MaxKillDistance) 
        {
            KillSelf();
        }

        if (TimeOfDay != Ambience.CurrentTime)
        {
            KillSelf();
        }

        if (UseAliveTimer)
        {
            if (timeAlive < MaxTimeAlive)
            {
                timeAlive += Time.deltaTime;
            }
            else 
            {
                // Reset so a reused pooled object counts its lifetime from zero again.
                timeAlive = 0;
                KillSelf();
            }
        }
    }

    void LateUpdate() 
    {
        distance = Distance;
    }

    /// <summary>
    /// Several checks can call this in one Update. Kill ignores objects already removed, and
    /// ReleaseAudio stops and releases only a still-valid instance.
    /// </summary>
    public void KillSelf()
    {
        if (Ambience != null)
        {
            Ambience.Kill(gameObject);
        }
        gameObject.SetActive(false);

        ReleaseAudio();
    }

    private void ReleaseAudio()
    {
        if (Emitter != null)
        {
            if (Emitter.EventInstance.isValid()) 
            {
                Emitter.Stop();
                Emitter.EventInstance.release();
            }

            // Clearing the handle makes isValid false afterwards, so the calls from OnDisable,
            // KillSelf and OnDestroy release the instance only once.
            Emitter.EventInstance.clearHandle();
        }
    }

    void OnDisable()
    {
        ReleaseAudio();
    }

    void OnDestroy() 
    {
        ReleaseAudio();    
    }

    void OnDrawGizmos() 
    {
        if (debugging) 
        {
            Gizmos.DrawSphere(transform.position, 0.4f);
        }
    }
}

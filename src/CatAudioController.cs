/*
 * Plays a cat's FMOD event from this object: a player entering the trigger starts it and a player
 * leaving fades it out. The Trigger methods set cat_noisetrigger to 1, 2 or 3, and Update sets it
 * back to 0 after WaitDuration seconds while moving the sound with the transform. One instance
 * lives from OnEnable to OnDisable and follows the game's pause state.
 */
using FMODUnity;
using System.Collections;
using UnityEngine;
using FMOD.Studio;
using Lanmevia;

public class CatAudioController : BasicAudioControllerFMOD
{
    public EventReference EventReference;

    public bool ResetParameterAfterTime = true;

    public float WaitDuration = 5f;

    private EventInstance eventInstance;

    private const string PARAM_NAME = "cat_noisetrigger";

    private const float EFFECT_MEOW  = 1f;
    private const float EFFECT_PURR  = 2f;
    private const float EFFECT_GROWL = 3f;

    private float waitTimer;

    public void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        PlayEvent();
    }

    public void PlayEvent()
    {
        // CreateInstance releases the instance, so after it stops FMOD frees it and the handle
        // becomes invalid, and a fresh one is made here.
        if (!eventInstance.isValid())
        {
            eventInstance = CreateInstance(EventReference, transform, GetComponent<Rigidbody>());
        }
        eventInstance.start();
        eventInstance.release();
    }

    public void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        if (eventInstance.isValid())
        {
            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void OnEnable()
    {
        // The instance is created and started on enable but stopped at once, so a handle exists in
        // silence before the player arrives.
        eventInstance = CreateInstance(EventReference, transform, GetComponent<Rigidbody>());
        eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        GameManager.OnPaused += OnGamePaused;
    }

    private IEnumerator DelayedEnable(float delay = 1f)
    {
        yield return Yielders.Get(delay);

        if (eventInstance.isValid())
        {
            eventInstance.start();
            eventInstance.release();
        }
    }

    private void OnDisable()
    {
        eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        eventInstance.release();
        eventInstance.clearHandle();

        GameManager.OnPaused -= OnGamePaused;
    }

    private void OnGamePaused(bool pausedByUser)
    {
        eventInstance.setPaused(GameManager.IsGamePaused);
    } 

    private void Update()
    {
        if (ResetParameterAfterTime)
        {
            eventInstance.getParameterByName(PARAM_NAME, out float val);

            // The timer runs only while the parameter is positive. With WaitDuration 5, a purr
            // sets the parameter to 2, and after 5 seconds of frames it goes back to 0 and the
            // timer restarts. A new trigger during the count does not reset the timer.
            if (val <= 0)
            {
                return;
            }

            if (waitTimer < WaitDuration)
            {
                waitTimer += Time.deltaTime;
            }
            else if (waitTimer >= WaitDuration)
            {
                waitTimer = 0f;
                eventInstance.setParameterByName(PARAM_NAME, 0f);
            }
        }

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
        }
    }

    public void TriggerEffectMeow()
    {
        TriggerEffect(EFFECT_MEOW);
    }

    public void TriggerEffectPurr()
    {
        TriggerEffect(EFFECT_PURR);
    }

    public void TriggerEffectGrowl()
    {
        TriggerEffect(EFFECT_GROWL);
    }

    /// <summary>
    /// PlayEvent runs first so that a valid instance exists to receive the parameter.
    /// </summary>
    private void TriggerEffect(float effect = 0f)
    {
        PlayEvent();
        eventInstance.setParameterByName(PARAM_NAME, effect);
    }
}

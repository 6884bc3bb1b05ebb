/*
 * Plays the axe-hit one-shot at the hit origin's current position, and plays the swing one-shot
 * attached to the swing origin's GameObject so it follows that object.
 */
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using UnityEngine;

public class LumberjackAudioControllerFMOD : BasicAudioControllerFMOD
{
    public EventReference AxeHitEventReference;
    public EventReference AxeSwingEventReference;

    public Transform Audio_AxeHitOrigin;
    public Transform Audio_AxeSwingOrigin;

    public void PlayAudioHit()
    {
        PlayOneshot(AxeHitEventReference, Audio_AxeHitOrigin.position);
    }

    public void PlayAudioSwing()
    {
        PlayOneshotAttached(AxeSwingEventReference, Audio_AxeSwingOrigin.gameObject);
    }
}

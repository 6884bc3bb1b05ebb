/*
 * Plays a one-shot at Origin's position when a collider tagged Player enters this trigger, and
 * PlayAudio can also be called directly.
 */
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using UnityEngine;

public class PlayerAudioTriggerFMOD : BasicAudioControllerFMOD
{
    public EventReference EventReference;
    public Transform Origin;

    public const string PLAYER_TAG = "Player";

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            PlayAudio();
        }
    }


    public void PlayAudio()
    {
        PlayOneshot(EventReference, Origin.position);
    }
}

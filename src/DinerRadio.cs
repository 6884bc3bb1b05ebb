/*
 * Lets a diner radio emitter take over music. Play records AudioController.playMusic, forces it
 * on, starts the music and this emitter, and sets the music volume to 1. Stop restores the
 * recorded flag and stops the emitter. The static overridePlayDinerRadio flag, shared by all
 * instances, marks an active override.
 */
using FMODUnity;
using UnityEngine;
using Lanmevia;
using RPGPickups;
using FMOD.Studio;

public class DinerRadio : MonoBehaviour
{
    private StudioEventEmitter _eventEmitter;
    private StudioEventEmitter EventEmitter
    {
        get
        {
            if (_eventEmitter == null)
            {
                _eventEmitter = GetComponent<StudioEventEmitter>();
            }

            return _eventEmitter;
        }
    }

    private void OnEnable()
    {
        // The first instance to be enabled registers itself, and later instances leave that
        // registration as it is.
        if (Singleton<CharacterManager>.Instance.DinerRadio == null)
        {
            Singleton<CharacterManager>.Instance.DinerRadio = this;
        }
    }

    public static bool overridePlayDinerRadio;

    private bool playMusicPreviousState;

    public void Play()
    {
        playMusicPreviousState = Singleton<GameManager>.Instance.AudioController.playMusic;
        Singleton<GameManager>.Instance.AudioController.playMusic = true;
        Singleton<GameManager>.Instance.AudioController.PlayMusic();


        overridePlayDinerRadio = true;
        EventEmitter.Play();
        Singleton<GameManager>.Instance.AudioController.musicInstance.setVolume(1f);
    }

    public void Stop()
    {
        // Without an earlier Play the flag is false, so Stop does nothing.
        if (overridePlayDinerRadio)
        {
            Singleton<GameManager>.Instance.AudioController.playMusic = playMusicPreviousState;
            overridePlayDinerRadio = false;
            EventEmitter.Stop();
        }
    }
}

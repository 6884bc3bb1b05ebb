/*
 * Plays one AudioClip through an AudioSource while a timeline clip is active. Initialize stores
 * both only when neither is null; OnBehaviourPlay assigns the clip and starts it without looping
 * in play mode, and OnBehaviourPause stops it.
 */
using UnityEngine;
using UnityEngine.Playables;

public class AudioClipBehaviour : PlayableBehaviour
{
    public AudioClip   _clip;
    public AudioSource _source;

    public void Initialize(AudioClip clip, AudioSource source)
    {
        // If either argument is null, neither field is set, so both callbacks below return early.
        if (clip != null && source != null)
        {
            _clip                 = clip;
            _source               = source;
            _source.playOnAwake = false;
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (_source == null || _clip == null || !Application.isPlaying)
        {
            return;
        }

        _source.clip  = _clip;
        _source.loop  = false;
        _source.Play();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (_source == null || _clip == null)
        {
            return;
        }

        // Only Stop the AudioSource when playing gameMode or else it goes wild
        if (Application.isPlaying)
        {
            _source.Stop();
        }
    }
}

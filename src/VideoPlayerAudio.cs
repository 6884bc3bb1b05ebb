/*
 * Routes the first audio track of a video clip into an AudioSource and prepares the clip on
 * enable. A coroutine then waits until preparation finishes and starts the video and the audio
 * source together.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections;

public class VideoPlayerAudio : MonoBehaviour
    {
    public VideoPlayer player;
    public VideoClip clip;
    public AudioSource audioSource;

    void OnEnable()
    {
        // The audio routing is configured before Prepare, so it is in place when the clip is
        // prepared.
        player.audioOutputMode = VideoAudioOutputMode.AudioSource;
        player.controlledAudioTrackCount = 1;
        player.SetTargetAudioSource(0, audioSource);
        player.EnableAudioTrack(0, true);

        // We want to play from video clip not from url
        player.source = VideoSource.VideoClip;

        // set clip
        player.clip = clip;

        player.Prepare();

        StartCoroutine(PlayAfterPrepare());
    }

    IEnumerator PlayAfterPrepare()
    {
        // Readiness is polled once per frame. If preparation never completes, the coroutine keeps
        // waiting and nothing plays.
        while (!player.isPrepared)
        {
            yield return null;
        }
            player.Play();
        audioSource.Play();
    }
}

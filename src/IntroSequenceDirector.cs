/*
 * Starts the intro timeline. It sets the intro tracking flag on PlayerManager, registers
 * StartIntroDirector as the dialogue sequencer's active director and plays it, optionally on
 * enable. It stops the director on disable.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class IntroSequenceDirector : MonoBehaviour {
    [Tooltip("First intro sequence")]
    public PlayableDirector StartIntroDirector;
	public bool playOnEnable;

    public void StartIntroSequence() {
        PlayerManager.TrackIntroPlayer = true;
        SequencerCommandTimeline.ActivePlayableDirector = StartIntroDirector;
        StartIntroDirector.Play();
    }
	void OnEnable()
	{
		if(playOnEnable)
		{
			StartIntroSequence();
		}
	}
    private void OnDisable() {
        StartIntroDirector.Stop();
    }
}

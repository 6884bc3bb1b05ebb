/*
 * Trigger that reacts when a collider whose object is named exactly "AngiesCarCollider" enters. It
 * stops the director on the scene object named "NG6 Part1 TL" and plays the director on
 * timelineParent. Playing binds output track 0 to the object found for "Main Camera", and stopping
 * clears that track's binding before Stop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using PixelCrushers.DialogueSystem;

public class NG6Forest1TLTrigger : MonoBehaviour {

    public GameObject timelineParent;

    public void Start() {

    }

    public void Update() {

    }

    private void OnTriggerEnter(Collider other) {
        if(other.name == "AngiesCarCollider") {
            Debug.Log("COLLIDED");
            StopTimeline("NG6 Part1 TL");
            PlayTimeline("NG6 Forest1 TL");
        }
    }


    private void PlayTimeline (string name) {
        var timeline = timelineParent.GetComponent<PlayableDirector>();
        if (timeline == null) {
            Debug.LogError("Missing timeline, unable to proceed", gameObject);
            return;
        }

        var playable = timeline.playableAsset as TimelineAsset;
        var track = playable.GetOutputTrack(0);
        if (track != null) {
            timeline.SetGenericBinding(track, Tools.GameObjectHardFind("Main Camera"));
        }

        timeline.Play();
        
        Debug.Log("PLAYED");
    }

    private void StopTimeline (string name) {
        // The director is looked up by scene object name.
        var timeline = GameObject.Find(name).GetComponent<PlayableDirector>();
        if (timeline == null) {
            Debug.LogError("Missing timeline, unable to proceed", gameObject);
            return;
        }

        if (timeline.state == PlayState.Playing) {
            // Only a director that is currently playing is stopped. The stop runs in a coroutine
            // after waiting the given number of seconds, here zero.
            StartCoroutine( StopTl(timeline, 0) );
        }

        
    }

    private IEnumerator StopTl (PlayableDirector timeline, float time) {
        yield return new WaitForSeconds(time);
        var playable = timeline.playableAsset as TimelineAsset;
        var track = playable.GetOutputTrack(0);
        if (track != null) {
            timeline.SetGenericBinding(track, null);
        }
        timeline.Stop();
        Debug.Log("STOPPED");
        
    }
}

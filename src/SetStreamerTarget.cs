/*
 * In play mode with a target assigned, turns on intro tracking and stores the target in
 * PlayerManager's intro player reference. Otherwise it does nothing.
 */
using Lanmevia;
using UnityEngine;

public class SetStreamerTarget : MonoBehaviour {
    public GameObject target;

    public void SetStreamingTarget() {
        if (target != null && Application.isPlaying) {
            if(!PlayerManager.TrackIntroPlayer)
            PlayerManager.TrackIntroPlayer = true;
            PlayerManager.Instance.IntroPlayerReference.SetValue(target);
        }
    }
}

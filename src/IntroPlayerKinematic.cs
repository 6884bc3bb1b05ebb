/*
 * Timeline clip asset whose playable copies Enable and UseFirstFrame into an
 * IntroPlayerKinematicBehaviour, which then switches the player controller's enabled flag.
 */
using UnityEngine;
using UnityEngine.Playables;

public class IntroPlayerKinematic : PlayableAsset {
    public bool Enable;
    public bool UseFirstFrame = false;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<IntroPlayerKinematicBehaviour>.Create(graph);
        var template = playable.GetBehaviour();
        template.Initialize(Enable, UseFirstFrame);
        return playable;
    }
}

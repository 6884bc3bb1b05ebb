/*
 * Timeline clip asset that resolves the first-tutorial object against the playing director and
 * hands it to an IntroTransitionToPlayerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class IntroTransitionToPlayer : PlayableAsset{
    public ExposedReference<GameObject> FirstTutorial;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<IntroTransitionToPlayerBehaviour>.Create(graph);
        var template = playable.GetBehaviour();
        var result = FirstTutorial.Resolve(graph.GetResolver());
        template.Initialize(result);
        return playable;
    }

}

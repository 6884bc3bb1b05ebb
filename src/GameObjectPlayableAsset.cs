/*
 * Timeline asset that creates a GameObjectPlayableBehaviour, resolves the target GameObject via
 * the graph's resolver, and hands the behaviour that object with the start and end active states,
 * the tracking-object replacement flag and the UseFirstFrame choice.
 */
using UnityEngine;
using UnityEngine.Playables;

public class GameObjectPlayableAsset : PlayableAsset
{
    public ExposedReference<GameObject> Object;

    public bool StartState;
    public bool EndState;
    public bool ReplaceStreamerTrackingObject;
    public bool UseFirstFrame;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        ScriptPlayable<GameObjectPlayableBehaviour> playable = ScriptPlayable<GameObjectPlayableBehaviour>.Create(graph);

        GameObjectPlayableBehaviour behaviour                = playable.GetBehaviour();
        
        // If this resolves to null, every callback of the behaviour returns without acting.
        var gameObject                                       = Object.Resolve(playable.GetGraph().GetResolver());

        behaviour.Initialize(gameObject, StartState, EndState, ReplaceStreamerTrackingObject, UseFirstFrame);

        return playable;
    }
}

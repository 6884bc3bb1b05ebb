/*
 * Timeline asset that builds an AudioClipBehaviour playable, resolving the scene AudioSource and
 * AudioClip through the graph's exposed-reference resolver and passing them to Initialize before
 * returning the playable.
 */
using UnityEngine;
using UnityEngine.Playables;

public class AudioClipPlayable : PlayableAsset
{
    public ExposedReference<AudioSource> Source;
    public ExposedReference<AudioClip>   Clip;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        ScriptPlayable<AudioClipBehaviour> playable = ScriptPlayable<AudioClipBehaviour>.Create(graph);

        AudioClipBehaviour behaviour                = playable.GetBehaviour();
        
        var                source                   = Source.Resolve(graph.GetResolver());
        var                clip                     = Clip.Resolve(graph.GetResolver());
        
        behaviour.Initialize(clip, source);

        return playable;
    }
}

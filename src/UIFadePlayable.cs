/*
 * Timeline clip asset that builds a UIFadeBehaviour playable. It resolves the exposed Image
 * reference through the graph and passes it, along with the duration, active duration, target
 * alpha and disable flag, to the behaviour.
 */
using UnityEngine;

using UnityEngine.Playables;
using UnityEngine.UI;

public class UIFadePlayable : PlayableAsset
{
    public ExposedReference<UnityEngine.UI.Image> Image;

    public float Duration;
    public float ActiveDuration;
    public float Alpha;

    public bool DisableWhenDone;
    /// <inheritdoc/>
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<UIFadeBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();

        var image = this.Image.Resolve(graph.GetResolver());
        behaviour.Initialize(image, Duration, ActiveDuration, Alpha, DisableWhenDone);

        return playable;
    }
}

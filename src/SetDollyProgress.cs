/*
 * Timeline clip asset that builds a DollyPlayableBehaviour for each playable. It resolves the
 * camera, path and cart references through the graph's resolver and passes the start, end and
 * curve settings to the behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;

[System.Serializable]
public class SetDollyProgress : PlayableAsset
{
    public ExposedReference<Cinemachine.CinemachineVirtualCamera> vcam;
    public ExposedReference<CinemachinePathBase> path;
    public ExposedReference<CinemachineDollyCart> cart;
    [Space]
    [Range(0, 1)]
    public float start;
    /// <summary>
    /// Both ends are limited to 0..1 because the behaviour sets normalized path units.
    /// </summary>
    [Range(0, 1)]
    public float end = 1f;
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {

        var scriptPlayable = ScriptPlayable<DollyPlayableBehaviour>.Create(graph);
        var playableBehaviour = scriptPlayable.GetBehaviour();
        playableBehaviour.vcam = vcam.Resolve(graph.GetResolver());
        playableBehaviour.path = path.Resolve(graph.GetResolver());
        playableBehaviour.cart = cart.Resolve(graph.GetResolver());
        playableBehaviour.start = start;
        playableBehaviour.end = end;
        playableBehaviour.curve = curve;

        return scriptPlayable;

    }
}

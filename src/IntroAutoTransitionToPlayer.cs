/*
 * Timeline asset that builds an IntroAutoTransitionToPlayerBehaviour playable and configures it
 * through Initialize with five scene objects resolved from exposed references and one FMOD event
 * reference.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;

public class IntroAutoTransitionToPlayer : PlayableAsset
{
    public ExposedReference<GameObject>  Truck;
    public ExposedReference<Transform>   Exit;
    public ExposedReference<GameObject>  Enable;
    public ExposedReference<GameObject>  Boundary;
    public ExposedReference<GameObject>  Disable;
    /// <summary>
    /// This names an FMOD event rather than a scene object, so it is passed on as-is without going
    /// through the resolver.
    /// </summary>
    public   EventReference              fmodEventReference;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        ScriptPlayable<IntroAutoTransitionToPlayerBehaviour> playable = ScriptPlayable<IntroAutoTransitionToPlayerBehaviour>.Create(graph);

        IntroAutoTransitionToPlayerBehaviour behaviour                = playable.GetBehaviour();
        
        // Each reference resolves against the graph's resolver when the playable is created, and
        // an unbound reference is passed on as null.
        var truck                                                     = Truck.Resolve(graph.GetResolver());
        var exit                                                      = Exit.Resolve(graph.GetResolver());
        var enable                                                    = Enable.Resolve(graph.GetResolver());
        var boundary                                                  = Boundary.Resolve(graph.GetResolver());
        var disable                                                   = Disable.Resolve(graph.GetResolver());
        
        behaviour.Initialize(truck, exit, enable, boundary, disable, fmodEventReference);

        return playable;
    }
}

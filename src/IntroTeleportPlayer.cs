/*
 * Timeline clip asset that resolves the player target, truck target and two door objects against
 * the playing director. It passes them, with its two flags, to an IntroTeleportPlayerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class IntroTeleportPlayer : PlayableAsset {
    public ExposedReference<Transform> TargetPlayer;
    public ExposedReference<Transform> TargetTruck;
    public ExposedReference<GameObject> DoorLeft;
    public ExposedReference<GameObject> DoorRight;
    public bool ReplaceStreamerTrackingObject;
    public bool UseFirstFrame;
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<IntroTeleportPlayerBehaviour>.Create(graph);
        var template = playable.GetBehaviour();
        // A reference left unbound resolves to null, and the behaviour tolerates that only for the
        // player target.
        var targetResolver = TargetPlayer.Resolve(playable.GetGraph().GetResolver());
        var targetTruck = TargetTruck.Resolve(playable.GetGraph().GetResolver());
        var doorLeft= DoorLeft.Resolve(playable.GetGraph().GetResolver());
        var doorRight = DoorRight.Resolve(playable.GetGraph().GetResolver());
        template.Initialize(targetResolver, targetTruck, doorLeft, doorRight, ReplaceStreamerTrackingObject, UseFirstFrame);
        
        return playable;
    }
}

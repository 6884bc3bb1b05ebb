/*
 * Timeline clip asset for an FMOD event. It resolves the target object and rigidbody against the
 * playing director and passes them, with the event and the one-shot, fade-out and attach flags, to
 * a TimelineAudioControllerBehaviour.
 */
using System;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using Scripts.NPC;
using UnityEngine;
using UnityEngine.Playables;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[Serializable]
public class TimelineAudioController : PlayableAsset {
    public EventReference FMODEventReference;
    public bool OneShot;
    public bool AllowFadeOut;
    public bool PlayAttachedToVehicle;

    public ExposedReference<GameObject> Object;
    public ExposedReference<Rigidbody> Rigidbody;

    /// <summary>
    /// True only in the one case where the behaviour uses the rigidbody: an instanced, not
    /// one-shot, sound attached to the object.
    /// </summary>
    bool ShowRigidbody => !OneShot && PlayAttachedToVehicle;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<TimelineAudioControllerBehaviour>.Create(graph);
        var template = playable.GetBehaviour();
        var obj = Object.Resolve(graph.GetResolver());
        Rigidbody rigidbody = Rigidbody.Resolve(graph.GetResolver());
        template.Initialize(obj, FMODEventReference, AllowFadeOut, OneShot, PlayAttachedToVehicle, rigidbody);
        return playable;
    }
}

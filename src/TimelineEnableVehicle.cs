using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// This just starts the truck at a certain time in the timeline. 
/// </summary>
[System.Serializable]
public class TimelineEnableVehicle : PlayableAsset, ITimelineClipAsset{
    public TimelineEnableVehicleBehaviour template = new TimelineEnableVehicleBehaviour();
    public bool enable = true;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        // The shared template is changed and then cloned by Create, so each playable gets this
        // clip's value.
        template.enable = enable;
        var playable = ScriptPlayable<TimelineEnableVehicleBehaviour>.Create(graph, template);
        return playable;
    }

    public ClipCaps clipCaps =>  ClipCaps.None;
}

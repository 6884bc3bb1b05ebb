// Stand-in for Unity's Timeline package (UnityEngine.Timeline): a TimelineAsset is a list of tracks, each a
// list of clips {start, duration, asset}. The host builds one in code (CreateTrack<T>, then CreateClip<T> and the
// clip's start/duration/asset) and a PlayableDirector plays it (see Playables.cs).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = ~0
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public Object asset { get; set; }

        public double end
        {
            get { return start + duration; }
        }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips()
        {
            return clips;
        }

        // Adds a clip holding a new T after the last clip, lasting the asset's duration (5 s if it has none).
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            T asset = ScriptableObject.CreateInstance<T>();
            var clip = new TimelineClip
            {
                start = clips.Count > 0 ? clips[clips.Count - 1].end : 0.0,
                duration = double.IsInfinity(asset.duration) ? 5.0 : asset.duration,
                asset = asset
            };
            clips.Add(clip);
            return clip;
        }

        public override double duration
        {
            get
            {
                double end = 0.0;
                foreach (TimelineClip clip in clips)
                    end = Math.Max(end, clip.end);
                return end;
            }
        }

        // A track's own playable carries nothing here: the director creates one playable per clip.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return default(Playable);
        }
    }

    // A track of plain playable clips (clips whose asset is any PlayableAsset).
    public class PlayableTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public int outputTrackCount
        {
            get { return tracks.Count; }
        }

        public override double duration
        {
            get
            {
                double end = 0.0;
                foreach (TrackAsset track in tracks)
                    end = Math.Max(end, track.duration);
                return end;
            }
        }

        public T CreateTrack<T>(string name) where T : TrackAsset
        {
            T track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            tracks.Add(track);
            return track;
        }

        public TrackAsset GetOutputTrack(int index)
        {
            return index >= 0 && index < tracks.Count ? tracks[index] : null;
        }

        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            return tracks;
        }

        public IEnumerable<TrackAsset> GetRootTracks()
        {
            return tracks;
        }

        // A timeline is played through its clips, which the director creates itself.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            return default(Playable);
        }
    }
}

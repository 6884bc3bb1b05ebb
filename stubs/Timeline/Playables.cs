// Stand-in for Unity's Playables module (UnityEngine.Playables: Playable, PlayableGraph, ScriptPlayable<T>,
// PlayableBehaviour, PlayableAsset, ExposedReference<T>, PlayableDirector). A playing director advances its
// time each Update; for a TimelineAsset it creates every clip's playable and calls the clip behaviours'
// OnBehaviourPlay / PrepareFrame / ProcessFrame / OnBehaviourPause as the time enters, stays in and leaves the
// clip, and OnGraphStop when it stops. Nothing is animated, mixed or played as audio.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }

    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    /// <summary>
    /// Has no members in this stub, so behaviours get no per-frame values from the info they are
    /// passed; Unity's FrameData carries deltaTime, weight and other values for each frame.
    /// </summary>
    public struct FrameData { }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool idValid);
                if (idValid)
                    return value as T;
            }
            return defaultValue as T;
        }
    }

    // A graph belongs to one director, which is also its exposed-reference resolver.
    public struct PlayableGraph
    {
        internal PlayableDirector director;

        internal PlayableGraph(PlayableDirector director)
        {
            this.director = director;
        }

        public IExposedPropertyTable GetResolver()
        {
            return director;
        }
    }

    internal sealed class PlayableNode
    {
        public PlayableGraph graph;
        public PlayableBehaviour behaviour;
        public double time;
        public double duration = double.PositiveInfinity;
    }

    public struct Playable
    {
        internal PlayableNode node;

        internal Playable(PlayableNode node)
        {
            this.node = node;
        }

        public double GetTime()
        {
            return node != null ? node.time : 0.0;
        }

        public double GetDuration()
        {
            return node != null ? node.duration : 0.0;
        }

        public PlayableGraph GetGraph()
        {
            return node != null ? node.graph : default(PlayableGraph);
        }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly PlayableNode node;

        private ScriptPlayable(PlayableNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// inputCount is ignored in this stub. Unity creates the playable with that many input
        /// ports.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T>(new PlayableNode { graph = graph, behaviour = new T() });
        }

        // The behaviour is a copy of the template, as the real one clones it.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            PlayableBehaviour behaviour = template != null ? template.Copy() : new T();
            return new ScriptPlayable<T>(new PlayableNode { graph = graph, behaviour = behaviour });
        }

        public T GetBehaviour()
        {
            return node != null ? (T)node.behaviour : null;
        }

        public PlayableGraph GetGraph()
        {
            return node != null ? node.graph : default(PlayableGraph);
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable.node);
        }
    }

    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }

        internal PlayableBehaviour Copy()
        {
            return (PlayableBehaviour)MemberwiseClone();
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration
        {
            get { return double.PositiveInfinity; }
        }
    }

    public sealed class PlayableDirector : MonoBehaviour, IExposedPropertyTable
    {
        // One created playable and the span of the timeline it covers.
        private sealed class Span
        {
            public Playable playable;
            public double start;
            public double end;
            public TrackAsset track;
            public bool active;
        }

        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();
        private List<Span> graph;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public bool playOnAwake { get; set; } = true;
        public PlayState state { get; private set; } = PlayState.Paused;
        public double time { get; set; }

        public double duration
        {
            get { return playableAsset != null ? playableAsset.duration : 0.0; }
        }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            if (playableAsset == null || state == PlayState.Playing)
                return;
            if (graph != null)
            {
                Resume();
                played?.Invoke(this);
                return;
            }
            Build();
            state = PlayState.Playing;
            played?.Invoke(this);
            Advance(0.0);
        }

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset)
            {
                if (graph != null)
                    Stop();
                playableAsset = asset;
            }
            Play();
        }

        public void Pause()
        {
            if (state != PlayState.Playing)
                return;
            state = PlayState.Paused;
            foreach (Span span in graph)
                if (span.active)
                    span.playable.node.behaviour.OnBehaviourPause(span.playable, default(FrameData));
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (graph == null || state == PlayState.Playing)
                return;
            state = PlayState.Playing;
            foreach (Span span in graph)
                if (span.active)
                    span.playable.node.behaviour.OnBehaviourPlay(span.playable, default(FrameData));
        }

        public void Stop()
        {
            if (graph == null)
                return;
            List<Span> spans = graph;
            graph = null;
            state = PlayState.Paused;
            foreach (Span span in spans)
                if (span.active)
                {
                    span.active = false;
                    span.playable.node.behaviour.OnBehaviourPause(span.playable, default(FrameData));
                }
            foreach (Span span in spans)
                span.playable.node.behaviour.OnGraphStop(span.playable);
            time = 0.0;
            stopped?.Invoke(this);
        }

        // Applies the current time to the clips without advancing it.
        public void Evaluate()
        {
            if (playableAsset == null)
                return;
            if (graph == null)
                Build();
            Apply();
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null)
                return;
            bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && bindings.TryGetValue(key, out Object value) ? value : null;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            references[id] = value;
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = references.TryGetValue(id, out Object value);
            return value;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            references.Remove(id);
        }

        private void OnEnable()
        {
            if (playOnAwake)
                Play();
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (state == PlayState.Playing)
                Advance(Time.deltaTime);
        }

        private void Build()
        {
            graph = new List<Span>();
            var playableGraph = new PlayableGraph(this);
            var timeline = playableAsset as TimelineAsset;
            if (timeline == null)
            {
                AddSpan(playableAsset, playableGraph, 0.0, playableAsset.duration, null);
                return;
            }
            foreach (TrackAsset track in timeline.GetOutputTracks())
                foreach (TimelineClip clip in track.GetClips())
                    if (clip.asset is PlayableAsset asset)
                        AddSpan(asset, playableGraph, clip.start, clip.end, track);
        }

        private void AddSpan(PlayableAsset asset, PlayableGraph playableGraph, double start, double end, TrackAsset track)
        {
            Playable playable = asset.CreatePlayable(playableGraph, gameObject);
            if (playable.node == null)
                return;
            playable.node.duration = end - start;
            graph.Add(new Span { playable = playable, start = start, end = end, track = track });
        }

        private void Advance(double deltaTime)
        {
            double length = duration;
            time += deltaTime;
            if (time >= length)
            {
                if (extrapolationMode == DirectorWrapMode.None)
                {
                    time = length;
                    Apply();
                    Stop();
                    return;
                }
                if (extrapolationMode == DirectorWrapMode.Hold)
                    time = length;
                else
                    time = length > 0.0 ? time % length : 0.0;
            }
            Apply();
        }

        private void Apply()
        {
            if (graph == null)
                return;
            var frame = default(FrameData);
            foreach (Span span in graph.ToArray())
            {
                bool inside = time >= span.start && time < span.end;
                PlayableBehaviour behaviour = span.playable.node.behaviour;
                if (inside)
                {
                    span.playable.node.time = time - span.start;
                    if (!span.active)
                    {
                        span.active = true;
                        behaviour.OnBehaviourPlay(span.playable, frame);
                    }
                    behaviour.PrepareFrame(span.playable, frame);
                    behaviour.ProcessFrame(span.playable, frame, GetGenericBinding(span.track));
                }
                else if (span.active)
                {
                    span.active = false;
                    behaviour.OnBehaviourPause(span.playable, frame);
                }
                if (graph == null)
                    return;
            }
        }
    }
}

// Stand-in for Unity's animation module (Animator, Animation, AnimationClip, StateMachineBehaviour, ...):
// parameters and current states are held and read back; state time runs with game time (or unscaled time);
// a controller's transitions enter its states, whose clips' events are sent as the frames pass; no pose is computed.
using System;
using System.Collections.Generic;
using UnityEngine.Animations;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        public AnimationClip() { name = string.Empty; }

        // Set by whoever builds the clip (the host); there are no curves to measure.
        public float length { get; internal set; } = 1f;
        public float frameRate { get; internal set; } = 60f;
        // Set by the host, in time order.
        internal AnimationEvent[] events = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public string stringParameter = string.Empty;
        public float floatParameter;
        // Set by the host: the message sent to the animator's GameObject when the clip passes this time.
        internal string functionName;
        internal float time;
    }

    public class RuntimeAnimatorController : Object
    {
        // Set by the host: a state's clip is the clip of its name; a state is entered when its
        // trigger is set or its bool changes to the value given.
        internal AnimationClip[] clips = new AnimationClip[0];
        internal (string parameter, bool value, string state)[] transitions = new (string, bool, string)[0];
        public AnimationClip[] animationClips { get { return (AnimationClip[])clips.Clone(); } }
    }

    public struct AnimatorStateInfo
    {
        internal int shortHash, fullHash;
        internal float time, stateLength, stateSpeed;

        public int shortNameHash { get { return shortHash; } }
        public int fullPathHash { get { return fullHash; } }
        public float normalizedTime { get { return stateLength > 0f ? time / stateLength : 0f; } }
        public float length { get { return stateLength; } }
        public float speed { get { return stateSpeed; } }

        // Accepts the state's short name or its full path ("Base Layer.Name").
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == shortHash || h == fullHash;
        }
    }

    public struct AnimatorTransitionInfo
    {
        // Transitions are instant here, so there is never one in progress.
        public bool IsName(string name) { return false; }
        public float duration { get { return 0f; } }
        public float normalizedTime { get { return 0f; } }
    }

    public class Animator : Behaviour
    {
        private enum ParamKind { Float, Int, Bool, Trigger }

        private struct Param
        {
            internal int hash;
            internal ParamKind kind;
            internal float f;
            internal int i;
            internal bool b;
        }

        private struct LayerState
        {
            internal string name;      // full path, e.g. "Base Layer.Idle"; empty when known only by hash
            internal int shortHash, fullHash;
            internal float time;       // seconds spent in the state up to 'stamp'
            internal float stamp;      // Now when 'time' was last brought up to date
            internal float sent;       // state time up to which its clip's events have been sent (-Infinity: none yet)
            internal float weight;
        }

        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;
        public bool keepAnimatorStateOnDisable;
        public Quaternion rootRotation = Quaternion.identity;
        // Nothing moves the root here.
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }

        private float playSpeed = 1f;
        private bool playbackStopped;
        private List<Param> parameters = new List<Param>();
        private List<LayerState> layers = new List<LayerState>();
        internal List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        // The enabled animators, which the engine steps each frame after Update.
        private static readonly List<Animator> enabledAnimators = new List<Animator>();

        private void OnEnable() { enabledAnimators.Add(this); }
        private void OnDisable() { enabledAnimators.Remove(this); }

        internal static void UpdateAll()
        {
            foreach (Animator a in enabledAnimators.ToArray()) if (a.isActiveAndEnabled) a.Update(0f);
        }

        private float Now { get { return updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }

        public static int StringToHash(string name)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty);
            return unchecked((int)Crc32.Compute(bytes, 0, bytes.Length));
        }

        public float speed
        {
            get { return playSpeed; }
            set { for (int l = 0; l < layers.Count; l++) layers[l] = Advance(layers[l], 0f); playSpeed = value; }
        }

        // The host attaches the controller's state machine behaviours here.
        internal void AddBehaviour(StateMachineBehaviour behaviour)
        {
            if (!behaviours.Contains(behaviour)) behaviours.Add(behaviour);
        }

        // ---- parameters ----
        private int Find(int hash) { return parameters.FindIndex(p => p.hash == hash); }

        private void Store(int hash, ParamKind kind, float f, int i, bool b)
        {
            var p = new Param { hash = hash, kind = kind, f = f, i = i, b = b };
            int idx = Find(hash);
            if (idx >= 0) parameters[idx] = p; else parameters.Add(p);
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Store(id, ParamKind.Float, value, 0, false); }
        // Damped: moves the value toward the target by deltaTime/dampTime of the remaining distance.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            float step = dampTime > 0f ? Mathf.Clamp01(deltaTime / dampTime) : 1f;
            SetFloat(name, current + (value - current) * step);
        }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { int i = Find(id); return i >= 0 ? parameters[i].f : 0f; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Store(id, ParamKind.Int, 0f, value, false); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int i = Find(id); return i >= 0 ? parameters[i].i : 0; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value)
        {
            bool changed = GetBool(id) != value;
            Store(id, ParamKind.Bool, 0f, 0, value);
            if (changed) Transit(id, value);
        }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { int i = Find(id); return i >= 0 && parameters[i].b; }

        // A trigger stays set until reset or used by a transition of the controller.
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Store(id, ParamKind.Trigger, 0f, 0, !Transit(id, true)); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Store(id, ParamKind.Trigger, 0f, 0, false); }

        // Enters, from the start, the first layer's state that the controller's transition on this value leads to.
        private bool Transit(int id, bool value)
        {
            if (runtimeAnimatorController == null) return false;
            foreach (var t in runtimeAnimatorController.transitions)
                if (StringToHash(t.parameter) == id && t.value == value) { Play(t.state, 0, 0f); return true; }
            return false;
        }

        // ---- states ----
        private LayerState Layer(int layer)
        {
            while (layers.Count <= layer) layers.Add(new LayerState { name = string.Empty, stamp = Now });
            return layers[layer];
        }

        private LayerState Advance(LayerState s, float extra)
        {
            float now = Now;
            if (isActiveAndEnabled && !playbackStopped) s.time += (now - s.stamp) * playSpeed;
            s.time += extra * playSpeed;
            s.stamp = now;
            return s;
        }

        private AnimationClip Clip(LayerState s)
        {
            string shortName = s.name.Substring(s.name.LastIndexOf('.') + 1);
            if (runtimeAnimatorController != null)
                foreach (AnimationClip c in runtimeAnimatorController.clips)
                    if (c != null && c.name == shortName) return c;
            return null;
        }

        private float StateLength(LayerState s)
        {
            AnimationClip c = Clip(s);
            return c != null ? c.length : 1f;
        }

        private AnimatorStateInfo Info(LayerState s)
        {
            return new AnimatorStateInfo { shortHash = s.shortHash, fullHash = s.fullHash, time = s.time, stateLength = StateLength(s), stateSpeed = playSpeed };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = Advance(Layer(layerIndex), 0f);
            layers[layerIndex] = s;
            return Info(s);
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

        // State changes are instant here.
        public bool IsInTransition(int layerIndex) { return false; }

        // The first layer's weight is fixed at 1, as in the engine.
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex == 0) return;
            LayerState s = Layer(layerIndex);
            s.weight = weight;
            layers[layerIndex] = s;
        }

        // stateName may be a short name or "Layer.State"; layer -1 means the first layer.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            string full = stateName.Contains(".") ? stateName : (l == 0 ? "Base Layer" : "Layer " + l) + "." + stateName;
            Enter(l, full, StringToHash(full.Substring(full.LastIndexOf('.') + 1)), StringToHash(full), normalizedTime);
        }

        // A state known only by its hash; hash 0 means the layer's current state.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            LayerState cur = Layer(l);
            if (stateNameHash == 0 || stateNameHash == cur.shortHash || stateNameHash == cur.fullHash)
                Enter(l, cur.name, cur.shortHash, cur.fullHash, normalizedTime);
            else
                Enter(l, string.Empty, stateNameHash, stateNameHash, normalizedTime);
        }

        private void Enter(int layer, string fullName, int shortHash, int fullHash, float normalizedTime)
        {
            LayerState old = Advance(Layer(layer), 0f);
            var s = new LayerState { name = fullName, shortHash = shortHash, fullHash = fullHash, stamp = Now, weight = old.weight };
            s.time = float.IsNegativeInfinity(normalizedTime) ? (old.fullHash == fullHash ? old.time : 0f) : normalizedTime * StateLength(s);
            s.sent = float.IsNegativeInfinity(normalizedTime) && old.fullHash == fullHash ? old.sent : s.time > 0f ? s.time : float.NegativeInfinity;
            playbackStopped = false;
            layers[layer] = s;
            if (old.fullHash == fullHash) return;
            foreach (StateMachineBehaviour b in behaviours.ToArray())
            {
                if (old.fullHash != 0)
                {
                    b.OnStateExit(this, Info(old), layer);
                    b.OnStateExit(this, Info(old), layer, default(AnimatorControllerPlayable));
                }
                b.OnStateEnter(this, Info(s), layer);
                b.OnStateEnter(this, Info(s), layer, default(AnimatorControllerPlayable));
            }
        }

        public void StopPlayback()
        {
            for (int l = 0; l < layers.Count; l++) layers[l] = Advance(layers[l], 0f);
            playbackStopped = true;
        }

        // Steps the animator by deltaTime on top of game time, sends the events of the state's clip
        // whose time has been passed, and runs the behaviours' OnStateUpdate.
        public void Update(float deltaTime)
        {
            for (int l = 0; l < layers.Count; l++)
            {
                layers[l] = Advance(layers[l], deltaTime);
                if (layers[l].fullHash == 0) continue;
                SendEvents(l);
                foreach (StateMachineBehaviour b in behaviours.ToArray())
                {
                    b.OnStateUpdate(this, Info(layers[l]), l);
                    b.OnStateUpdate(this, Info(layers[l]), l, default(AnimatorControllerPlayable));
                }
            }
        }

        // Sends to this GameObject each event of the layer's clip after the time last sent, up to and at
        // the state's time; an event that enters another state ends the sending of this clip's events.
        private void SendEvents(int layer)
        {
            LayerState s = layers[layer];
            AnimationClip clip = Clip(s);
            if (clip == null) return;
            float from = s.sent;
            s.sent = s.time;
            layers[layer] = s;
            foreach (AnimationEvent e in clip.events)
            {
                if (layers[layer].fullHash != s.fullHash || layers[layer].sent != s.sent) return;
                if (e.time > from && e.time <= s.time) gameObject.SendMessage(e.functionName);
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal string stateName;
        internal AnimationClip clip;
        internal bool playing;
        private float speedValue = 1f;
        private float baseTime;    // clip time at 'stamp'
        private float stamp;       // Time.time when baseTime was taken

        internal AnimationState(string name, AnimationClip clip)
        {
            stateName = name;
            this.clip = clip;
        }

        public string name { get { return stateName; } }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float time
        {
            get { return playing ? baseTime + (Time.time - stamp) * speedValue : baseTime; }
            set { baseTime = value; stamp = Time.time; }
        }

        public float speed
        {
            get { return speedValue; }
            set { time = time; speedValue = value; }
        }

        // Playing ends when the clip runs past either end; the state then rewinds, as the engine's "Once" mode does.
        internal bool IsRunning()
        {
            if (!playing) return false;
            float t = time;
            if (t < 0f || t > length) { baseTime = 0f; playing = false; }
            return playing;
        }

        internal void Start() { time = time; playing = true; }
        internal void Stop() { time = 0f; playing = false; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states) if (s.stateName == name) return s;
                if (clip != null && clip.name == name) { var s = new AnimationState(name, clip); states.Add(s); return s; }
                return null;
            }
        }

        // Adds a clip under a state name (the host uses this to give the component its clips).
        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.stateName == newName);
            states.Add(new AnimationState(newName, clip));
        }

        public bool isPlaying
        {
            get
            {
                bool any = false;
                foreach (AnimationState s in states) any |= s.IsRunning();
                return any;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.IsRunning();
        }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null) return false;
            foreach (AnimationState s in states) if (s != target && s.playing) s.Stop();
            target.Start();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) s.Stop();
        }
    }
}

namespace UnityEngine.Animations
{
    // Only appears as a parameter of StateMachineBehaviour callbacks.
    public struct AnimatorControllerPlayable
    {
    }
}

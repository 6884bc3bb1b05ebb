// Stand-in for the FMOD Studio C# API (namespace FMOD.Studio): event instances, event descriptions,
// buses, VCAs and the Studio system. No sound is produced; the state the game reads back is held:
// playback state, parameters, volume, pause, 3D attributes, properties, global parameters and the
// path <-> GUID table.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY,
        SCHEDULE_DELAY,
        SCHEDULE_LOOKAHEAD,
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
        COOLDOWN,
    }

    /// <summary>Shared Studio state: global parameters, known event paths, buses/VCAs and live instances.</summary>
    internal static class StudioState
    {
        public static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        public static readonly Dictionary<GUID, string> Paths = new Dictionary<GUID, string>();
        public static readonly Dictionary<string, MixerState> Mixers = new Dictionary<string, MixerState>();
        // Weak, so fire-and-forget one-shots that nobody holds can be collected.
        public static readonly List<WeakReference<InstanceState>> Live = new List<WeakReference<InstanceState>>();

        /// <summary>
        /// Any non-empty path gets a GUID here, even one no bank defines, and it is the MD5-based
        /// GUID rather than the one FMOD Studio assigns; FMOD returns ERR_EVENT_NOTFOUND for an
        /// unknown path.
        /// </summary>
        public static GUID LookupID(string path)
        {
            if (string.IsNullOrEmpty(path))
                return default;
            GUID id = GUID.FromPath(path);
            Paths[id] = path;
            return id;
        }

        public static MixerState Mixer(string path)
        {
            string key = path ?? "";
            if (!Mixers.TryGetValue(key, out MixerState m))
                Mixers[key] = m = new MixerState { path = key };
            return m;
        }

        public static void AddLive(InstanceState s)
        {
            Live.RemoveAll(w => !w.TryGetTarget(out InstanceState t) || t.destroyed);
            Live.Add(new WeakReference<InstanceState>(s));
        }
    }

    internal class InstanceState
    {
        public EventDescription description;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool released;
        public bool destroyed;
        public bool paused;
        public float volume = 1f;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public readonly Dictionary<EVENT_PROPERTY, float> properties = new Dictionary<EVENT_PROPERTY, float>();

        // A released instance is destroyed once it is stopped, as in FMOD.
        public void CheckDestroy()
        {
            if (released && state == PLAYBACK_STATE.STOPPED)
                destroyed = true;
        }
    }

    internal class MixerState
    {
        public string path;
        public float volume = 1f;
        public bool paused;
        public bool mute;
    }

    public struct EventDescription
    {
        internal GUID id;

        internal EventDescription(GUID id) { this.id = id; }

        public bool isValid() => !id.IsNull;

        public RESULT getID(out GUID id)
        {
            id = this.id;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // No bank data is loaded here, so every event has FMOD Studio's default spatializer range.
        public RESULT getMinMaxDistance(out float min, out float max)
        {
            if (!isValid())
            {
                min = max = 0f;
                return RESULT.ERR_INVALID_HANDLE;
            }
            min = 1f;
            max = 20f;
            return RESULT.OK;
        }

        // Whether an event ends by itself comes from bank data, which is not read here.
        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Internal here, though createInstance is public in FMOD.
        /// </summary>
        internal RESULT createInstance(out EventInstance instance)
        {
            if (!isValid())
            {
                instance = default;
                return RESULT.ERR_INVALID_HANDLE;
            }
            instance = new EventInstance(new InstanceState { description = this });
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal InstanceState s;

        internal EventInstance(InstanceState s) { this.s = s; }

        public bool isValid() => s != null && !s.destroyed;

        public void clearHandle() { s = null; }

        /// <summary>
        /// The state goes straight to PLAYING; FMOD reports STARTING until its next update, and
        /// restarts an instance that is already playing, which this stub does not.
        /// </summary>
        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (s.state == PLAYBACK_STATE.STOPPED)
                StudioState.AddLive(s);
            s.state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        // There is no fade-out to play, so both modes stop at once.
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.state = PLAYBACK_STATE.STOPPED;
            s.CheckDestroy();
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.released = true;
            s.CheckDestroy();
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? s.state : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = isValid() ? s.description : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Any name is stored here; FMOD returns ERR_EVENT_NOTFOUND for a parameter the event does
        /// not have, and ignoreseekspeed has no effect in this stub.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.parameters[name] = value;
            return RESULT.OK;
        }

        // The banks that define parameters are not read here, so a parameter not yet set reads 0.
        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out _);
        }

        /// <summary>
        /// finalvalue always equals value here; in FMOD it also carries automation and modulation.
        /// </summary>
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.parameters.TryGetValue(name, out value);
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = isValid() ? s.volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = isValid() && s.paused;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.properties[index] = value;
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal MixerState s;

        internal Bus(MixerState s) { this.s = s; }

        public bool isValid() => s != null;

        public RESULT setVolume(float volume)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = s != null ? s.volume : 0f;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.paused = paused;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.mute = mute;
            return RESULT.OK;
        }

        // Event routing comes from the banks, which are not read here; every event is known to
        // reach the master bus ("bus:/"), so only that bus stops events.
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.Equals(s.path, "bus:/", StringComparison.OrdinalIgnoreCase))
            {
                foreach (WeakReference<InstanceState> w in StudioState.Live.ToArray())
                    if (w.TryGetTarget(out InstanceState t) && !t.destroyed)
                        new EventInstance(t).stop(mode);
            }
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        internal MixerState s;

        internal VCA(MixerState s) { this.s = s; }

        public bool isValid() => s != null;

        public RESULT setVolume(float volume)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = s != null ? s.volume : 0f;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>Studio system handle: global parameters and path lookups.</summary>
    public struct System
    {
        /// <summary>
        /// Any name is stored, unlike FMOD, which returns ERR_EVENT_NOTFOUND for a global parameter
        /// no loaded bank defines.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            StudioState.GlobalParameters[name] = value;
            return RESULT.OK;
        }

        // A global parameter not yet set reads 0 (the banks that define them are not read here).
        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out _);
        }

        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            StudioState.GlobalParameters.TryGetValue(name, out value);
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT lookupID(string path, out GUID id)
        {
            id = StudioState.LookupID(path);
            return id.IsNull ? RESULT.ERR_EVENT_NOTFOUND : RESULT.OK;
        }

        /// <summary>
        /// Only paths passed earlier to lookupID are found; FMOD answers from the loaded strings
        /// bank.
        /// </summary>
        public RESULT lookupPath(GUID id, out string path)
        {
            return StudioState.Paths.TryGetValue(id, out path) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}

// Stand-in for FMOD for Unity (namespace FMODUnity): RuntimeManager, EventReference, StudioEventEmitter,
// RuntimeUtils, the EventRef/ParamRef attributes, loader events and BankLoadException. Sound output is
// a device and is not rebuilt: "loading" a bank records it (reference counted), events hold their
// state in FMOD.Studio handles.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace FMODUnity
{
    public enum LoaderGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        ObjectEnable,
        ObjectDisable,
    }

    public class BankLoadException : Exception
    {
        public string Path;
        public RESULT Result;

        public BankLoadException(string path, RESULT result)
            : base($"[FMOD] Could not load bank '{path}' : {result}")
        {
            Path = path;
            Result = result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
        public string MigrateTo;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : Attribute
    {
    }

    [Serializable]
    public struct EventReference : IEquatable<EventReference>
    {
        public FMOD.GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        // An event is identified by its GUID.
        public bool Equals(EventReference other) => Guid == other.Guid;
        public override bool Equals(object obj) => obj is EventReference other && Equals(other);
        public override int GetHashCode() => Guid.GetHashCode();
        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public class RuntimeManager : MonoBehaviour
    {
        // Bank name -> reference count.
        private static readonly Dictionary<string, int> loadedBanks = new Dictionary<string, int>();
        // The game's master bank (FMODExtensions.MASTER_BANK_NAME).
        private static readonly string[] masterBankNames = { "Master Bank" };

        // The Studio system needs no device here, so it is always up.
        public static bool IsInitialized => true;

        public static FMOD.Studio.System StudioSystem => default;

        public static FMOD.System CoreSystem => default;

        /// <summary>
        /// A path starting with a brace is not parsed as a GUID string here, and an unknown path
        /// throws nothing; FMOD for Unity does both, throwing EventNotFoundException for an unknown
        /// path.
        /// </summary>
        public static FMOD.GUID PathToGUID(string path)
        {
            StudioSystem.lookupID(path, out FMOD.GUID id);
            return id;
        }

        public static EventReference PathToEventReference(string path)
        {
            return new EventReference { Guid = PathToGUID(path), Path = path };
        }

        /// <summary>
        /// Any GUID, null included, gives a description here; FMOD for Unity throws
        /// EventNotFoundException for one no bank defines.
        /// </summary>
        internal static EventDescription GetEventDescription(FMOD.GUID guid) => new EventDescription(guid);

        // A null GUID names no event: the handle returned is not valid.
        public static EventInstance CreateInstance(FMOD.GUID guid)
        {
            GetEventDescription(guid).createInstance(out EventInstance instance);
            return instance;
        }

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Guid);

        public static EventInstance CreateInstance(string path) => CreateInstance(PathToGUID(path));

        public static void PlayOneShot(FMOD.GUID guid, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(guid);
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) => PlayOneShot(eventReference.Guid, position);

        public static void PlayOneShot(string path, Vector3 position = default) => PlayOneShot(PathToGUID(path), position);

        public static void PlayOneShotAttached(FMOD.GUID guid, GameObject gameObject)
        {
            EventInstance instance = CreateInstance(guid);
            AttachInstanceToGameObject(instance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
            instance.start();
            instance.release();
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject) => PlayOneShotAttached(eventReference.Guid, gameObject);

        public static void PlayOneShotAttached(string path, GameObject gameObject) => PlayOneShotAttached(PathToGUID(path), gameObject);

        // Places the instance at the transform. Nothing here reads event positions back, so the
        // instance is not re-placed every frame as the real plug-in does.
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody = null)
        {
            if (transform != null)
                instance.set3DAttributes(transform.To3DAttributes(rigidBody));
        }

        /// <summary>
        /// Any path, null included, gives a valid bus or VCA here; FMOD for Unity throws
        /// BusNotFoundException or VCANotFoundException for one the banks do not define.
        /// </summary>
        public static Bus GetBus(string path) => new Bus(StudioState.Mixer(path));

        public static VCA GetVCA(string path) => new VCA(StudioState.Mixer(path));

        // There are no bank files here: loading records the bank under its Addressables GUID,
        // counting references as FMOD does.
        public static void LoadBank(AssetReference assetReference, bool loadSamples = false)
        {
            string name = assetReference?.AssetGUID;
            if (string.IsNullOrEmpty(name))
                throw new BankLoadException(name ?? "", RESULT.ERR_FILE_NOTFOUND);
            loadedBanks.TryGetValue(name, out int count);
            loadedBanks[name] = count + 1;
        }

        public static void UnloadBank(AssetReference assetReference)
        {
            string name = assetReference?.AssetGUID;
            if (name == null || !loadedBanks.TryGetValue(name, out int count))
                return;
            if (count > 1)
                loadedBanks[name] = count - 1;
            else
                loadedBanks.Remove(name);
        }

        public static bool HasBankLoaded(string bankName) => bankName != null && loadedBanks.ContainsKey(bankName);

        // Loading completes within LoadBank, so every requested bank is loaded.
        public static bool HaveAllBanksLoaded => true;

        public static bool HaveMasterBanksLoaded => Array.TrueForAll(masterBankNames, HasBankLoaded);

        // Sample data loads with the bank, so none is ever pending.
        public static bool AnySampleDataLoading() => false;

        /// <summary>
        /// Returns at once; FMOD for Unity blocks here until sample data has loaded.
        /// </summary>
        public static void WaitForAllSampleLoading()
        {
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = Vector3.forward.ToFMODVector(),
            up = Vector3.up.ToFMODVector(),
        };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
        };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform, Rigidbody rigidbody)
        {
            ATTRIBUTES_3D attributes = transform.To3DAttributes();
            if (rigidbody != null)
                attributes.velocity = rigidbody.velocity.ToFMODVector();
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(this GameObject go) => go.transform.To3DAttributes();

        // Native library load order matters only for the real plug-in.
        public static void EnforceLibraryOrder()
        {
        }

        public static void DebugLogException(Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public string Event = "";
        public bool AllowFadeout = true;

        private EventInstance instance;
        private EventDescription eventDescription;

        public EventInstance EventInstance => instance;
        public EventDescription EventDescription => eventDescription;

        public void Lookup()
        {
            eventDescription = RuntimeManager.GetEventDescription(EventReference.Guid);
        }

        public void Play()
        {
            if (EventReference.IsNull)
                return;
            if (!eventDescription.isValid() || eventDescription.id != EventReference.Guid)
                Lookup();
            if (!instance.isValid())
                eventDescription.createInstance(out instance);
            RuntimeManager.AttachInstanceToGameObject(instance, transform, GetComponent<Rigidbody>());
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid())
                return;
            instance.stop(AllowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
            instance.release();
            instance.clearHandle();
        }

        public bool IsPlaying()
        {
            if (!instance.isValid())
                return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        private void OnDestroy()
        {
            if (instance.isValid())
            {
                instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                instance.release();
            }
        }
    }

    /// <summary>The game's addition to FMOD's timeline playable: the event instance it is playing.</summary>
    public class FMODEventPlayableBehavior
    {
        public static EventInstance ActiveEventInstance;
    }
}

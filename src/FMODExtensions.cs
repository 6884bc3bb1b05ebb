/*
 * Static FMOD helpers used across the audio code. CreateAndStartAudioInstance adds each instance
 * it makes to AudioInstances, and ReleaseAudio or ReleaseAllAudio stop, release and remove them.
 * The bank checks try a bank name, then an asset GUID from FMODAddressableBankLoader, then a fixed
 * GUID string, and stop at the first that reports loaded. The rest converts between paths and
 * GUIDs, swaps a StudioEventEmitter's event, and plays oneshots at a given volume and position.
 */
using FMOD;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public static class FMODExtensions
{
    /// <summary>
    /// Only CreateAndStartAudioInstance adds to this list and only ReleaseAudio removes from it. An
    /// instance that finishes on its own stays listed until it is released here.
    /// </summary>
    public static List<FMOD.Studio.EventInstance> AudioInstances = new List<FMOD.Studio.EventInstance>();

    private const string MASTER_BANK_NAME    = "Master Bank";
    private const string MASTER_BANK_GUID    = "937c21cfd7f3be8419175ee69cfb6c6a";
    private const string FOLEY_BANK_NAME     = "Foley";
    private const string FOLEY_BANK_GUID     = "ac59d46ac710a8348823b5b8b4d06d57";

    /// <summary>
    /// Creates and starts an FMOD Studio event instance, and returns a reference.
    /// </summary>
    /// <param name="eventKey">Path of the event to create.</param>
    /// <param name="attachToGameObject">Should we attach the instance to the game object?</param>
    /// <param name="transform">Transform to attach event to.</param>
    /// <param name="rigidbody">Rigidbody to attach event to.</param>
    /// <returns><c slEventInstance>EventInstance</c> reference of the created instance.</returns>
    public static FMOD.Studio.EventInstance CreateAndStartAudioInstance(string eventKey, bool attachToGameObject = false, Transform transform = null, Rigidbody rigidbody = null)
    {
        FMOD.Studio.EventInstance instance = RuntimeManager.CreateInstance(eventKey);
        instance.start();
        // The instance is released right after start, so FMOD frees it once playback ends.
        // Attaching happens after start.
        instance.release();

        if (attachToGameObject)
        {
            RuntimeManager.AttachInstanceToGameObject(instance, transform, rigidbody);
        }

        AudioInstances.Add(instance);

        return instance;
    }

    public static bool HasMasterBankLoaded()
    {
        var hasLoaded = RuntimeManager.HasBankLoaded(MASTER_BANK_NAME);
        // Each fallback runs only when the previous lookup failed. Reaching the second lookup
        // requires FMODAddressableBankLoader.Instance and its MasterBank to be set.
        if (!hasLoaded)
        {
            hasLoaded = RuntimeManager.HasBankLoaded(FMODAddressableBankLoader.Instance.MasterBank.AssetGUID.ToString());
        }
        if (!hasLoaded)
        {
            hasLoaded = RuntimeManager.HasBankLoaded(MASTER_BANK_GUID);
        }
        return hasLoaded;
    }

    public static bool HasFoleyBankLoaded()
    {
        var hasLoaded = RuntimeManager.HasBankLoaded(FOLEY_BANK_NAME);
        if (!hasLoaded)
        {
            // Reads the entry at index 1 of the loader's Banks, so that list needs at least two
            // entries whenever the name lookup fails.
            hasLoaded = RuntimeManager.HasBankLoaded(FMODAddressableBankLoader.Instance.Banks[1].AssetGUID.ToString());
        }
        if (!hasLoaded)
        {
            hasLoaded = RuntimeManager.HasBankLoaded(FOLEY_BANK_GUID);
        }
        return hasLoaded;
    }

    public static string GUIDToPath(this GUID guid)
    {
        // The RESULT of lookupPath is discarded, so a failed lookup is not reported to the caller.
        RuntimeManager.StudioSystem.lookupPath(guid, out var path);
        return path;
    }

    public static GUID PathToGUID(this string path)
    {
        // As above, a failed lookupID returns whatever id holds and does not report the error.
        RuntimeManager.StudioSystem.lookupID(path, out var id);
        return id;
    }

    public static void ChangeEvent(this StudioEventEmitter emitter, string eventPath)
    {
        // Get ID from string as failsafe
        GUID guid = PathToGUID(eventPath);

        // Only Guid is set on the new EventReference.
        emitter.EventReference = new EventReference() { Guid = guid };

        // Stop current event
        emitter.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        // The new event is not started here, so the caller has to call Play on the emitter
        // afterwards.
        emitter.EventInstance.release();
        emitter.EventInstance.clearHandle();

        // Refresh the cached event description for the new event
        emitter.Lookup();
    }

    public static RESULT[] ReleaseAudio(this FMOD.Studio.EventInstance instance, FMOD.Studio.STOP_MODE stopMode = FMOD.Studio.STOP_MODE.ALLOWFADEOUT)
    {
        // Removal from the list happens before the validity check, so even a dead handle stops
        // being tracked.
        if (AudioInstances.Contains(instance))
        {
            AudioInstances.Remove(instance);
        }

        // Slot 0 holds the result of stop and slot 1 the result of release. Both stay
        // ERR_UNINITIALIZED when the handle was already invalid and nothing was attempted.
        RESULT[] r = { RESULT.ERR_UNINITIALIZED, RESULT.ERR_UNINITIALIZED };

        if (instance.isValid())
        {
            r[0] = instance.stop(stopMode);
            r[1] = instance.release();
            instance.clearHandle();
        }

        return r;
    }

    public static void ReleaseAllAudio()
    {
        // Iterates over a copy because ReleaseAudio removes entries from AudioInstances, and
        // changing a List during foreach throws InvalidOperationException.
        foreach (var instance in AudioInstances.ToArray())
        {
            ReleaseAudio(instance);
        }
    }

    public static void PlayOneShot(string path, float volume, Vector3 position = default)
    {
        // Uses RuntimeManager.PathToGUID, not the string extension above. An invalid instance
        // plays nothing and reports nothing.
        var eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(path));

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
        }
    }

    public static void PlayOneShot(FMOD.GUID guid, float volume, Vector3 position = default)
    {
        var eventInstance = RuntimeManager.CreateInstance(guid);

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
        }
    }

    public static void PlayOneShot(FMODUnity.EventReference eventReference, float volume, Vector3 position = default)
    {
        var eventInstance = RuntimeManager.CreateInstance(eventReference);

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
        }
    }

    public static void PlayOneShot(this RuntimeManager manager, string path, float volume, Vector3 position = default)
    {
        // An extension method can be called on a null reference, so this check does run. Apart
        // from this check manager is unused, and the static RuntimeManager calls do the work.
        if (manager == null)
        {
            UnityEngine.Debug.LogError("PlayOneShot was called while RuntimeManager is null.");
            return;
        }

        FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(path));

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
        }
    }

    /// <summary>
    /// Same as the overload above, except that the event's volume is left unchanged.
    /// </summary>
    public static void PlayOneShot(this RuntimeManager manager, string path, Vector3 position = default)
    {
        if (manager == null)
        {
            UnityEngine.Debug.LogError("PlayOneShot was called while RuntimeManager is null.");
            return;
        }

        FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(path));

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.start();
            eventInstance.release();
        }
    }
}

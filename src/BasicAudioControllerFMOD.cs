/*
 * Base component with fire-and-forget FMOD playback through RuntimeManager, offering most helpers
 * in a string-path form and an EventReference form. The instanced helpers create an instance,
 * configure it, start it and then release it, so FMOD frees it once playback ends. CreateInstance
 * instead returns the released handle, so callers can still control the sound until it stops,
 * after which the handle becomes invalid.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Name and value pair that is applied to an instance with setParameterByName before the instance
/// starts.
/// </summary>
public class Param
{
    public string name;
    public float value;
}

public class BasicAudioControllerFMOD : MonoBehaviour
{
    internal void PlayOneshot(string fmodEvent, Vector3 position)
    {
        RuntimeManager.PlayOneShot(fmodEvent, position);
    }

    internal void PlayOneshot(EventReference eventReference, Vector3 position)
    {
        RuntimeManager.PlayOneShot(eventReference, position);
    }

    /// <summary>
    /// If instance creation fails, nothing plays and no error is raised. The position defaults to
    /// Vector3.zero, which is the world origin.
    /// </summary>
    public void PlayOneshot(EventReference eventReference, float volume, Vector3 position = default)
    {
        var eventInstance = RuntimeManager.CreateInstance(eventReference);

        if (eventInstance.isValid())
        {
            // Attributes and volume are set before start, so the sound begins at the right place
            // and level.
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
            eventInstance.clearHandle();
        }
    }

    public void PlayOneshot(string fmodEvent, float volume, Vector3 position = default)
    {
        var eventInstance = RuntimeManager.CreateInstance(fmodEvent);

        if (eventInstance.isValid())
        {
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
            eventInstance.clearHandle();
        }
    }

    internal void PlayOneshotAttached(string fmodEvent, GameObject obj)
    {
        RuntimeManager.PlayOneShotAttached(fmodEvent, obj);
    }

    internal void PlayOneshotAttached(EventReference eventReference, GameObject obj)
    {
        RuntimeManager.PlayOneShotAttached(eventReference, obj);
    }

    /// <summary>
    /// Attaching to transform and body lets FMOD keep the position updated. Parameters are applied
    /// before start, and a null array is allowed.
    /// </summary>
    internal void PlayOneshotInstanced(string path, Transform transform = null, Rigidbody body = null, params Param[] parameters)
    {
        var eventInstance = RuntimeManager.CreateInstance(path);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, transform, body);

        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                // The third argument is ignoreSeekSpeed, and false lets the parameter's seek speed
                // apply.
                eventInstance.setParameterByName(parameter.name, parameter.value, false);
            }
        }

        eventInstance.start();
        eventInstance.release();
        eventInstance.clearHandle();
    }

    internal void PlayOneshotInstanced(EventReference eventReference, Transform transform = null, Rigidbody body = null, params Param[] parameters)
    {
        var eventInstance = RuntimeManager.CreateInstance(eventReference);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, transform, body);

        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                eventInstance.setParameterByName(parameter.name, parameter.value, false);
            }
        }

        eventInstance.start();
        eventInstance.release();
        eventInstance.clearHandle();
    }

    /// <summary>
    /// Returns the started and released handle without clearing it. Once the event stops, FMOD
    /// frees it and isValid turns false, which CatAudioController checks before it reuses the
    /// handle.
    /// </summary>
    internal EventInstance CreateInstance(string path, Transform transform = null, Rigidbody body = null)
    {
        var eventInstance = RuntimeManager.CreateInstance(path);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, transform, body);
        eventInstance.start();
        eventInstance.release();
        return eventInstance;
    }

    internal EventInstance CreateInstance(EventReference eventReference, Transform transform = null, Rigidbody body = null)
    {
        var eventInstance = RuntimeManager.CreateInstance(eventReference);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, transform, body);
        eventInstance.start();
        eventInstance.release();
        return eventInstance;
    }
}

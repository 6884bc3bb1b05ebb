/*
 * Plays one ambience event for the object's whole enabled lifetime. It starts the event with its
 * parameter at the inside value. SetInterior switches the parameter between 1 (inside) and 0
 * (outside). It also copies the choice into the static AudioControllerFMOD.IsInside, which
 * RadioEmitter.Volume reads.
 */
using FMODUnity;
using UnityEngine;


public class InteriorAmbienceControllerFMOD : MonoBehaviour
{
    public EventReference AmbienceEventReference;

    private FMOD.Studio.EventInstance ambienceControlInstance;

    public string ParameterName;

    public const float VALUE_INSIDE = 1f;
    public const float VALUE_OUTSIDE = 0f;

    public bool Debugging;

    private void OnEnable()
    {
        ambienceControlInstance = RuntimeManager.CreateInstance(AmbienceEventReference);
        ambienceControlInstance.start();
        // Releasing right after start lets FMOD free the instance once it stops, and the handle
        // stays usable for parameter changes while it plays.
        ambienceControlInstance.release();

        ambienceControlInstance.setParameterByName(ParameterName, VALUE_INSIDE);

        // The value is read back only for the debug log.
        ambienceControlInstance.getParameterByName(ParameterName, out float value);
        if (Debugging)
        {
            Debug.Log($"Parameter: {ParameterName} was set to {value} for event {FMODExtensions.GUIDToPath(AmbienceEventReference.Guid)}");
        }
    }

    private void OnDisable()
    {
        // The handle can already be invalid if FMOD freed the released instance, so stop and
        // release run only on a live handle.
        if (ambienceControlInstance.isValid())
        {
            ambienceControlInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            ambienceControlInstance.release();
        }

        // Clearing the handle makes later isValid checks return false, including a repeated
        // disable.
        ambienceControlInstance.clearHandle();
    }

    public void SetInterior(bool isInsideInterior)
    {
        ambienceControlInstance.setParameterByName(ParameterName, isInsideInterior ? VALUE_INSIDE : VALUE_OUTSIDE);

        ambienceControlInstance.getParameterByName(ParameterName, out float value);

        // Updated even if setting the parameter failed, so other code follows the requested state.
        AudioControllerFMOD.IsInside = isInsideInterior;
        if (Debugging)
        {
            Debug.Log($"Parameter: {ParameterName} was set to {value} for event {FMODExtensions.GUIDToPath(AmbienceEventReference.Guid)}");
        }
    }
}

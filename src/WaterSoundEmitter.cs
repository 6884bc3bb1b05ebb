/*
 * Plays a water ambience event at this GameObject while it is enabled. The event follows the
 * object's position every frame and raises a dialogue_ambience parameter during an active dialogue
 * conversation. Disabling fades the event out and frees it.
 */
using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class WaterSoundEmitter : MonoBehaviour
{
    private void OnEnable()
    {
        waterAmbienceInstance = RuntimeManager.CreateInstance(WaterAmbienceEventReference);
        waterAmbienceInstance.start();
    }

    private void OnDisable()
    {
        // Stop and release failures are logged with their FMOD result rather than thrown. The
        // handle is then cleared, so Update's validity check skips it until the next OnEnable.
        if (waterAmbienceInstance.isValid())
        {
            var result = waterAmbienceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"WaterSoundEmitter {nameof(waterAmbienceInstance)} failed stop with result: {result}", gameObject);
            }
            var release = waterAmbienceInstance.release();
            if (release != FMOD.RESULT.OK)
            {
                Debug.LogError($"WaterSoundEmitter {nameof(waterAmbienceInstance)} failed release with result: {release}", gameObject);
            }
        }
        waterAmbienceInstance.clearHandle();
    }

    private void Update()
    {
        if (waterAmbienceInstance.isValid())
        {
            waterAmbienceInstance.set3DAttributes(gameObject.To3DAttributes());
            // The parameter is 1 during any active conversation and 0 otherwise.
            waterAmbienceInstance.setParameterByName(PARAM_DIALOGUE_AMBIENCE, DialogueManager.IsConversationActive ? 1f : 0f);
        }
    }

    public EventReference WaterAmbienceEventReference;
    EventInstance waterAmbienceInstance;
    const string PARAM_DIALOGUE_AMBIENCE = "dialogue_ambience";
}

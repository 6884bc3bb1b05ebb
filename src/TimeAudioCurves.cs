/*
 * Drives FMOD event parameters from the in-game clock. When the component is enabled, each
 * configured entry gets its own event instance. Every frame, each entry's curve is sampled at the
 * current hour and the result is written to its named parameter. On disable the instances are
 * stopped with fade-out. Each entry holds both its settings and its live instance, so OnEnable
 * must run before Update writes to them.
 */
using FMODUnity;
using UnityEngine;

public class TimeAudioCurves : MonoBehaviour
{
    [System.Serializable]
    public class FMODTimeOfDayCurve
    {
        [Tooltip("Purely used to identify the curve")]
        public string name = "Untitled";
        [FMODUnity.EventRef]
        public string audioEvent;
        /// <summary>
        /// The default curve is a constant 0 from hour 0 to 24, so an unedited entry keeps its
        /// parameter at 0.
        /// </summary>
        [Space]
        [Tooltip("Curve representing the current time of day in 24h format")]
        public AnimationCurve curve = AnimationCurve.Constant(0, 24, 0);
        [Tooltip("Parameter value the curve applies to")]
        public string parameterName;
        [Range(0, 1f)]
        [Tooltip("For debug purposes, the current evaulated value from the curve")]
        public float value;

        public FMOD.Studio.EventInstance eventInstance;
    }

    public FMODTimeOfDayCurve[] parameterCurves;

    private void OnEnable()
    {
        for (int i = 0; i < parameterCurves.Length; i++)
        {
            // Only a null event reference is caught here; a skipped entry keeps a default instance
            // handle.
            if (parameterCurves[i].audioEvent == null)
            {
                Debug.LogError($"Time of day audio curve <i>{parameterCurves[i].name}</i> has no FMOD event assigned!");
                continue;
            }

            parameterCurves[i].eventInstance = RuntimeManager.CreateInstance(parameterCurves[i].audioEvent);
            parameterCurves[i].eventInstance.setParameterByName(parameterCurves[i].parameterName, 0f);
            parameterCurves[i].eventInstance.start();
            // Releasing right after start lets FMOD free the instance once it stops, while the
            // stored handle still accepts parameter changes as it plays.
            parameterCurves[i].eventInstance.release();
        }
    }

    private void Update()
    {
        if (!Atmos.TimeController.Instance) { return; }

        for (int i = 0; i < parameterCurves.Length; i++)
        {
            // DayTimeline is multiplied by 24 to give hours, so a value of 0.5 samples the curve
            // at hour 12.
            parameterCurves[i].value = parameterCurves[i].curve.Evaluate(Atmos.TimeController.Instance.DayTimeline * 24f);
            parameterCurves[i].eventInstance.setParameterByName(parameterCurves[i].parameterName, parameterCurves[i].value);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < parameterCurves.Length; i++)
        {
            parameterCurves[i].eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            parameterCurves[i].eventInstance.ReleaseAudio(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
}

/*
 * Each frame, sets a global shader hue shift between minHueShift and 1, driven by shiftProgress.
 */
using System;
using UnityEngine;
using Lanmevia;

[ExecuteInEditMode]
public class VegetationHueController : MonoBehaviour
{
    [Range(0,1)]
    public float shiftProgress;
    public bool overrided = false;
    int GlobalHueShiftID = Shader.PropertyToID("GlobalHueShift");

    public float minHueShift = 0.15f;
    
    void Update()
    {
        if(Singleton<TimeManager>.HasInstance && Application.isPlaying && !overrided)
        {
            // Example: day 3 gives 0.2 and day 15 gives 1; later days still yield 1, because Lerp
            // clamps its t. When overrided is set, the inspector value is kept.
            shiftProgress = Singleton<TimeManager>.Instance.Timer.GameTime.Day / 15f;
        }
        Shader.SetGlobalFloat(GlobalHueShiftID, Mathf.Lerp(minHueShift, 1f, shiftProgress));
    }
}

/*
 * A volume override that holds range multipliers clamped to 0..1 and a shadow range vector
 * defaulting to 50..400. isActive reports true whatever the parameter values are.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;


[Serializable]
[VolumeComponentMenu("Graphics Overrides")]
public class GraphicsScaler : VolumeComponent
{
    public bool isActive(){
        return true;
    }
    
    public ClampedFloatParameter shadowRangeMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
    public Vector2Parameter minMaxShadowRange = new Vector2Parameter(new Vector2(50f, 400f));
    
    public ClampedFloatParameter billboardRangeMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
    public ClampedFloatParameter treeRangeMultiplier = new ClampedFloatParameter(1f, 0f, 1f);

    public ClampedFloatParameter plantRangeMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
}

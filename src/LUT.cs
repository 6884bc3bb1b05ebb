/*
 * Post-processing settings for a LUT effect that LUTRenderer applies after the stack. It reports
 * itself active only when it is enabled, intensity is non-zero and a texture is assigned.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;



[System.Serializable]
[PostProcess(typeof(LUTRenderer), PostProcessEvent.AfterStack, "Atmos/LUT", true)]
public sealed class LUT : PostProcessEffectSettings
{
    [Range(0, 1)]
    public FloatParameter intensity = new FloatParameter { value = 1 };
    public TextureParameter texture = new TextureParameter { value = null };

    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        if (enabled.value)
        {
            if (intensity == 0) return false;
            if (!texture.value) return false;
            return true;
        }

        return false;
    }
}

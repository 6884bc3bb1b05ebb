/*
 * Applies the render texture stored in the static LUT field as a full-intensity lookup-table
 * effect, through a temporary global post-processing volume created on enable and destroyed on
 * disable. Update copies the field into the effect every frame, so other code can swap the LUT at
 * any time.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Atmos
{
    [ExecuteInEditMode]
    public class ColorGradingController : MonoBehaviour
    {
        public static RenderTexture LUT;

        LUT lutEffect;

        /// <summary>
        /// Read only when the volume is created, so a change made while enabled applies after the
        /// next re-enable.
        /// </summary>
        public float priority = 999;

        PostProcessVolume volume;

        void OnEnable()
        {
            if(!lutEffect)
            {
                lutEffect = ScriptableObject.CreateInstance<LUT>();
                lutEffect.SetAllOverridesTo(true, true);
                lutEffect.enabled.value = true;
                lutEffect.intensity.value = 1;
            }

            if(!volume)
            {
                volume = PostProcessManager.instance.QuickVolume(AtmosSettings.Current.postProcessingLayer, priority, lutEffect);
            }
        }

        void Update()
        {
            if(LUT)
            {
                lutEffect.texture.value = LUT;
            }
            else
            {
                lutEffect.texture.value = null;
            }
        }

        void OnDisable()
        {
            if(volume)
            {
                RuntimeUtilities.DestroyVolume(volume, true, false);
            }
        }
    }
}

/*
 * Sets each conditional light's shadow type, shadow resolution and render mode from the graphics
 * manager's current profile. Per-component force flags override the profile.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Atmos
{
    public partial class ControllableLight
    {
        /// <summary>
        /// Applies the graphics profile's shadow settings to each light, unless the light forces
        /// its own.
        /// </summary>
        public void SetQuality()
        {
            // With no lights or no graphics manager, nothing changes, and every light keeps the
            // settings it already had.
            if (lights == null || !GraphicsManager.HasInstance)
                return;

            GraphicsProfile profile = GraphicsManager.Instance.CurrentProfile;
            foreach (ConditionalLight conditional in lights)
            {
                Light light = conditional.light;
                if (light == null)
                    continue;

                // forceShadowsOn beats forceShadowsOff. With neither flag set, shadows are on only
                // at High light quality or above. They are Soft when allowSoftShadows is set, else
                // Hard.
                bool shadows = forceShadowsOn || (!forceShadowsOff && profile.lightQuality >= GraphicsProfile.Quality4Steps.High);
                light.shadows = !shadows ? LightShadows.None : allowSoftShadows ? LightShadows.Soft : LightShadows.Hard;
                // The profile's shadowQuality is converted by its integer value, so its enum
                // values must line up with LightShadowResolution's.
                light.shadowResolution = forceResolution ? overrideShadowResolution : (LightShadowResolution)(int)profile.shadowQuality;
                light.renderMode = forcePerVertex ? LightRenderMode.ForceVertex : LightRenderMode.Auto;
            }
        }
    }
}

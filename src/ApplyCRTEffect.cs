/*
 * Gives the attached camera a vignette-based CRT look. Center and the four settings fields are
 * copied into BlitMaterial's _Vignette_Center and _Vignette_Settings before each blit, so any
 * change to them shows on the next rendered frame. TriggerTvTurnOff starts a coroutine that
 * animates those fields into a switch-off.
 */
using Lanmevia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ApplyCRTEffect : MonoBehaviour
{
    public Material BlitMaterial;

    public Vector2 Center = new Vector2(0.33f, 0.5f);
    public float Intensity;
    public float Smoothness = 8;
    public float Roundness = 1;
    public float Rounded = 0.5f;

    public void SetupMaterial()
    {
        BlitMaterial.SetVector("_Vignette_Center", Center);
        BlitMaterial.SetVector("_Vignette_Settings", new Vector4(Intensity, Smoothness, Roundness, Rounded));
    }

    public void TriggerTvTurnOff(float duration)
    {
        StartCoroutine(TvOffAnimation(duration));
    }

    IEnumerator TvOffAnimation(float duration)
    {
        Center = new Vector2(0.33f, 0.5f);
        float time = 0;
        while (time < duration)
        {
            // Intensity rises from 0 toward 1000 over the whole duration. Rounded runs from 0.5 to
            // -1.5 within the first 80% of it: with duration 1, at time 0.4 Rounded's eased
            // progress is 0.5.
            Intensity = EasingFunctions.Ease(0, 1000, time / duration, EasingFunctions.EaseFunction.EaseOutQuint);

            Rounded = EasingFunctions.Ease(0.5f, -1.5f, Mathf.Clamp01(time / (duration * 0.8f)), EasingFunctions.EaseFunction.EaseInExpo);
            time += Time.deltaTime;
            yield return null;
        }
        // Final values are set after the loop because the last frame's time/duration stays below
        // 1. Center moves to (0,1), and Rounded goes back to its resting 0.5.
        Intensity = 1000;
        Rounded = 0.5f;
        Center = Vector3.up;
    }

    // Custom Blit
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!BlitMaterial)
            return;

        BlitMaterial.SetVector("_Vignette_Center", Center);
        BlitMaterial.SetVector("_Vignette_Settings", new Vector4(Intensity, Smoothness, Roundness, Rounded));

        Graphics.Blit(source, destination, BlitMaterial);
    }
}

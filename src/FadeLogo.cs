/*
 * Plays a logo fade on the startup screen only once, and only after the splash has been shown. It
 * fades Image in, holds it for TimeVisible seconds, fades it out and hides it. The shared
 * StartupScreen flags keep later enables from replaying it.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeLogo : MonoBehaviour
{
    public Image Image;
    public float TimeVisible = 5;
    public float DurationFadeIn = 1;
    public float DurationFadeOut = 1;

    private void OnEnable()
    {
        if (!StartupScreen.HasShownLogos && StartupScreen.HasShownSplash)
        {
            StartCoroutine(ShowLogo());
            StartupScreen.HasShownLogos = true;
        }
        else
        {
            if(Image != null)
                Image.gameObject.SetActive(false);
        }
        
    }

    IEnumerator ShowLogo()
    {
        var visible = Color.white;
        var clear = new Color(visible.r, visible.g, visible.b, 0);
        Image.color = clear;
        Image.gameObject.SetActive(false);
        yield return null;
        Image.gameObject.SetActive(true);
        yield return null;
        var i = 0.0f;
        // Rate is progress per second. With DurationFadeIn 1 at 60 fps, i grows by about 0.0167 a
        // frame and passes 1 after about 60 frames. Lerp clamps i, so any overshoot just leaves
        // the image fully opaque.
        var rateFadeIn = 1.0f / DurationFadeIn;
        while (i <= 1.0f)
        {
            i += Time.deltaTime * rateFadeIn;
            Image.color = Color.Lerp(clear, visible, i);
            yield return null;
        }

        yield return Lanmevia.Yielders.Get(TimeVisible);

        var rateFadeOut = 1.0f / DurationFadeOut;
        var j = 0.0f;
        while (j <= 1.0f)
        {
            j += Time.deltaTime * rateFadeOut;
            Image.color = Color.Lerp(visible, clear, j);
            yield return null;
        }
        yield return null;
        Image.gameObject.SetActive(false);
    }
}

/*
 * Plays the startup sequence and then loads the main menu. Once FMOD has loaded all banks and no
 * sample data is loading, it slides in the logo, spins its dot into place with sounds, and fades
 * both out. It then fades each custom splash screen in and out in turn before loading
 * MainMenuScene. Each stage is a coroutine awaited by UpdateSplashScreens, so no two stages
 * overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Lanmevia;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartupScreen : MonoBehaviour
{
    /// <summary>
    /// Timing for one splash image: it moves from its placed local position to the origin and tints
    /// to targetColor over durationIn, holds for durationVisible, then reverses over durationOut.
    /// </summary>
    [Serializable]
    public struct CustomSplashScreen
    {
        public Image image;
        public float durationIn;
        public float durationVisible;
        public float durationOut;
        public Color targetColor;

        public Vector3 targetPosition;
    }

    public float slideInTime = .6f;
    public float rotateTime = 1f;
    public float dotSoundDelay = .5f;
    public Vector3 targetDotPosition = new Vector3(66, 212, 0f);
    public float dotRotationDegrees = 360f;
    public float lanmeviaSplashDisplayTime = 1f;

    public float splashFadeTime = .5f;

    public AssetReference MainMenuScene;
    public Image lanmeviaLogo;
    public Image lanmeviaDot;

    public EventReference SlideInAudioEventReference;
    public EventReference DotAnimateAudioEventReference;

    public CustomSplashScreen[] splashScreens;

    private List<CustomSplashScreen> splashScreensToShow = new List<CustomSplashScreen>();

    public static bool HasShownSplash = false;

    public static bool HasShownLogos = false;

    /// <summary>
    /// Volume given to each startup sound instance.
    /// </summary>
    public const float DEFAULT_SPLASH_VOLUME = .5f;

    /// <summary>
    /// Progress i grows by deltaTime divided by the duration each frame, so with durationIn 0.5 it
    /// passes 1 after about half a second; Lerp clamps, so the overshoot on the last frame lands
    /// exactly on the end values.
    /// </summary>
    private IEnumerator FadeLogo(CustomSplashScreen splashScreen, Action callback)
    {
        yield return null;

        Vector3 target = Vector3.zero;

        Vector3 start = splashScreen.image.transform.localPosition;

        Color startColor = splashScreen.image.color;

        splashScreen.image.gameObject.SetActive(true);

        float i = 0.0f;

        float rateFadeIn = 1.0f / splashScreen.durationIn;

        while (i <= 1.0f)
        {
            i += Time.deltaTime * rateFadeIn;

            splashScreen.image.transform.localPosition = Vector3.Lerp(start, target, i);

            splashScreen.image.color = Color.Lerp(startColor, splashScreen.targetColor, i);

            yield return null;
        }

        yield return Yielders.Get(splashScreen.durationVisible);

        float rateFadeOut = 1.0f / splashScreen.durationOut;

        i = 0.0f;

        while (i <= 1.0f)
        {
            i += Time.deltaTime * rateFadeOut;

            splashScreen.image.transform.localPosition = Vector3.Lerp(target, start, i);

            splashScreen.image.color = Color.Lerp(splashScreen.targetColor, startColor, i);

            yield return null;
        }

        // The image is hidden only after it has faded back, and the callback fires last so the
        // caller can move on.
        splashScreen.image.gameObject.SetActive(false);

        callback?.Invoke();
    }

    public IEnumerator LanmeviaLogoSwoopIn()
    {
        yield return null;

        if (!SlideInAudioEventReference.IsNull)
        {
            // The instance is released right after it starts; FMOD frees it once it stops, so the
            // sound plays out with no further handling.
            FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(SlideInAudioEventReference);
            eventInstance.setVolume(DEFAULT_SPLASH_VOLUME);
            eventInstance.start();
            eventInstance.release();
        }

        Vector3 startPos = lanmeviaLogo.transform.localPosition;

        float t = 0f;

        // Moves the logo from where it was placed to the parent's origin over slideInTime,
        // snapping exactly to the origin on the last frame.
        while (true)
        {
            t += Time.deltaTime;

            if (t < slideInTime)
            {
                lanmeviaLogo.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, t / slideInTime);
            }
            else
            {
                lanmeviaLogo.transform.localPosition = Vector3.zero;
                break;
            }

            yield return null;
        }

        bool played = false;

        startPos = lanmeviaDot.transform.localPosition;

        t = 0f;

        float rate = 1.0f / rotateTime;
        float i = 0.0f;

        while (true)
        {
            t += Time.deltaTime;

            // The dot sound fires once, on the first frame after dotSoundDelay.
            if (t > dotSoundDelay && !played)
            {
                if (!DotAnimateAudioEventReference.IsNull)
                {
                    FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(DotAnimateAudioEventReference);
                    eventInstance.setVolume(DEFAULT_SPLASH_VOLUME);
                    eventInstance.start();
                    eventInstance.release();
                }

                played = true;
            }

            // i counts fractions of rotateTime, so the rotation reaches dotRotationDegrees as t
            // reaches rotateTime.
            i += Time.deltaTime * rate;

            if (t < rotateTime)
            {
                lanmeviaDot.transform.localPosition = Vector3.Lerp(startPos, targetDotPosition, t / slideInTime);
                lanmeviaDot.rectTransform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, dotRotationDegrees, i));
            }
            else
            {
                lanmeviaDot.transform.localPosition = targetDotPosition;
                break;
            }

            yield return null;
        }

        // Holds the finished logo for lanmeviaSplashDisplayTime plus splashFadeTime, then fades
        // logo and dot over splashFadeTime and waits that long again so the fade ends before the
        // next stage.
        yield return Yielders.Get(splashFadeTime + lanmeviaSplashDisplayTime);

        lanmeviaLogo.CrossFadeAlpha(0f, splashFadeTime, false);

        lanmeviaDot.CrossFadeAlpha(0f, splashFadeTime, false);

        yield return null;

        yield return Yielders.Get(splashFadeTime);
    }

    private IEnumerator UpdateSplashScreens(Action callback)
    {
        yield return null;

        // Waits until FMOD reports every bank loaded and no sample data loading, so the startup
        // sounds are ready when they play.
        while (!RuntimeManager.HaveAllBanksLoaded)
        {
            yield return null;
        }

        while (RuntimeManager.AnySampleDataLoading())
        {
            yield return null;
        }

        yield return StartCoroutine(LanmeviaLogoSwoopIn());

        yield return null;

        // Shows the splash screens from the last array entry to the first: each pass fades the
        // last remaining entry, and its callback removes that entry and updates count. An empty
        // array skips straight to the callback.
        splashScreensToShow = splashScreens.ToList();

        int count = splashScreensToShow.ToList().Count;

        while (splashScreensToShow.ToList().Count > 0)
        {
            yield return StartCoroutine(FadeLogo(splashScreensToShow[count - 1], () =>
            {
                splashScreensToShow.RemoveAt(count - 1);
                count = splashScreensToShow.ToList().Count;
            }));

            yield return null;
        }

        callback?.Invoke();
    }

    /// <summary>
    /// Runs the whole sequence each time this component is enabled; at the end the main menu
    /// replaces the current scene (LoadSceneMode.Single), and WaitForCompletion blocks until the
    /// load finishes.
    /// </summary>
    private void OnEnable()
    {
        HasShownLogos = false;

        HasShownSplash = true;

        StartCoroutine(UpdateSplashScreens(() =>
        {
            MainMenuScene.LoadSceneAsync(LoadSceneMode.Single, true, 100).WaitForCompletion();
        }));
    }
}

/*
 * A single pooled tire-trail object. On enable it resets the trail material's _Opacity to 1 and
 * listens for day changes. FadeTrack lowers _Opacity to 0 over the given time, then clears the
 * trail and deactivates the object, which frees it for reuse. A new day fades it at once.
 */
using System.Collections;
using UnityEngine;

public class TireTrack : MonoBehaviour
{
    private TrailRenderer _trailRenderer;
    public TrailRenderer TrailRenderer
    {
        get
        {
            if (_trailRenderer == null) _trailRenderer = GetComponent<TrailRenderer>();
            return _trailRenderer;
        }
    }

    public Coroutine fadeRoutine;

    private void OnEnable()
    {
        TrailRenderer.material.SetFloat("_Opacity", 1f);
        GameTimer.OnNextDay += OnNextDay;
    }

    private void OnDisable()
    {
        GameTimer.OnNextDay -= OnNextDay;
    }

    private void OnNextDay(int day, bool isNormalDay)
    {
        FadeTrack(0);
    }

    public void FadeTrack(float fadeTime)
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }

        fadeRoutine = StartCoroutine(FadeTireTrack(fadeTime));
    }

    private IEnumerator FadeTireTrack(float duration)
    {
        if (TrailRenderer != null)
        {
            float i = 0;
            // Duration 1000 gives a rate of 0.001, so the fade takes about 1000 s. Duration 0
            // gives an infinite rate, so the first frame jumps to the target.
            float inRate = 1 / duration;
            float start = TrailRenderer.material.GetFloat("_Opacity");
            float target = 0f;

            while (i < 1)
            {
                i += Time.deltaTime * inRate;
                TrailRenderer.material.SetFloat("_Opacity", Mathf.Lerp(start, target, i));
                yield return null;
            }

            TrailRenderer.Clear();
        }

        gameObject.SetActive(false);
        fadeRoutine = null;
    }
}

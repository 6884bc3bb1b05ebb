using System.Collections;
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Timeline behaviour that fades a UI image from 1 - Alpha to Alpha, holds it for ActiveDuration,
/// then hides it if DisableWhenDone is set. For example, Alpha 1 fades from 0 to 1.
/// </summary>
public class UIFadeBehaviour : PlayableBehaviour
{
    private UnityEngine.UI.Image _image;
    private float _duration;
    private float _activeDuration;
    private float _alpha;
    private Color _originalColor;
    private bool _originalState;

    private bool _disableWhenDone;

    private Coroutine fadeRoutine;

    /// <summary>
    /// A null image leaves every field at its default, and the play and pause handlers then do
    /// nothing.
    /// </summary>
    public void Initialize(UnityEngine.UI.Image img, float duration, float activeDuration, float alpha, bool disableWhenDone)
    {
        if (img != null)
        {
            _image = img;
            _disableWhenDone = disableWhenDone;

            _duration = duration;
            _activeDuration = activeDuration;
            _alpha = alpha;
            _originalColor = _image.color;
            _originalState = img.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// This function is called when the Playable play state is played.
    /// </summary>
    /// <param name="playable">The <see cref="Playable"/> are played.</param>
    /// <param name="info">A <see cref="FrameData"/> structure that contains information about the current frame context.</param>
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (_image == null || !Application.isPlaying)
        {
            return;
        }

        _originalState = _image.gameObject.activeSelf;

        // An image that starts inactive is shown at alpha 0 so it does not appear at full opacity
        // before the fade.
        if (!_image.gameObject.activeSelf)
        {
            _image.gameObject.SetActive(true);
            _image.color = new Color(_originalColor.r, _originalColor.g, _originalColor.b, 0);
        }

        fadeRoutine = Singleton<GameManager>.Instance.StartCoroutine(FadeImage(_duration, _activeDuration, 1f - _alpha, _alpha));
    }

    private IEnumerator FadeImage(float duration, float stayActiveDuration, float fromAlpha, float toAlpha)
    {
        if (_image)
        {
            float i = 0;
            // The rate is 1 / duration, so a duration of 0.5 finishes the lerp in 0.5 seconds. A
            // duration of 0 gives an infinite rate, which completes in one frame.
            float rate = 1 / duration;
            Color from = new Color(_originalColor.r, _originalColor.g, _originalColor.b, fromAlpha);
            Color to = new Color(_originalColor.r, _originalColor.g, _originalColor.b, toAlpha);
            while (i < 1)
            {
                i += Time.deltaTime * rate;
                if (_image != null)
                {
                    _image.color = Color.Lerp(from, to, i);
                }
                yield return null;
            }
            
        }

        yield return Yielders.Get(stayActiveDuration);
        
        if (_disableWhenDone && _image != null)
        {
            // !_disableWhenDone is always false inside this branch, so this hides the image.
            _image.gameObject.SetActive(!_disableWhenDone);
        }
    }
    
    /// <summary>
    /// This function is called when the Playable Graph is stopped.
    /// </summary>
    /// <param name="playable">The <see cref="Playable"/> that are paused.</param>
    /// <param name="info">A <see cref="FrameData"/> structure that contains information about the current frame context.</param>
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (_image == null)
        {
            return;
        }

        // Stopping the routine means a pause partway through leaves no fade running on
        // GameManager. The original colour is put back only in play mode.
        if (fadeRoutine != null)
        {
            Singleton<GameManager>.Instance.StopCoroutine(fadeRoutine);
        }

        if (Application.isPlaying)
        {
            if (_disableWhenDone)
            {
                _image.gameObject.SetActive(!_disableWhenDone);
            }
            _image.color = _originalColor;
        }
    }
}

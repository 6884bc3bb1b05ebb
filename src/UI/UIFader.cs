/*
 * Each fade request first stops any running fade. It then either sets the alpha at once or starts
 * a coroutine that lerps from the current alpha to the target over fadeDuration seconds.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Fades a canvas group in (to opaque) and out (to clear) over unscaled time.
    /// </summary>
    public class UIFader : MonoBehaviour
    {
        public CanvasGroup uiElement;
        public float fadeDuration = 1f;

        public void FadeIn()
        {
            Fade(1f, false);
        }

        public void FadeOut(bool immediately)
        {
            Fade(0f, immediately);
        }

        private void Fade(float target, bool immediately)
        {
            StopAllCoroutines();
            // A coroutine cannot start on an inactive or disabled component, so in that case the
            // alpha is set directly.
            if (immediately || !isActiveAndEnabled)
                uiElement.alpha = target;
            else
                StartCoroutine(FadeRoutine(target));
        }

        private IEnumerator FadeRoutine(float target)
        {
            float start = uiElement.alpha;
            // For example, with fadeDuration 1, a fade from 0.4 to 0 has alpha 0.2 after 0.5 s.
            // Unscaled time keeps the fade moving while Time.timeScale is 0.
            for (float time = 0f; time < fadeDuration; time += Time.unscaledDeltaTime)
            {
                uiElement.alpha = Mathf.Lerp(start, target, time / fadeDuration);
                yield return null;
            }
            // The loop ends before time reaches the duration, so this line sets the exact target.
            // A fadeDuration of 0 or less skips the loop and jumps straight here.
            uiElement.alpha = target;
        }
    }
}

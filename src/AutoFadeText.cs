/*
 * Fades a TextMeshPro label's alpha in or out each time it is enabled. OnEnable sets the starting
 * alpha (1 when FadeOut, else 0) and starts Fade, which waits Wait seconds and then lerps to the
 * opposite alpha over FadeDuration. With FadeOut the object deactivates itself at the end.
 * OnDisable restores the starting color, so the next enable replays the fade. HideOnInput lets any
 * button press cut it short.
 */
using System.Collections;
using Lanmevia;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class AutoFadeText : MonoBehaviour
{
    public bool HideOnInput;
    
    public float Wait = 1.0f;
    public float FadeDuration = 1.0f;
    public bool FadeOut = true;

    private Coroutine routine;
    private Color startColor;

    private TextMeshProUGUI _text;
    private TextMeshProUGUI Text
    {
        get
        {
            if (_text == null) _text = GetComponent<TextMeshProUGUI>();
            return _text;
        }
    }

    public void OnEnable()
    {
        if (routine != null) StopCoroutine(routine);

        startColor = Text.color;
        startColor.a = FadeOut ? 1 : 0;
        Text.color = startColor;
        routine = StartCoroutine(Fade());
    }

    public void OnDisable()
    {
        if (Singleton<InputManager>.applicationIsQuitting == false)
        {
            if (routine != null) StopCoroutine(routine);
            routine = null;

            // Skipped while quitting, so nothing is done to the label during shutdown.
            Text.color = startColor;
        }
    }

    private void Update()
    {
        if (HideOnInput)
        {
            if (InControl.InputManager.ActiveDevice.AnyButtonWasPressed)
            {
                if (routine != null) StopCoroutine(routine);

                Color resetColor = Text.color;
                resetColor.a = FadeOut ? 1 : 0;
                Text.color = resetColor;

                gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator Fade()
    {
        yield return Yielders.Get(Wait);

        Color endColor = Text.color;
        endColor.a = FadeOut ? 0 : 1;
        Text.color = startColor;

        float i = 0;
        // A non-positive FadeDuration falls back to 0.2 s, giving rate 5. FadeDuration 2 gives
        // rate 0.5, so i passes 1 after about 2 seconds.
        float rate = 1 / (FadeDuration > 0 ? FadeDuration : 0.2f);

        while(i <= 1)
        {
            i += Time.deltaTime * rate;
            Text.color = Color.Lerp(startColor, endColor, i);
            yield return null;
        }

        if (FadeOut) gameObject.SetActive(false);
    }
}

/*
 * Tweens a label's color between DefaultColor and SelectColor as its UI element gains or loses
 * selection. Each change stops the running tween and starts a new one from the label's current
 * color, so an interrupted fade carries on from where it stopped.
 */
using System.Collections;
using Lanmevia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using PlayerPrefsWrapping;

public class ChangeInteractableTextOnHover : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public TextMeshProUGUI text;
    public Color SelectColor;
    public Color DefaultColor;
    public float LerpTime;
    private Coroutine routine;

    private void OnEnable()
    {
        text.color = DefaultColor;
    }

    private void OnDisable()
    {
        if (routine != null) StopCoroutine(routine);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (routine != null) StopCoroutine(routine);
        routine = StartCoroutine(Fade(text.color, SelectColor, LerpTime));
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (routine != null) StopCoroutine(routine);
        routine = StartCoroutine(Fade(text.color, DefaultColor, LerpTime));
    }

    private IEnumerator Fade(Color from, Color to, float time)
    {
        if (time <= 0)
        {
            text.color = to;
            yield break;
        }

        float totalDeltaTime = 0;

        // The ratio is applied before time is added, so the first frame shows exactly from, and
        // the final assignment lands on to even if the last ratio fell short. LerpTime 0.5 at 60
        // fps takes about 30 frames.
        while ((totalDeltaTime / time) < 1)
        {
            text.color = Color.Lerp(from, to, totalDeltaTime / time);
            totalDeltaTime += Time.deltaTime;
            yield return null;
        }

        text.color = to;
    }
}

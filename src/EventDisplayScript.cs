/*
 * Shows one event card for a dialogue entry: its text, an optional button sprite and the entry id.
 * MoveToCenter glides the card to its parent's origin. At the same time, a timer waits WaitTime
 * seconds and then fades the canvas group to transparent over FadeDuration, optionally starting a
 * follow-up coroutine. A card faded to zero alpha is moved under the object pool root and
 * deactivated.
 */
using Lanmevia;
using ObjectPooling;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

public class EventDisplayScript : MonoBehaviour
{
    [SerializeField]
    float centerMovingDuration = 0.5f;
    [FormerlySerializedAs("fadeSpeed"), SerializeField]
    float fadeDuration = 0.4f;
    [SerializeField]
    float waitTime = 3;

    public UnityEngine.UI.Text Description;
    public UnityEngine.UI.Button SelectionButton;
    public CanvasGroup EventCanvas;

    [HideInInspector]
    public int EntryID;

    public float CenterMovingDuration { get => centerMovingDuration; set => centerMovingDuration = value; }
    public float FadeDuration { get => fadeDuration; set => fadeDuration = value; }
    public float WaitTime { get => waitTime; set => waitTime = value; }

    DialogueEntry entry;
    /// <summary>
    /// Setting Entry fills the card from the entry's subtitle text and id, with no sprite.
    /// </summary>
    public DialogueEntry Entry
    {
        get
        {
            return entry;
        }
        set
        {
            entry = value;
            SetData(null, entry.subtitleText, entry.id);
        }
    }

    public void SetData(Sprite image, string description, int ID)
    {
        Description.text = description;
        SelectionButton.image.sprite = image;
        EntryID = ID;
    }

    /// <summary>
    /// Eases alpha with SmoothStep from its starting value, with t as elapsed time over duration.
    /// For example, with 0.4 s a fade from 1 reaches 0 at 0.4 s. The loop stops once alpha is
    /// within 0.05 of the target, and alpha is then snapped to the target.
    /// </summary>
    public IEnumerator Fade(float AlphaTo, float duration, IEnumerator nextAction = null)
    {
        float wastedFadeTime = 0;
        float oldAlpha = EventCanvas.alpha;
        while (Mathf.Abs(AlphaTo - EventCanvas.alpha) > 0.05f)
        {
            wastedFadeTime += Time.deltaTime;
            EventCanvas.alpha = Mathf.SmoothStep(oldAlpha, AlphaTo, wastedFadeTime / duration);
            yield return null;
        }
        EventCanvas.alpha = AlphaTo;
        if(nextAction != null)
        {
            StartCoroutine(nextAction);
        }
        // A target near zero counts as hiding the card, which then goes back under the pool root
        // inactive.
        if (Math.Abs(AlphaTo) < 0.05f)
        {
            transform.SetParent(ObjectPoolManager.Instance.root);
            gameObject.SetActive(false);
        }
    }

    public IEnumerator MoveToCenter(IEnumerator nextOption = null)
    {
        // The fade timer runs in parallel, so WaitTime counts from the start of the move, not from
        // arrival at the centre.
        StartCoroutine(FadeAfterTime(waitTime, nextOption));
        Vector3 velocity = Vector3.zero;
        while (Vector3.Distance(transform.localPosition, Vector3.zero) > 0.05f)
        {
            // The smooth time is half of centerMovingDuration (0.25 s by default). The loop ends
            // within 0.05 units of the origin, and the card then snaps exactly onto it.
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, Vector3.zero, ref velocity, centerMovingDuration / 2);
            yield return null;
        }
        transform.localPosition = Vector3.zero;
    }

    IEnumerator FadeAfterTime(float delay, IEnumerator nextOption)
    {
        yield return Yielders.Get(delay);
        StartCoroutine(Fade(0, FadeDuration, nextOption));
    }
}

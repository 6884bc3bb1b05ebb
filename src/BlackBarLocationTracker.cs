/*
 * Slides UI bars into view as the player nears this object and shows the street description in a
 * text field. A trigger sphere sized to Range records the player's transform on entry and clears
 * it on exit. Each frame, Update turns the distance into a 0–1 progress and Fade moves the bars by
 * that amount. After the player leaves, one last update sets progress to 0, which hides the bars
 * and stops further updates.
 */
using System;
using Lanmevia;
using Lanmevia.CommonExtensions.Utility;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SphereCollider))]
public class BlackBarLocationTracker : MonoBehaviour {

    public Street Address;

    public float Range = 50f;

    private float Progress = 0f;
    private Transform Tracking;

    public Text UIText;
    public RectTransform[] FadeToTop;
    public RectTransform[] FadeToBottom;

    private void OnEnable()
    {
        SetText(Address.Description().ToString());
        // With no player tracked yet this returns 0, which Fade treats as hidden.
        Progress = TrackDistanceToPlayer(Tracking);
        Fade(Progress);
        SphereCollider sphere = GetComponent<SphereCollider>();
        sphere.isTrigger = true;
        // Dividing by the y scale keeps the world radius equal to Range: Range 50 on an object
        // scaled 2 gives a local radius of 25.
        sphere.radius = Range / transform.localScale.y;
    }

    public void Fade(float progress)
    {
        // A progress of 0 means no player is tracked (or one stands exactly at the centre), and it
        // is treated as fully out of range.
        if (progress == 0f)
            progress = 1f;
        if (FadeToBottom != null)
        {
            for (int i = 0; i < FadeToBottom.Length; i++)
            {
                if (FadeToBottom[i] == null)
                    continue;
                // Progress 1 puts a bottom bar one full height below its anchor and 0 puts it at
                // the anchor; height 100 with progress 0.25 gives -25.
                float newSize = Mathf.Lerp(-FadeToBottom[i].rect.height, 0, (1 - progress));
                FadeToBottom[i].anchoredPosition = new Vector2(FadeToBottom[i].anchoredPosition.x, newSize);
            }
        }
        if (FadeToTop != null)
        {
            for (int i = 0; i < FadeToTop.Length; i++)
            {
                if (FadeToTop[i] == null)
                    continue;
                float newSize = Mathf.Lerp(FadeToTop[i].rect.height, 0, (1 - progress));
                FadeToTop[i].anchoredPosition = new Vector2(FadeToTop[i].anchoredPosition.x, newSize);
            }
        }
    }

    public void SetText(string txt)
    {
        UIText.text = txt;
    }

    /// <summary>
    /// Track if the player is close to this object
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public float TrackDistanceToPlayer(Transform player)
    {
        if (player == null || Range == 0f)
            return 0f;

        // The distance is a fraction of Range, clamped to 0–1: 20 units away with Range 50 gives
        // 0.4. The Range check above avoids dividing by zero.
        return Mathf.Clamp01(Vector3.Distance(transform.position, player.position) / Range);
    }

    public void Update()
    {
        if (Tracking || Progress > 0f)
        {
            Progress = TrackDistanceToPlayer(Tracking);
            Fade(Progress);
        }
    }

    public void OnDrawGizmosSelected ()
    {
        Gizmos.color = new Color(0, 1, 0, 0.4f);
        Gizmos.DrawSphere(transform.position, Range);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.transform.root.CompareTag("Player"))
        {
            Tracking = other.transform;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.transform.root.CompareTag("Player"))
        {
            Tracking = null;
        }
    }
}

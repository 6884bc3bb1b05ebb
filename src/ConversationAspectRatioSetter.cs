using System;
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;
using Lanmevia;
using PlayerPrefsWrapping;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Letterboxes or pillarboxes the main camera to AspectRatio while a conversation runs, and turns
/// on blackBarCamera to fill the bars.
/// </summary>
public class ConversationAspectRatioSetter : MonoBehaviour
{
    [SerializeField] Vector2 AspectRatio = new Vector2(16, 9);
    [SerializeField] Camera blackBarCamera;

    bool areBarsActive = false;
    float previousWindowaspect;

    bool shouldSetAspectRatio
    {
        get
        {
            // During the intro, any conversation that is not a musing qualifies. Otherwise it also
            // needs the first transition done and no game loading.
            return ((GameManager.IsIntroActive && !CustomDialogueManager.IsPlayingMusing) || (!GameManager.IsIntroActive && Singleton<GameManager>.Instance.hasDoneFirstTransition && !GameManager.IsGameLoading && !CustomDialogueManager.IsPlayingMusing));
        }
    }

    void OnEnable ()
    {
        // Listeners are paired with the removals in OnDisable, so a disabled setter never reacts
        // to conversations.
        DialogueManager.Events.conversationEvents.onConversationStart.AddListener(OnConversationStart);
        DialogueManager.Events.conversationEvents.onConversationEnd.AddListener(OnConversationEnd);
    }

    void OnDisable()
    {
        DialogueManager.Events.conversationEvents.onConversationStart.RemoveListener(OnConversationStart);
        DialogueManager.Events.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnd);
    }

    void OnConversationStart(Transform transform)
    {
        SetCameraAspectRatio();
    }

    void OnConversationEnd(Transform transform)
    {
        ResetCameraAspectRatio();
    }

    void SetCameraAspectRatio()
    {
        if (shouldSetAspectRatio)
        {
            SetCameraAspectRatio(AspectRatio.x / AspectRatio.y);
            blackBarCamera.enabled = true;
            areBarsActive = true;
        }
    }

    void ResetCameraAspectRatio(bool forced = false)
    {
        // Unless forced, restoring needs the same conditions as setting, and the intro player must
        // not be tracked.
        if (forced || (!PlayerManager.TrackIntroPlayer && shouldSetAspectRatio ))
        {
            // This step rebuilds the viewport from the aspect recorded at the last set. If the
            // window has not been resized since then, the scale is 1 and the rect returns to the
            // full screen.
            SetCameraAspectRatio(previousWindowaspect);
            blackBarCamera.enabled = false;
            areBarsActive = false;
        }
    }

    void LateUpdate()
    {
        if (areBarsActive)
        {
            // Bars are dropped once no conversation is active and the flow is back in Workday.
            if (!DialogueManager.instance.isConversationActive && Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday)
            {
                ResetCameraAspectRatio();
                return;
            }

            // If the conversation happens to be shortcutted, we need to update the camera aspect ratio while the conversation is playing
            if (CustomDialogueManager.IsConversationActive)
            {
                // The bars are reapplied when the window aspect drifts more than 0.05 from the one
                // recorded at the last set, e.g. after a resize.
                if (Math.Abs(previousWindowaspect - ((float) Screen.width / (float) Screen.height)) > 0.05f)
                    SetCameraAspectRatio();
            }

            // During intro, FOV is always defined by the camera, eg end of a chapter or just the start.
            // And we don't want the randomized FOV camera nonsense that we get at the pickup level because it's distracting
            if (GameManager.IsIntroActive && !PlayerManager.TrackIntroPlayer)
            {
                // A forced reset skips the shouldSetAspectRatio and TrackIntroPlayer checks.
                ResetCameraAspectRatio(true);
            }
        }       
    }

    /// <summary>
    /// Worked numbers for a 16:9 target (1.778): a 4:3 window (1.333) gives a scale of 0.75, so the
    /// height is 0.75 and y is 0.125. A 21:9 window (2.333) gives 1.3125, so the width is 0.762 and
    /// x is 0.119.
    /// </summary>
    void SetCameraAspectRatio(float targetaspect)
    {
        // determine the game window's current aspect ratio
        previousWindowaspect = (float)Screen.width / (float)Screen.height;

        // current viewport height should be scaled by this amount
        float scaleheight = previousWindowaspect / targetaspect;
        // Clears colour and depth to black before the viewport rect changes.
        GL.Clear(true, true, Color.black);

        if (scaleheight < 1.0f)
        {
            Rect rect = Singleton<CameraManager>.Instance.MainCamera.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            Singleton<CameraManager>.Instance.MainCamera.rect = rect;
        }
        else // add pillarbox
        {
            float scalewidth = 1.0f / scaleheight;

            Rect rect = Singleton<CameraManager>.Instance.MainCamera.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;
            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;

            Singleton<CameraManager>.Instance.MainCamera.rect = rect;
        }
    }
}

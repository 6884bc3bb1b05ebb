/*
 * Passes GameManager pause and resume events on to UnityEvents set in the inspector. It can drop
 * events that were not caused by the user, and it can swallow the very first event received.
 */
using UnityEngine;
using UnityEngine.Events;

public class PauseListener : MonoBehaviour
{
    [Tooltip("Ignore all pause/unpause events unless thrown by the user (user input).")]
    public bool IgnoreNonUser = true;

    public PauseEvent OnPause;
    public PauseEvent OnResume;

    /// <summary>
    /// One flag covers both events. Whichever pause or resume arrives first is dropped, and every
    /// event after that passes through.
    /// </summary>
    public bool IgnoreFirstEvent;

    private void OnEnable()
    {
        GameManager.OnPaused += ThrowPauseEvent;
        GameManager.OnResume += ThrowResumeEvent;
    }

    private void OnDisable()
    {
        GameManager.OnPaused -= ThrowPauseEvent;
        GameManager.OnResume -= ThrowResumeEvent;
    }

    private void ThrowPauseEvent(bool requestedByUser)
    {
        if (IgnoreFirstEvent)
        {
            IgnoreFirstEvent = false;
            return;
        }

        // With the filter on, events where requestedByUser is false are dropped. With it off,
        // every event is forwarded.
        if (IgnoreNonUser)
        {
            if (requestedByUser)
            {
                if (OnPause != null)
                {
                    OnPause.Invoke(requestedByUser);
                }
            }
        }
        else
        {
            if (OnPause != null)
            {
                OnPause.Invoke(requestedByUser);
            }
        }
    }

    private void ThrowResumeEvent(bool requestedByUser)
    {
        if (IgnoreFirstEvent)
        {
            IgnoreFirstEvent = false;
            return;
        }

        if (IgnoreNonUser)
        {
            if (requestedByUser)
            {
                if (OnResume != null)
                {
                    OnResume.Invoke(requestedByUser);
                }
            }
        }
        else
        {
            if (OnResume != null)
            {
                OnResume.Invoke(requestedByUser);
            }
        }
    }
}

/// <summary>
/// Marked serializable so Unity can show and save the event in the inspector.
/// </summary>
[System.Serializable]
public class PauseEvent : UnityEvent<bool>
{
}

/*
 * Runs the end-of-day sequence. StartEndDayEvent pauses time, forces the fade and teleports
 * everything back, then either plays the evening call or ends at once through StopEndDayEvent.
 * When the call plays, LockPlayer freezes the bodies and TransitionCamera waits for the loading
 * streamer and fades in the location. It then gives the active camera's priority to the event
 * camera and starts the conversation once the flow handler's fade is done. StopEndDayEvent asks
 * the flow handler to continue, and OnFadeDeactivate then undoes the event state, restores cameras
 * unless an evening hub or special event is running, and raises OnDone.
 */
using Cinemachine;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class EndDayEvent : MonoBehaviour
{
    /// <summary>
    /// Static, so listeners need no reference to an instance; raised near the end of
    /// OnFadeDeactivate, while ForcedPause is still true.
    /// </summary>
    public static event FinishAction OnDone;

    public CinemachineVirtualCamera CameraHUB;
    /// <summary>
    /// Event camera: it takes over the active camera's priority during the call and drops to 0 in
    /// EndCameraTransition.
    /// </summary>
    public CinemachineVirtualCamera Camera;
    public GameObject CameraTarget;
    /// <summary>
    /// Data saved under any of these three field names still loads into EveningEvent.
    /// </summary>
    [FormerlySerializedAs("eveningMenu")]
    [FormerlySerializedAs("eventMenu")]
    [FormerlySerializedAs("eventEvent")]
    public EveningMenu EveningEvent;
    /// <summary>
    /// Its position and rotation are copied onto the vehicle in SetPlayerPosition, except on the
    /// intro day.
    /// </summary>
    public Transform PlayerParkingLocation;

    /// <summary>
    /// When false, StartEndDayEvent goes straight to StopEndDayEvent and no call plays.
    /// </summary>
    [FormerlySerializedAs("ShowEvent")]
    public bool ShowEveningCall = true;
    /// <summary>
    /// Shown by the location fade, and by the location text except on SeasonsGreetings day 26.
    /// </summary>
    public string LocationName = "Weiss Residence";

    /// <summary>
    /// Set in TransitionCamera only when the active camera is a CinemachineVirtualCamera;
    /// EndCameraTransition restores it, or the vehicle camera when it is null.
    /// </summary>
    CinemachineVirtualCamera previousCamera;
    const int DEFAULT_CAMERA_PRIORITY = 20;
    const string DIALOGUE_KEY = "Evening Calls";

    public static bool EndDayEventActive;

    public delegate void FinishAction();

    /// <summary>
    /// Three campaign and day pairs skip the call: Classic day 14, and SeasonsGreetings days 29 and
    /// 25. For example, SeasonsGreetings on day 25 returns true, so StartEndDayEvent ends the event
    /// at once.
    /// </summary>
    public bool ShouldSkipEveningCall()
    {
        // Unmarked, but positive
        if (GameManager.CurrentCampaign == Campaign.Classic && 
            TimeManager.Instance.Timer.GameTime.Day == 14)
        {
            return true;
        }

        // Yellow point, last day of water
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings &&
            TimeManager.Instance.Timer.GameTime.Day == 29)
        {
            return true;
        }

        // Unmarked, but negative
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings &&
            TimeManager.Instance.Timer.GameTime.Day == 25)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for SeasonsGreetings day 29, which ShouldSkipEveningCall also skips.
    /// </summary>
    public bool SkipEveningCallForChristmasDinner()
    {
        // Yellow point, last day of water
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings &&
            TimeManager.Instance.Timer.GameTime.Day == 29)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The pause and fade are set before the teleport, and ForcedPause stays true until
    /// OnFadeDeactivate clears it.
    /// </summary>
    public void StartEndDayEvent()
    {
        EndDayEventActive = true;

        // Instant fade
        CameraManager.Instance.IsFadeActive = true;
        TimeManager.Instance.ForcedPause = true;

        // Reset all incase in prison or any other interrupting locations
        GameManager.Instance.ReusableTeleport.Teleport(fadeIn: false);

        // Start Evening Call Conversation
        if (ShowEveningCall && !ShouldSkipEveningCall())
        {
            LockPlayer();
            TransitionCamera();
        }
        else
        {
            StopEndDayEvent();
        }
    }

    IEnumerator DelayedPlayerDeactive()
    {
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        yield break;
    }

    /// <summary>
    /// Freezes the player's body first, then places the vehicle at PlayerParkingLocation.
    /// </summary>
    void SetPlayerPosition()
    {
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        GameManager.Instance.VehicleController.transform.position = PlayerParkingLocation.position;
        GameManager.Instance.VehicleController.transform.rotation = PlayerParkingLocation.rotation;
    }

    /// <summary>
    /// Steps run in order: minimap fade, flags and music, then WaitForLoading, then
    /// StartFadeLocation. The location fade's completion callback swaps the cameras and reports
    /// loading finished, which leads to StateStart.
    /// </summary>
    public void TransitionCamera()
    {
        float fadeDuration = 1f;

        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("TransitionCamera", this.gameObject);
        }

        if (TimeManager.Instance.Minimap.IsVisible)
        {
            TimeManager.Instance.FadeMinimap(fadeDuration, 1, 0);
        }

        // Set here as well, since this public method can run apart from StartEndDayEvent.
        EndDayEventActive = true;

        GameManager.Instance.AudioController.playMusic = false;
        PlayerManager.TrackIntroPlayer = true;

        PlayerManager.Instance.IntroPlayerReference.SetValue(this.CameraTarget);

        StartCoroutine(
                WaitForLoading(delegate
                {
                    TimeManager.Instance.StartFadeLocation(fadeDuration, LocationName, () =>
                    {
                        var activeCamera = GameManager.Instance.cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;

                        // Fallback priority for the event camera when no CinemachineVirtualCamera
                        // is active. For example, an active camera at 20 is set to 0, and the
                        // event camera gets 20 instead.
                        int level = 123;
                        if (activeCamera != null)
                        {
                            level = activeCamera.Priority;
                            activeCamera.Priority = 0;

                            if (PlayerManager.Instance.Debugging)
                            {
                                Debug.Log("Set activeCamera Priority: " + activeCamera.Name + "(" + activeCamera.Priority + ")", activeCamera.VirtualCameraGameObject);
                            }
                            previousCamera = activeCamera;
                        }

                        if (PlayerManager.Instance.Debugging)
                        {
                            Debug.Log("Set Camera Priority: " + Camera.Name + "(" + Camera.Priority + ")", Camera.VirtualCameraGameObject);
                        }
                        Camera.Priority = level;
                        // Puts the event camera ahead of others that share its priority, so it
                        // wins the tie.
                        Camera.MoveToTopOfPrioritySubqueue();
                        
                        if (ConversationManager.HasInstance)
                        {
                            ConversationManager.Instance.EnableDepthOfField(this.gameObject);
                        }

                        // On the intro day the vehicle stays where the teleport left it.
                        if (TimeManager.Instance.IsIntroDay == false)
                        {
                            SetPlayerPosition();
                        }

                        if (PlayerManager.Instance.Debugging)
                        {
                            Debug.Log("Starting FadeFromBlack: " + fadeDuration, this.gameObject);
                        }

                        // Subscribed before StateFinishedLoading so that the fade which follows
                        // triggers StateStart.
                        GameManager.Instance.FlowHandler.OnFadeDone.AddListener(StateStart);

                        // On SeasonsGreetings day 26 the date text is shown instead of the
                        // location name.
                        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings &&
                           TimeManager.Instance.Timer.GameTime.Day == 26)
                        {
                            GameManager.Instance.FlowHandler.StateFinishedLoading(TimeManager.Instance.GetDateText());
                        }
                        else
                        {
                            GameManager.Instance.FlowHandler.StateFinishedLoading(TimeManager.Instance.GetLocationText(LocationName));
                        }
                    });
                }));
    }

    /// <summary>
    /// Unsubscribes first, so one subscription starts the conversation only once.
    /// </summary>
    void StateStart()
    {
        GameManager.Instance.FlowHandler.OnFadeDone.RemoveListener(StateStart);

        DialogueManager.StartConversation(DIALOGUE_KEY);
    }

    /// <summary>
    /// Shows the loading streamer and waits one frame, then clears the camera fade alpha. It waits
    /// until the streamer stops showing before running callback, which may be null.
    /// </summary>
    IEnumerator WaitForLoading(System.Action callback = null)
    {
        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("WaitForLoading. Showing LoadingStreamer", this.gameObject);
        }

        // 1st frame 
        UILoadingStreamer.Instance.Show();
        yield return null;

        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("Set CameraFade alpha to 0", this.gameObject);
        }

        // 2nd frame
        CameraManager.Instance.CameraFade.alpha = 0;

        yield return new WaitUntil(() =>
        {
            // exit once loading is DONE
            return UILoadingStreamer.Instance.Showing == false;
        });

        callback?.Invoke();

        yield break;
    }

    /// <summary>
    /// On the intro day the event camera keeps control. Otherwise it drops to 0, and previousCamera
    /// goes to DEFAULT_CAMERA_PRIORITY at the top of its subqueue; the vehicle camera takes that
    /// place when no camera was stored.
    /// </summary>
    void EndCameraTransition()
    {
        if (TimeManager.Instance.IsIntroDay == true)
        {
            return;
        }

        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("EndCameraTransition");
        }

        Camera.Priority = 0;

        if (previousCamera != null)
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Setting camera (" + previousCamera.Name + ") to priority: " + DEFAULT_CAMERA_PRIORITY, previousCamera.VirtualCameraGameObject);
            }
	        previousCamera.Priority = DEFAULT_CAMERA_PRIORITY;
	        previousCamera.MoveToTopOfPrioritySubqueue();
        }
        else
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Setting camera (" + GameManager.Instance.VehicleCamera.Name + ") to priority: " + DEFAULT_CAMERA_PRIORITY, GameManager.Instance.VehicleCamera.VirtualCameraGameObject);
            }
            GameManager.Instance.VehicleCamera.Priority = DEFAULT_CAMERA_PRIORITY;
            GameManager.Instance.VehicleCamera.MoveToTopOfPrioritySubqueue();
        }
    }

    /// <summary>
    /// OnFadeDeactivate is subscribed before Continue so the faded event it triggers is not missed.
    /// During the intro the flow goes to NextDay and IsIntroActive is cleared, so later calls take
    /// the Continue state.
    /// </summary>
    public void StopEndDayEvent()
    {
        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("Fade to black - StopEndDayEvent");
        }

        GameManager.Instance.FlowHandler.OnFaded.AddListener(OnFadeDeactivate);
        if (!GameManager.IsIntroActive)
        {
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
        }
        else
        {
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.NextDay);
            GameManager.IsIntroActive = false;
        }
    }

    /// <summary>
    /// Removes itself first, so one StopEndDayEvent leads to a single teardown.
    /// </summary>
    void OnFadeDeactivate()
    {
        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(OnFadeDeactivate);

        EndDayEventActive = false;
        GameManager.Instance.AudioController.playMusic = true;
        ConversationManager.Instance.DisableDepthOfField();
        CameraManager.Instance.IsFadeActive = true;

        // Cameras are restored only when neither the evening hub nor a special event is running;
        // otherwise the event camera keeps its priority.
        if (EveningMenu.EveningEventHubActive == false && SpecialEventHandler.CurrentEventType == SpecialEventHandler.EventTypes.None)
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("StopEndDayEvent - EndCameraTransition", this.gameObject);
            }

            EndCameraTransition();
        }

        PlayerManager.TrackIntroPlayer = false;

        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("Fade from black - StopEndDayEvent");
        }

        // Raised before ForcedPause is cleared and the player is reactivated.
        OnDone?.Invoke();

        TimeManager.Instance.ForcedPause = false;
        GameManager.SkippedIntro = false;
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        PlayerManager.Instance.PlayerController.gameObject.SetActive(true);
        TimeManager.Instance.ForcedPause = false;
        GameManager.Instance.AudioController.playMusic = false;
    }

    /// <summary>
    /// Yields what Lanmevia.Yielders.Get(1) returns, then runs callback if one was given.
    /// </summary>
    IEnumerator Wait(float duration = 1, System.Action callback = null)
    {
        yield return Lanmevia.Yielders.Get(1);

        callback?.Invoke();
        yield break;
    }

    /// <summary>
    /// Makes both the vehicle and player rigidbodies kinematic while keeping the player object
    /// active, so physics does not move either during the call.
    /// </summary>
    void LockPlayer()
    {
        CameraManager.Instance.IsFadeActive = true;

        PlayerManager.Instance.PlayerController.gameObject.SetActive(true);
        GameManager.Instance.VehicleController.cachedRigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
    }
    /// <summary>
    /// Reverses LockPlayer: fade off, both bodies back under physics, player interpolation on.
    /// </summary>
    void UnlockPlayer()
    {
        CameraManager.Instance.IsFadeActive = false;

        GameManager.Instance.VehicleController.cachedRigidbody.isKinematic = false;
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = false;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
    }
}

/*
 * Runs the start of a new day as a coroutine. It applies an optional day override, puts the truck
 * at the start-of-day spot and switches from the vehicle to the player. It then waits for the
 * loading screen to close, resets the camera and unpauses time. Next it waits for scene loading to
 * reach 1 and, in one campaign case, moves the truck to a second spot. Finally it shows the date
 * text and resumes the flow. OverrideNextDay must be called before GoToNextDay for the override to
 * take effect.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Lanmevia;
using UnityEngine;

/// <summary>
/// Ends the minigame
/// uses WorldTransition to transition to Player instead
/// </summary>
public class NewDayTransition : MonoBehaviour
{
    /// <summary>
    /// Set by OverrideNextDay and consumed once by the next NextDayCoroutine.
    /// </summary>
    private bool _overrideDay = false;
    private int _nextDayOverride;

    WorldTransition _transition;

    Coroutine _nextDayRoutine;

    public void GoToNextDay()
    {
        // Each call starts a separate coroutine, and nothing here stops one that is already
        // running.
        _nextDayRoutine = StartCoroutine(NextDayCoroutine());
    }

    System.Collections.IEnumerator NextDayCoroutine()
    {
        if (_overrideDay)
        {
            // Day is set to one below the stored value, and the flag is cleared so the override
            // affects a single transition.
            Singleton<TimeManager>.Instance.Timer.GameTime.Day = (_nextDayOverride - 1);
            _overrideDay = false;
        }

        // Look-at stays off for the whole transition and is switched back on near the end.
        Singleton<PlayerManager>.Instance.PlayerController.IgnoreLookAt = true;

        // The active transition is preferred, and the scene is searched only when there is none.
        if (Singleton<GameManager>.Instance.ActiveWorldTransition != null)
        {
            _transition = Singleton<GameManager>.Instance.ActiveWorldTransition.GetComponent<WorldTransition>();
        }
        else
        {
            _transition = FindObjectOfType<WorldTransition>();
        }


        Singleton<GameManager>.Instance.PlayerCamera.enabled = true;

        if (Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpot == null)
        {
            // If the home of the character is deleted, "find" a new one before starting the day.
            Singleton<CharacterManager>.Instance.FindStartOfDayLocation();
            // Waits one frame after the lookup before reading the spot's position.
            yield return null; // Wait till it was set.
        }

        Singleton<GameManager>.Instance.VehicleController.transform.position = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpot.position;
        Singleton<GameManager>.Instance.VehicleController.transform.rotation = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpot.rotation;

        _transition.TransitionToPlayer(true, false, true, true, true);
        Singleton<PlayerManager>.Instance.PlayerController.gameObject.SetActive(true);
        Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.isKinematic = false;
        Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        SpecialEventHandler.Reset();

        Singleton<GameManager>.Instance.AudioController.playMusic = true;

        bool allowContinue = false;
        // The callback starts the countdown delay once the loading streamer is inactive. The flag
        // loop then holds the coroutine here until that callback has actually run.
        yield return Lanmevia.Extensions.WaitCallback(() => { return !UILoadingStreamer.Instance.gameObject.activeInHierarchy; }, () => {
            Singleton<TimeManager>.Instance.TriggerCountdownRoutineDelay();
            allowContinue = true;
        });
        while (!allowContinue) yield return null;

        ResetCamera();

        //This is unpausing game when a day was completed.
        Singleton<TimeManager>.Instance.ForcedPause = false;

        // Reset to 0 before the wait so that a leftover value of 1 from an earlier load cannot
        // satisfy it at once.
        SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress = 0;

        yield return new WaitUntil(() => SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress >= 1);
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 29)
        {
            // If we arrive at the last day of regular post. Transfer the truck back to the flick shack
            // Place the truck at the start of the day spot near the flickshack.
            Singleton<GameManager>.Instance.VehicleController.transform.position = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpotFlickShack.position;
            Singleton<GameManager>.Instance.VehicleController.transform.rotation = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpotFlickShack.rotation;
            // The static truck is moved to the same spot as the driving vehicle so the two stay
            // together.
            Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpotFlickShack.position;
            Singleton<PlayerManager>.Instance.MailTruckStatic.transform.rotation = Singleton<CharacterManager>.Instance.mailtruckStartOfDaySpotFlickShack.rotation;
        }


        Singleton<PlayerManager>.Instance.PlayerController.IgnoreLookAt = false;

        // Runs last, after the camera, time and truck placement are settled.
        Singleton<GameManager>.Instance.FlowHandler.CueTransitionText(Singleton<TimeManager>.Instance.GetDateText());
        Singleton<GameManager>.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
    }

    /// <summary>
    /// The post-decrement changes only the parameter, so the stored value equals the argument. For
    /// example, OverrideNextDay(5) makes the next transition set Day to 4.
    /// </summary>
    public void OverrideNextDay(int day)
    {
        _overrideDay = true;
        _nextDayOverride = day--;
    }

    /// <summary>
    /// Drops the currently active virtual camera to priority 0. It raises the player camera to 20
    /// and moves it to the top of its priority group, so the brain picks it even when another
    /// camera also has priority 20. An active virtual camera is required.
    /// </summary>
    public void ResetCamera()
    {
        // Set other cams inactive.
        if (Singleton<PlayerManager>.Instance.Debugging)
            Debug.Log("ResetCamera: " + Singleton<GameManager>.Instance.cinemachineBrain.ActiveVirtualCamera.Name, Singleton<GameManager>.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject);
        Singleton<GameManager>.Instance.cinemachineBrain.ActiveVirtualCamera.Priority = 0;

        // Make player cam active.
        CinemachineVirtualCamera camera = Singleton<GameManager>.Instance.PlayerCamera;

        camera.enabled = true; // GameManager.Instance.PlayerCamera is a custom member
        camera.Priority = 20;
        camera.MoveToTopOfPrioritySubqueue();
        if (Singleton<PlayerManager>.Instance.Debugging)
            Debug.Log("Enable Camera: " + camera.Name, camera.VirtualCameraGameObject);
    }
}

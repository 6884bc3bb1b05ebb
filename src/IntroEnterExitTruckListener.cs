/*
 * Runs one intro tutorial step in which the player gets into or out of the truck, as chosen by
 * Mode. Update polls input on each unpaused frame. On the matching press it runs the enter
 * sequence (unless UseRealVehicle is set) or the exit sequence. Unless waitForFade is set, it then
 * clears IntroTutorial.WaitForStepCompletion and deactivates its own GameObject so the tutorial
 * moves on. Both sequences fade the camera to black, swap camera, player and truck state inside
 * the fade callback, then fade back to clear. They also raise static events that other code can
 * react to.
 */
using System.Collections;
using Cinemachine;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using FMODUnity;
using InControl;
using UnityEngine;

public class IntroEnterExitTruckListener : MonoBehaviour
{
    /// <summary>
    /// Picks which input Update waits for, and which transition direction NextStepOnTransition
    /// accepts as the end of the step.
    /// </summary>
    public enum IntroVehicleInteraction
    {
        Enter,
        Exit
    }

    public IntroVehicleInteraction Mode = IntroVehicleInteraction.Enter;
     public GameObject TruckObject;
    public Transform PlayerExit;
    public Transform LookAt;
    public EventReference DoorCloseEventReference;
    public EventReference DoorOpenEventReference;
    public IntroBarkEmitter BarkEmitter;
    /// <summary>
    /// When true, Update does not deactivate the step after the input. In Enter mode with
    /// UseRealVehicle, the step then ends in NextStepOnTransition instead.
    /// </summary>
    public bool waitForFade = false;
    /// <summary>
    /// In Enter mode, skips the local EnterVehicle sequence and only ends the step, either at once
    /// or after a world transition.
    /// </summary>
    public bool UseRealVehicle = false;
    /// <summary>
    /// Stops NextStepOnTransition from being added to WorldTransition.OnTransition more than once
    /// if the button is released again before the transition arrives.
    /// </summary>
    bool subscribed = false;

    public delegate void OnEnterVehicle();
    /// <summary>
    /// Raised at the start of EnterVehicle, before any fade. It is static, so its subscribers hear
    /// every instance of this listener.
    /// </summary>
    public static event OnEnterVehicle onEnterVehicle;

    public delegate void OnExitVehicle();
    /// <summary>
    /// Raised near the start of ExitVehicle, after the outside intro is disabled and before the
    /// fade begins.
    /// </summary>
    public static event OnExitVehicle onExitVehicle;
    /// <summary>
    /// When the step becomes active, raises the priority of the currently live virtual camera to
    /// 20. The brain is taken from GameManager when it holds one; otherwise the scene is searched
    /// for it.
    /// </summary>
    private void OnEnable()
    {
        CinemachineBrain brain;
        if (Singleton<GameManager>.HasInstance && Singleton<GameManager>.Instance.cinemachineBrain != null)
        {
            brain = Singleton<GameManager>.Instance.cinemachineBrain;
        }
        else
        {
            brain = FindObjectOfType<CinemachineBrain>();
        }

        if (brain != null)
        {
            CinemachineVirtualCamera cam = (CinemachineVirtualCamera)brain.ActiveVirtualCamera;
            if (cam != null)
            {
                if (Singleton<PlayerManager>.Instance.Debugging)
                {
                    Debug.Log("Enable camera: " + cam.Name, cam.VirtualCameraGameObject);
                }
                cam.Priority = 20;
            }
        }
    }

    /// <summary>
    /// The two enter lists are toggled after the enter fade has cleared and no conversation is
    /// running. EnableOnExit is switched on at the start of ExitVehicle.
    /// </summary>
    public GameObject[] EnableOnEnter;
    public GameObject[] DisableOnEnter;
    public GameObject[] EnableOnExit;

     void Update()
    {
        // Input is ignored while the game is paused, so a press made during a pause cannot start
        // either sequence.
        if(GameManager.IsGamePaused)
        {
            return;
        }

        bool shouldContinue = false;
        if (Mode == IntroVehicleInteraction.Enter)
        {
            // Entering fires on the frame the button is released, while exiting fires on any frame
            // the exit button is held.
            if (Singleton<InputManager>.HasInstance && Singleton<InputManager>.Instance.PlayerInput.EnterVehicle.WasReleased)
            {
                shouldContinue = true;
                if (!UseRealVehicle)
                    EnterVehicle();
                else
                {
                    if (waitForFade)
                    {
                        if (!subscribed)
                        {
                            // The step stays active until the transition handler reports the
                            // matching direction.
                            WorldTransition.OnTransition += NextStepOnTransition;
                            subscribed = true;
                        }
                    }
                    else
                    {
                        // With no fade to wait for, the step ends here. The shared block below
                        // repeats the same two steps.
                        IntroTutorial.WaitForStepCompletion = false;
                        gameObject.SetActive(false);
                    }
                }
            }
        }
        else if (Mode == IntroVehicleInteraction.Exit)
        {
            // No exit is taken while a Dialogue System conversation is running.
            if (DialogueManager.Instance.isConversationActive == false)
            {
                if(isActiveAndEnabled && Singleton<InputManager>.HasInstance && Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ExitVehicle.IsPressed)
                {
                    shouldContinue = true;
                    ExitVehicle();
                }
                        
            }
        }
        // Shared completion point. Clearing WaitForStepCompletion lets the intro tutorial advance,
        // and deactivating this object stops further Update calls, so each sequence runs only
        // once.
        if (shouldContinue && waitForFade == false)
        {
            IntroTutorial.WaitForStepCompletion = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handler for WorldTransition.OnTransition. Enter mode ignores true and proceeds on false;
    /// Exit mode ignores false and proceeds on true. On the accepted direction it unsubscribes
    /// itself before ending the step.
    /// </summary>
    void NextStepOnTransition(bool transitionToPlayer)
    {
        if (transitionToPlayer == true && Mode == IntroVehicleInteraction.Enter) return;
        if (transitionToPlayer == false && Mode == IntroVehicleInteraction.Exit) return;

        WorldTransition.OnTransition -= NextStepOnTransition;
        IntroTutorial.WaitForStepCompletion = false;
        if (gameObject != null) gameObject.SetActive(false);
    }

    /// <summary>
    /// Notifies subscribers, stops the player animator and barks, and plays the door-open sound,
    /// then fades to black. Under black it unloads unused assets and plays the door-close sound,
    /// then waits and fades back to clear. After that it switches the player into vehicle state and
    /// toggles the marked objects once no conversation is active.
    /// </summary>
    public void EnterVehicle()
    {
        if (onEnterVehicle != null)
        {
            onEnterVehicle();
        }
        DisableAnimator();
        StopBarkEmitter();

        // Reset to 0 so the fade to black starts from fully clear.
        Singleton<CameraManager>.Instance.CameraFade.alpha = 0;
        PlayOneshot(DoorOpenEventReference);

        Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
        {
            Resources.UnloadUnusedAssets();
            PlayOneshot(DoorCloseEventReference);

            Singleton<CameraManager>.Instance.CameraWaitAndFadeToClear(
                () =>
                {
                    ResetTransitionToPlayer();
                    // Started on GameManager rather than on this component. Update deactivates
                    // this object in the same frame as the press, which would stop any coroutine
                    // this component owned.
                    Singleton<GameManager>.Instance.StartCoroutine(ResumeEnterVehicle());

                });
        }, 60 * .01f);
    }

    /// <summary>
    /// Finds the scene's DisableAnimator on first use and caches it on GameManager, then disables
    /// it if one was found. Later calls reuse the cached reference.
    /// </summary>
    void DisableAnimator()
    {
        if (Singleton<GameManager>.Instance.AnimatorDisable == null)
        {
            Singleton<GameManager>.Instance.AnimatorDisable = FindObjectOfType<DisableAnimator>();
        }
        if (Singleton<GameManager>.Instance.AnimatorDisable != null) Singleton<GameManager>.Instance.AnimatorDisable.Disable();

    }

    /// <summary>
    /// Stops barks by clearing AllowBark, hides the emitter and stops any running conversation.
    /// Does nothing when no emitter is assigned.
    /// </summary>
    void StopBarkEmitter()
    {
        if (BarkEmitter != null)
        {
            BarkEmitter.AllowBark = false;
            BarkEmitter.gameObject.SetActive(false);
            DialogueManager.StopConversation();
        }
    }

    /// <summary>
    /// Attaches the one-shot sound to the truck when one is assigned, and otherwise to the main
    /// camera.
    /// </summary>
    void PlayOneshot(EventReference reference)
    {
        if (TruckObject != null)
        {
            RuntimeManager.PlayOneShotAttached(reference, TruckObject.gameObject);
        }
        else
        {
            RuntimeManager.PlayOneShotAttached(reference, Singleton<CameraManager>.Instance.MainCamera.gameObject);
        }
    }

    /// <summary>
    /// Waits until no custom conversation is active before toggling objects. Enable runs before
    /// disable, so an object listed in both ends up inactive.
    /// </summary>
    IEnumerator ResumeEnterVehicle()
    {
        yield return new WaitUntil(
            () => CustomDialogueManager.IsConversationActive == false);

        EnableMarkedObjectsOnEnter();
        DisableMarkedObjectsOnEnter();
    }

    void EnableMarkedObjectsOnEnter()
    {
        if (EnableOnEnter != null && EnableOnEnter.Length > 0)
        {
            foreach (GameObject obj in EnableOnEnter)
            {
                obj.SetActive(true);
            }
        }
    }

    void DisableMarkedObjectsOnEnter()
    {
        if (DisableOnEnter != null && DisableOnEnter.Length > 0)
        {
            foreach (GameObject obj in DisableOnEnter)
            {
                obj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Before the fade, switches the player from vehicle to on foot: disables the outside intro,
    /// raises onExitVehicle, enables the EnableOnExit objects, stops the animator, sets the on-foot
    /// and first-transition flags, limits Streamer.RangeMultiplier and turns off the player camera.
    /// Under black it swaps the truck for the static mail truck, moves the player to PlayerExit and
    /// reorders camera priorities. Once the view is clear again, it shows the bark emitter, makes
    /// the static truck kinematic and turns the player camera back on.
    /// </summary>
    public void ExitVehicle()
    {
        VCPController.SetOutsideIntroDisabled();
        if (onExitVehicle != null)
        {
            onExitVehicle();
        }

        for (int j = 0; j < EnableOnExit.Length; j++)
        {
            EnableOnExit[j].SetActive(true);
        }
        DisableAnimator();

        Singleton<GameManager>.Instance.playerIsOnFoot = true;

        // Only lowers the multiplier. Values of 1 or less are left as they are.
        if (Streamer.RangeMultiplier > 1)
        {
            Streamer.RangeMultiplier = 1;
        }

        DisablePlayerCamera();

        Singleton<GameManager>.Instance.hasDoneFirstTransition = true;

        // Activates the fade overlay's object before CameraFadeToBlack uses it.
        Singleton<CameraManager>.Instance.CameraFade.gameObject.SetActive(true);

        Singleton<PlayerManager>.Instance.IsInVehicle = false;

        Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
        {
            PlayOneshot(DoorCloseEventReference);
            Resources.UnloadUnusedAssets();

            EnableMailtruckStatic();
            LockPlayerRigidbody();

            // The live camera drops to 0 before the player camera goes to 20 and to the top of its
            // subqueue, so the brain switches to the player camera.
            DecreaseMainCameraPriority();
            SetPlayerCameraTopPriority();

            DisableExtraCameras();
            UpdatePlayer();

            if (LookAt != null)
            {
                // With LookAt set, places the camera behind the player along the line to LookAt,
                // replacing the placement made in UpdatePlayer. Example: player at the origin,
                // LookAt at (0,0,2) and orbit distance 3 give lookDirection (0,0,2) and a camera
                // at (0,0,-6) facing +z.
                Singleton<GameManager>.Instance.PlayerCameraController.mode = PlayerCameraController.Mode.MouseOrbit;
                // Custom look rotation without motion
                Vector3 lookDirection = LookAt.position - Singleton<PlayerManager>.Instance.PlayerController.gameObject.transform.position;
                Singleton<GameManager>.Instance.PlayerCamera.transform.position = (Singleton<PlayerManager>.Instance.PlayerController.gameObject.transform.position - (lookDirection * Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.Distance));
                Singleton<GameManager>.Instance.PlayerCamera.transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.up);
            }

            Singleton<CameraManager>.Instance.CameraWaitAndFadeToClear(
                () =>
                {
                    if (BarkEmitter != null)
                    {
                        BarkEmitter.gameObject.SetActive(true);
                    }
                    // The static truck was made non-kinematic in EnableMailtruckStatic; here it is
                    // frozen again once the view is clear.
                    Singleton<PlayerManager>.Instance.MailTruckStatic.GetComponent<Rigidbody>().isKinematic = true;
                    EnablePlayerCamera();
                },
                null,
                false);
        }, 1);
    }

    /// <summary>
    /// Sets the active virtual camera of the first brain found to priority 0, so a higher-priority
    /// camera can take over.
    /// </summary>
    private void DecreaseMainCameraPriority()
    {
        CinemachineBrain cinemachineBrain = FindObjectOfType<CinemachineBrain>();
        if (cinemachineBrain != null)
        {
            ((CinemachineVirtualCamera)cinemachineBrain.ActiveVirtualCamera).Priority = 0;
        }
    }

    /// <summary>
    /// Enables the player controller and makes its rigidbody non-kinematic with interpolation, so
    /// physics moves the player again.
    /// </summary>
    private void LockPlayerRigidbody()
    {
        Singleton<PlayerManager>.Instance.PlayerController.enabled = true;
        Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.isKinematic = false;
        Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
    }

    /// <summary>
    /// Copies the intro truck's position and rotation to the static mail truck, makes it
    /// non-kinematic and shows it, then hides the intro truck. Requires TruckObject to be assigned.
    /// </summary>
    void EnableMailtruckStatic()
    {
        Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position = TruckObject.transform.position;
        Singleton<PlayerManager>.Instance.MailTruckStatic.transform.rotation = TruckObject.transform.rotation;
        Singleton<PlayerManager>.Instance.MailTruckStatic.GetComponent<Rigidbody>().isKinematic = false;
        Singleton<PlayerManager>.Instance.MailTruckStatic.SetActive(true);
        TruckObject.SetActive(false);
    }

    /// <summary>
    /// Puts the game into vehicle state after the enter fade: clears the on-foot flag, sets
    /// IsInVehicle and TrackIntroPlayer, turns off the player camera, controller and priority, and
    /// hides the player object.
    /// </summary>
    void ResetTransitionToPlayer()
    {
        Singleton<GameManager>.Instance.playerIsOnFoot = false;
        Singleton<PlayerManager>.Instance.IsInVehicle = true;
        PlayerManager.TrackIntroPlayer = true;
        DisablePlayerCamera();
        Singleton<GameManager>.Instance.PlayerCamera.Priority = 0;
        Singleton<PlayerManager>.Instance.PlayerController.gameObject.SetActive(false);
        Singleton<GameManager>.Instance.PlayerCameraController.enabled = false;
        Singleton<GameManager>.Instance.PlayerCamera.enabled = false;
    }

    /// <summary>
    /// Drops every conversation camera on the player controller to priority 0 and disables the
    /// vehicle camera, so none of them competes with the player camera after exiting.
    /// </summary>
    void DisableExtraCameras()
    {
        if (Singleton<PlayerManager>.Instance.PlayerController != null)
        {
            foreach (CinemachineVirtualCamera cinemachineVirtualCamera in Singleton<PlayerManager>.Instance.PlayerController.ConversationCameras)
            {
                cinemachineVirtualCamera.Priority = 0;
            }
        }

        Singleton<GameManager>.Instance.VehicleCamera.enabled = false;
    }

    /// <summary>
    /// Single switch for the player camera, its controller and its CinemachineCollider (when
    /// present), keeping all three in the same on or off state.
    /// </summary>
    private void SetPlayerCamera(bool active)
    {
        Singleton<GameManager>.Instance.PlayerCameraController.enabled = active;
        Singleton<GameManager>.Instance.PlayerCamera.enabled = active;
        var col = Singleton<GameManager>.Instance.PlayerCamera.GetComponent<CinemachineCollider>();
        if (col != null) col.enabled = active;
    }

    void DisablePlayerCamera()
    {
        SetPlayerCamera(false);
    }

    void EnablePlayerCamera()
    {
        SetPlayerCamera(true);
    }

    /// <summary>
    /// Priority 20 alone could tie with other cameras. Moving to the top of the priority subqueue
    /// makes this camera win among cameras of equal priority.
    /// </summary>
    void SetPlayerCameraTopPriority()
    {
        Singleton<GameManager>.Instance.PlayerCamera.Priority = 20;
        Singleton<GameManager>.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
    }

    /// <summary>
    /// Moves the player to PlayerExit, refreshes package visuals and calls LookAtDestination with
    /// null. If no look target remains, it picks the current interactable, or else the truck. It
    /// then puts the player camera behind the player facing that target, shows the player and
    /// leaves vehicle state.
    /// </summary>
    void UpdatePlayer()
    {
        Singleton<PlayerManager>.Instance.PlayerController.transform.position = PlayerExit.transform.position;
        Singleton<PlayerManager>.Instance.UpdatePackageVisuals();
        Singleton<PlayerManager>.Instance.PlayerController.LookAtDestination(null);

        if (Singleton<PlayerManager>.Instance.PlayerController.LookAt == null)
        {
            if (Singleton<PlayerManager>.Instance.PlayerController.CurrentInteractable != null)
            {
                Singleton<PlayerManager>.Instance.PlayerController.LookAt = Singleton<PlayerManager>.Instance.PlayerController.CurrentInteractable.transform;
            }
            else
            {
                Singleton<PlayerManager>.Instance.PlayerController.LookAt = TruckObject.transform;
            }
        }

        // lookDirection is not normalized, so the camera's offset from the player grows with the
        // distance to the target.
        Vector3 lookDirection = Singleton<PlayerManager>.Instance.PlayerController.LookAt.position - Singleton<PlayerManager>.Instance.PlayerController.transform.position;
        Singleton<GameManager>.Instance.PlayerCamera.transform.position = (Singleton<PlayerManager>.Instance.PlayerController.transform.position - (lookDirection * Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.Distance));
        Singleton<GameManager>.Instance.PlayerCamera.transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.up);
        Singleton<PlayerManager>.Instance.PlayerController.gameObject.SetActive(true);

        PlayerManager.TrackIntroPlayer = false;
        Singleton<PlayerManager>.Instance.IsInVehicle = false;
    }
}

/*
 * Swaps the player between driving the mail vehicle and walking on foot, with one instance per
 * transition point whose parent holds the nearby PlayerInteractable components. Update watches the
 * exit input while the drivable vehicle is active and calls TransitionToPlayer. That method fades
 * to black, hides the drivable vehicle, shows a static truck in its place, places the player
 * beside it through ExitVehicle or ExitVehicleNoPreference, and hands the view to the player
 * camera. TransitionToVehicle reverses this through PutInVehicle, while ExitVehicleCommand is a
 * fade-free exit that dialogue Lua can call while the component is enabled. Shared state lives
 * mostly in GameManager and PlayerManager singletons (playerIsOnFoot, ActiveWorldTransition,
 * camera priorities), and both directions raise the static OnTransition event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using EVP;
using FMODUnity;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using Plugins.CommonExtensions.Scripts;
using UnityEngine;
using UnityEngine.Events;
using Lake;

public class WorldTransition : MonoBehaviour
{
    /// <summary>
    /// Turns on OnDrawGizmos, which draws the exit probe boxes recorded in boxCasts.
    /// </summary>
    public bool DrawGizmos;
    /// <summary>
    /// Has no initializer, so it starts at Park, the enum's first member; UpdateUI shows the exit
    /// prompt only while this is not None.
    /// </summary>
    private TransitionAction currentPositiveActionState;
    private TransitionAction currentNegativeActionState = TransitionAction.None;
    /// <summary>
    /// PlayerInteractable components found under this object's parent by ValidateScripts, inactive
    /// ones included; the exit paths search them for the target the player looks at after leaving
    /// the vehicle.
    /// </summary>
    private List<PlayerInteractable> Interactables;
    /// <summary>
    /// Invoked from PutInVehicle after the player object has been deactivated and the drivable
    /// vehicle is live.
    /// </summary>
    [HideInInspector]
    public UnityEvent OnTransitionToWorld;
    /// <summary>
    /// Invoked once the player has been placed on foot, from either exit path.
    /// </summary>
    [HideInInspector]
    public UnityEvent OnTransitionToPlayer;
    /// <summary>
    /// Image keys returned by GetInputImageKey: the positive pair names the exit action and the
    /// negative pair the cancel action; controller keys get a controller prefix in front.
    /// </summary>
    private const string keyAction1_ControllerPositive = "Action1";
    private const string keyAction1_KeyboardPositive = "E";
    private const string keyAction1_ControllerNegative = "Action4";
    private const string keyAction1_KeyboardNegative = "Escape";
    /// <summary>
    /// Label shown next to the exit key image when UpdateUI displays the prompt.
    /// </summary>
    private string InteractionTextPositive = "Exit";
    /// <summary>
    /// Seconds DelayedKinematic waits before changing the static truck's Rigidbody.isKinematic.
    /// </summary>
    private const float KINEMATIC_DELAY = 1f;
    /// <summary>
    /// Seconds after GameManager.TimeResumePause during which an exit release is ignored, so a
    /// release in the first half second after resuming does not leave the vehicle.
    /// </summary>
    private float unpauseDelay = 0.5f;
    /// <summary>
    /// The argument is true when the player ends on foot and false when the player ends in the
    /// vehicle.
    /// </summary>
    public delegate void TransitionEvent(bool transitioningToPlayer);
    /// <summary>
    /// Static, so one subscription hears transitions from every WorldTransition instance.
    /// </summary>
    public static event TransitionEvent OnTransition;
    /// <summary>
    /// Collects interactables first, then stores this instance in GameManager.TransitionList under
    /// its GameObject name; when two transitions share a name, only the first one enabled is
    /// stored. The Lua function is registered on every enable.
    /// </summary>
    private void OnEnable()
    {
        ValidateScripts();
        if (!Lanmevia.Singleton<GameManager>.Instance.TransitionList.ContainsKey(gameObject.name))
            Lanmevia.Singleton<GameManager>.Instance.TransitionList.Add(gameObject.name, this);
        RegisterLuaFunctions();
    }
    /// <summary>
    /// Unregisters by name only, and that name is the same for every instance, so disabling any one
    /// WorldTransition unregisters the name.
    /// </summary>
    void OnDisable() {
        UnregisterLuaFunctions();
    }
    /// <summary>
    /// Dialogue Lua sees the function as "ExitVehicle", which is the name of the private
    /// overlap-test method, but the bound call runs ExitVehicleCommand on this instance.
    /// </summary>
    private void RegisterLuaFunctions() {
        Lua.RegisterFunction(nameof(ExitVehicle), this, SymbolExtensions.GetMethodInfo(() => ExitVehicleCommand()));
    }

    private void UnregisterLuaFunctions() {
        Lua.UnregisterFunction(nameof(ExitVehicle));
    }
    /// <summary>
    /// Side the player asks to exit on, read from the steering input in Update; None means no
    /// preference, and ExitVehicle treats it the same as Left.
    /// </summary>
    enum Side
    {
        Left,
        Right,
        None
    }

    /// <summary>
    /// Set by Update just before an exit and read by both exit paths; ExitVehicleCommand and direct
    /// calls of TransitionToPlayer use whatever value the last Update exit left here.
    /// </summary>
    private Side ExitVehicleSidePreference = Side.None;
    #region Input
    /// <summary>
    /// False while a camera fade runs or the vehicle is moving. Otherwise the three clauses reduce
    /// to "not both parked in the end box and mail delivered". Trace: parked and delivered gives
    /// false; parked but undelivered, delivered elsewhere, or neither all give true.
    /// </summary>
    private bool CanExitVehicle
    {
        get
        {
            if (Lanmevia.Singleton<CameraManager>.Instance.IsFadeActive || !EVP.VehicleController.IsStopped)
                return false;
            if (PlayerManager.IsParkInEndBox && !PlayerManager.HasDeliveredMailForToday || !PlayerManager.IsParkInEndBox && PlayerManager.HasDeliveredMailForToday || !PlayerManager.IsParkInEndBox && !PlayerManager.HasDeliveredMailForToday)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Does nothing while GameManager is missing, the day is wrapping up, a load is running or the
    /// loading streamer is showing. Exit handling also needs the drivable vehicle active, the map
    /// closed and autopilot off.
    /// </summary>
    private void Update()
    {
        if (!Lanmevia.Singleton<GameManager>.Instance || CompleteDayInteractable.WrapUpDay || GameManager.IsGameLoading || UILoadingStreamer.Instance.Showing)
            return;
        if (Lanmevia.Singleton<GameManager>.Instance.VehicleController.gameObject.activeInHierarchy && !MapBehaviour.IsOpen && !Lanmevia.Singleton<AutoPilotManager>.Instance.AutoPilotActive)
        {
            // Refreshes the prompt unless the player is on foot with mail delivered and parked in
            // the end box; for example, being on foot with nothing delivered still refreshes it.
            if (!Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot || (!PlayerManager.IsParkInEndBox && PlayerManager.HasDeliveredMailForToday || !PlayerManager.HasDeliveredMailForToday))
                UpdateUI();
            // A running conversation blocks the exit, but a musing does not; a musing is stopped
            // just before leaving.
            if (CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing)
                return;
            // The exit fires on release, not on press. With TimeResumePause at 10.0 s and
            // unpauseDelay 0.5 s, a release at 10.3 s is ignored and one at 10.6 s is accepted.
            if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ExitVehicle.WasReleased && CanExitVehicle && !GameManager.IsGamePausedByPlayer && !Lanmevia.Singleton<GameManager>.Instance.PauseMenu.activeInHierarchy && Time.timeScale > 0 && GameManager.TimeResumePause < Time.time - unpauseDelay)
            {
                if (CustomDialogueManager.IsPlayingMusing)
                    DialogueManager.StopConversation();
                // The steering held at the moment of release picks the side: SteerAxisLeft 0.8
                // against SteerAxisRight 0 gives Left, the reverse gives Right, and equal values,
                // including both zero, leave None.
                ExitVehicleSidePreference = Side.None;
                if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisLeft
                        .Value
                    > Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisRight
                        .Value)
                    ExitVehicleSidePreference = Side.Left;
                else if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisLeft
                             .Value
                         < Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisRight
                             .Value)
                    ExitVehicleSidePreference = Side.Right;
                // Called with the defaults, so this exit fades to black, positions the player and
                // plays the door sound.
                TransitionToPlayer();
            }
        }
    }
    /// <summary>
    /// Fills the list only while it is null or empty; once it has entries, later enables reuse them
    /// without rescanning. Needs this object to have a parent.
    /// </summary>
    private void ValidateScripts()
    {
        if (Interactables == null || Interactables.Count <= 0)
            Interactables = transform.parent.GetComponentsInChildren<PlayerInteractable>(true).ToList();
    }
    #endregion

    #region Transition
    /// <summary>
    /// Leaves the vehicle at once, with no fade, cargo-door closing, camera priority swap or door
    /// sound. Otherwise it follows the same placement and look-target steps as the fade callback in
    /// TransitionToPlayer. With no vehicle even after the fallback, only the on-foot flag, the
    /// delayed animator update, the passenger item update and the UI hide run.
    /// </summary>
    public void ExitVehicleCommand() {
        Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot = true;
        PlayerAudioCollisionHandler.IsInsideVolume = false;
        // Falls back to GameManager's vehicle controller when PlayerManager has none recorded.
        if(Lanmevia.Singleton<PlayerManager>.Instance.Vehicle == null)
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle = Lanmevia.Singleton<GameManager>.Instance.VehicleController;
        if (Lanmevia.Singleton<PlayerManager>.Instance.Vehicle)
        {
            // Marks this transition as the active one until PutInVehicle clears it.
            Lanmevia.Singleton<GameManager>.Instance.ActiveWorldTransition = gameObject;
            var truck = Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic;
            var player = Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.gameObject;
            var vehicleTransform = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.transform;
            
            truck.transform.position = vehicleTransform.position;
            truck.transform.rotation = vehicleTransform.rotation;
            
            // Points every VanTransitionTrigger on the static truck back at this instance, so they
            // refer to the transition the player last left through.
            var vanTriggers = truck.GetComponentsInChildren<VanTransitionTrigger>();
            
            if (vanTriggers != null)
                foreach (var vanTransitionTrigger in vanTriggers)
                    vanTransitionTrigger.TransitionTrigger = this;
            
            Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = false;
            Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = false;
            var col = Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.GetComponent<CinemachineCollider>();
            if (col != null)
                col.enabled = false;
            Lanmevia.Singleton<PlayerManager>.Instance.DisableMailbagVisuals();
            // Hides the drivable vehicle and shows the static truck, placed at the vehicle's pose
            // above, in its place.
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject.SetActive(false);
            truck.gameObject.SetActive(true);
            // The truck's body turns kinematic only after KINEMATIC_DELAY (1 s), not in this
            // frame.
            StartCoroutine(DelayedKinematic(truck.GetComponent<Rigidbody>(), true));
            Resources.UnloadUnusedAssets();
            if (Lanmevia.Singleton<GameManager>.Instance.VehicleCamera &&
                Lanmevia.Singleton<GameManager>.Instance.PlayerCamera)
            {
                Lanmevia.Singleton<GameManager>.Instance.EnableCameraCollider(false);
                Lanmevia.Singleton<GameManager>.Instance.FMODListenerObject.transform.localPosition = Vector3.zero;
            }
            truck.transform.position = vehicleTransform.position;
            truck.transform.rotation = vehicleTransform.rotation;
            truck.gameObject.SetActive(true);
            var vehicle = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject;
            // Probe centres beside the vehicle: SphereCastSideOffset to each side along the
            // vehicle's right axis, raised by SphereCastHeightOffset and pushed forward by
            // SphereCastForwardOffset.
            var left = vehicle.transform.position +
                       -vehicle.transform.right * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastSideOffset +
                       Vector3.up * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastHeightOffset +
                       vehicle.transform.forward * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastForwardOffset;
            var right = vehicle.transform.position +
                        vehicle.transform.right * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastSideOffset +
                        Vector3.up * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastHeightOffset +
                        vehicle.transform.forward * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastForwardOffset;
            // Exit points lie PlayerExitDistance to each side of the truck's pivot. A truck at the
            // origin facing +Z gives leftExit (-1.875, 0, 0) and rightExit (1.875, 0, 0).
            var leftExit = truck.transform.position + -truck.transform.right * PlayerExitDistance;
            var rightExit = truck.transform.position + truck.transform.right * PlayerExitDistance;
            // Physics.OverlapBox reads this as half-extents, so each probe box spans twice
            // SphereCastRadius along every axis.
            var size = Vector3.one * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastRadius;

            // Both entries are rebuilt in magenta on every exit, and the probe methods turn an
            // entry red when it is blocked. ExitVehicle writes into this array, so it must exist
            // before that call.
            if (boxCasts == null)
                boxCasts = new BoxCastGizmo[2];
            boxCasts[0] = new BoxCastGizmo
            {
                color = Color.magenta,
                size = size,
                center = left
            };
            boxCasts[1] = new BoxCastGizmo
            {
                color = Color.magenta,
                size = size,
                center = right
            };

            // Tries the preferred side first. If that side is blocked, the fallback tries left,
            // then right, then the cargo door target; if all of these fail, the player stays where
            // it was.
            if (!ExitVehicle(ExitVehicleSidePreference, player, left, right, leftExit, rightExit))
                ExitVehicleNoPreference(player, left, right, leftExit, rightExit);
            player.SetActive(true);
            if (OnTransitionToPlayer != null)
                OnTransitionToPlayer.Invoke();
            if (OnTransition != null)
                OnTransition( true );
            // Only in the SeasonsGreetings campaign, turns on the delayed cold-breath effect for
            // the on-foot character name passed here.
            if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
                Lanmevia.Singleton<CharacterManager>.Instance.SetColdBreathDelayed("Thomas Weiss", true);
            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Reset();
            // Picks as the player's LookAt the first interactable with a ConversationHandler, or
            // with a MailboxHandler while this component is enabled. Here enabled is this
            // component's own state, copied onto that handler. A MailboxHandler met while this
            // component is disabled is switched off, and the search goes on.
            foreach (var interactable in Interactables)
            {
                ConversationHandler conversation;
                if ((conversation = interactable.GetComponent<ConversationHandler>()) != null)
                {
                    conversation.enabled = enabled;
                    Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt = conversation.transform;
                    break;
                }

                MailboxHandler box;
                if ((box = interactable.GetComponent<MailboxHandler>()) != null)
                {
                    box.enabled = enabled;
                    if (enabled)
                    {
                        // Records the mailbox's street as the last street the player visited.
                        Lanmevia.Singleton<PlayerManager>.Instance.LastStreet =
                            box.MailBox.Address.Street;
                        Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt =
                            box.transform;
                        break;
                    }
                }
            }
        }
        // Package visuals are refreshed one frame later by UpdateAnimatorDelayed.
        StartCoroutine(UpdateAnimatorDelayed());
        Lanmevia.Singleton<PlayerManager>.Instance.UpdatePassengerItem();
        Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
    }

    /// <summary>
    /// Full exit from the vehicle. setPosition false keeps the truck and player in place and skips
    /// the side probes. isStart skips the door sound and listener reset, aims the camera at the
    /// LookAt target and runs the start block at the end. muteAudio only silences the door sound.
    /// ignoreEnablePlayer leaves the player's active state alone, and skipFade runs the callback at
    /// once.
    /// </summary>
    public void TransitionToPlayer(bool setPosition = true, bool isStart = false, bool muteAudio = false, bool ignoreEnablePlayer = false, bool skipFade = false)
    {
        Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot = true;
        PlayerAudioCollisionHandler.IsInsideVolume = false;
        if(Lanmevia.Singleton<PlayerManager>.Instance.Vehicle == null)
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle = Lanmevia.Singleton<GameManager>.Instance.VehicleController;
        if (Lanmevia.Singleton<PlayerManager>.Instance.Vehicle)
        {
            Lanmevia.Singleton<GameManager>.Instance.ActiveWorldTransition = gameObject;
            var truck = Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic;
            var player = Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.gameObject;
            var vehicleTransform = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.transform;
            // Closes a CargoDoor before leaving; FindObjectOfType returns the first one it finds,
            // if any.
            var cargoDoor = FindObjectOfType<CargoDoor>();
            
            if (cargoDoor)
            cargoDoor.Close();
            // The truck is aligned now and again in onFadedOut, because the drivable vehicle stays
            // active until that callback runs.
            if (setPosition)
            {
                truck.transform.position = vehicleTransform.position;
                truck.transform.rotation = vehicleTransform.rotation;
            }
            
            
            var vanTriggers = truck.GetComponentsInChildren<VanTransitionTrigger>();
            if (vanTriggers != null)
                foreach (var vanTransitionTrigger in vanTriggers)
                    vanTransitionTrigger.TransitionTrigger = this;
            
            Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = false;
            Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = false;
            var col = Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.GetComponent<CinemachineCollider>();
            if (col!=null)
                col.enabled = false;
            
            // Hiding the vehicle, placing the player and handing over the camera all happen here,
            // after CameraFadeToBlack finishes, so the swap takes place while the screen is black;
            // with skipFade it runs within this call.
            Action onFadedOut = () =>
            {
                Lanmevia.Singleton<PlayerManager>.Instance.DisableMailbagVisuals();
                Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject.SetActive(false);
                truck.gameObject.SetActive(true);
                Lanmevia.Singleton<PlayerManager>.Instance.UpdatePassengerItem();
                StartCoroutine(DelayedKinematic(truck.GetComponent<Rigidbody>(), true));
                // The door-close sound is attached to the truck's GameObject; it is skipped for
                // start placements and when muteAudio is set.
                if(!isStart && !muteAudio) RuntimeManager.PlayOneShotAttached(audioDoorCloseEvent, truck.gameObject);
                Resources.UnloadUnusedAssets();
                if (Lanmevia.Singleton<GameManager>.Instance.VehicleCamera &&
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera)
                {
                    // Priority 20 against 0 makes the player camera the live Cinemachine camera.
                    // The conversation cameras are also dropped to 0, so none of them stays above
                    // it.
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.Priority = 0;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.Priority = 20;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
                    Lanmevia.Singleton<GameManager>.Instance.EnableCameraCollider(false);
                    // Keeps the FMOD listener offset on a start placement; every other exit
                    // recentres the listener on its parent.
                    if (!isStart)
                    {
                        Lanmevia.Singleton<GameManager>.Instance.FMODListenerObject.transform.localPosition =
                            Vector3.zero;
                    }
                    if(Lanmevia.Singleton<PlayerManager>.Instance.PlayerController!=null)
                    {
                        foreach (var playerControllerConversationCamera in Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.ConversationCameras)
                        {
                            playerControllerConversationCamera.Priority = 0;
                        }
                    }
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.enabled = false;
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.Priority = 0;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.Priority = 20;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = true;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = true;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
                }

                // Placement and probes run only with setPosition; otherwise the player keeps its
                // current position.
                if (setPosition)
                {
                    truck.transform.position = vehicleTransform.position;
                    truck.transform.rotation = vehicleTransform.rotation;
                    truck.gameObject.SetActive(true);
                    var vehicle = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject;
                    var left = vehicle.transform.position +
                               -vehicle.transform.right * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastSideOffset +
                               Vector3.up * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastHeightOffset +
                               vehicle.transform.forward * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastForwardOffset;
                    var right = vehicle.transform.position +
                                vehicle.transform.right * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastSideOffset +
                                Vector3.up * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastHeightOffset +
                                vehicle.transform.forward * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastForwardOffset;
                    var leftExit = truck.transform.position + -truck.transform.right * PlayerExitDistance;
                    var rightExit = truck.transform.position + truck.transform.right * PlayerExitDistance;
                    var size = Vector3.one * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastRadius;

                    if (boxCasts == null)
                        boxCasts = new BoxCastGizmo[2];
                    boxCasts[0] = new BoxCastGizmo
                    {
                        color = Color.magenta,
                        size = size,
                        center = left
                    };
                    boxCasts[1] = new BoxCastGizmo
                    {
                        color = Color.magenta,
                        size = size,
                        center = right
                    };
                    if (!ExitVehicle(ExitVehicleSidePreference, player, left, right, leftExit, rightExit))
                        ExitVehicleNoPreference(player, left, right, leftExit, rightExit);
                }

                if (!ignoreEnablePlayer)
                {
                    player.SetActive(true);
                }
                if (OnTransitionToPlayer != null)
                    OnTransitionToPlayer.Invoke();
                if (OnTransition != null)
                    OnTransition( true );
                
                if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
                    Lanmevia.Singleton<CharacterManager>.Instance.SetColdBreathDelayed("Thomas Weiss", true);
                Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Reset();
                // Uses the same look-target selection as ExitVehicleCommand.
                foreach (var interactable in Interactables)
                {
                    ConversationHandler conversation;
                    if ((conversation = interactable.GetComponent<ConversationHandler>()) != null)
                    {
                        conversation.enabled = enabled;
                        Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt = conversation.transform;
                        break;
                    }

                    MailboxHandler box;
                    if ((box = interactable.GetComponent<MailboxHandler>()) != null)
                    {
                        box.enabled = enabled;
                        if (enabled)
                        {
                            Lanmevia.Singleton<PlayerManager>.Instance.LastStreet =
                                box.MailBox.Address.Street;
                            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt =
                                box.transform;
                            break;
                        }
                    }
                }
                // Calls LookAtDestination(null) before the null check. If no interactable supplied
                // a target, an error is logged and LookAt falls back to the player's
                // CurrentInteractable, or else to this transition's own transform.
                Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAtDestination(null);
                if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt == null)
                {
                    Debug.LogError("PlayerManager.Instance.PlayerController.LookAt is null");
                    if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.CurrentInteractable != null)
                        Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt =
                            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.CurrentInteractable.transform;
                    else
                        Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt = transform;
                }   
                // Start placement: aims the player camera from the player towards LookAt and seeds
                // the mouse orbit from that rotation, with yaw going to OrbitX and pitch to
                // OrbitY.
                if (isStart)
                {
                    var lookAtDir =
                        Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.LookAt.position -
                        player.transform.position;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation =
                        Quaternion.LookRotation(lookAtDir, Vector3.up);
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitX =
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation.eulerAngles.y;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY =
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation.eulerAngles.x;
                    // A pitch above 180 is mapped to a negative value, as on a normal exit.
                    if (Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY > 180f)
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY -= 360f;
                    // lookAtDir is not normalized, so the camera's offset grows with the target's
                    // distance: a target 2 m away with mouseOrbit.Distance 3 puts the camera 6 m
                    // behind the player.
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.position =
                        player.transform.position - lookAtDir *
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.Distance;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation =
                        Quaternion.LookRotation(lookAtDir, Vector3.up);
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mode =
                        PlayerCameraController.Mode.MouseOrbit;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = true;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = true;
                }
                // Normal exit: the player camera starts from the vehicle camera's pose, but stays
                // disabled with its collider off until the fade back to clear finishes.
                if (!isStart)
                {
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = false;
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.enabled = false;
                    // col may still be null from the earlier lookup, so it is fetched again before
                    // being disabled.
                    if (col == null)
                        col = Lanmevia.Singleton<GameManager>.Instance.PlayerCamera
                            .GetComponent<CinemachineCollider>();
                    if (col != null)
                        col.enabled = false;
                
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation =
                        Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.transform.rotation;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitX =
                        Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.transform.rotation.eulerAngles.y;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY =
                        Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.transform.rotation.eulerAngles.x;
                    // eulerAngles.x lies in [0, 360), so a pitch of 350 becomes -10 for OrbitY.
                    if (Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY > 180f)
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mouseOrbit.OrbitY -= 360f;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.position =
                        Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.transform.position;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.transform.rotation =
                        Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.transform.rotation;
                    Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.mode =
                        PlayerCameraController.Mode.MouseOrbit;

                    // Read when this callback runs and passed as the third argument of
                    // CameraWaitAndFadeToClear.
                    var isEvening = EveningMenu.EveningEventActive;
                    // The camera, its controller and its collider are turned back on only in this
                    // completion callback.
                    Lanmevia.Singleton<CameraManager>.Instance.CameraWaitAndFadeToClear(() =>
                    {
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = true;
                        Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = true;
                        if (col != null)
                            col.enabled = true;
                    }, null, isEvening);
                }
            };
            // Without skipFade, everything in onFadedOut happens later, so the code after this
            // block, including the isStart block, runs before it.
            if (skipFade)
                onFadedOut();
            else
                Lanmevia.Singleton<CameraManager>.Instance.CameraFadeToBlack(onFadedOut, 0.6f);
        }
        else
        {
            // Logged with this GameObject as context when no vehicle was found; nothing is
            // swapped, but the start block and the closing calls below still run.
            Debug.LogError("PlayerManager.Instance.Vehicle: " + Lanmevia.Singleton<PlayerManager>.Instance.Vehicle, gameObject);
        }
        // Runs within this call, before a pending fade completes. Enables the player camera and
        // collider, fades to clear, sets hasDoneFirstTransition so that TransitionToVehicle acts
        // from then on, and starts SoundDelay.
        if (isStart)
        {
            
            Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.enabled = true;
            Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = true;
            var col = Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.GetComponent<CinemachineCollider>();
            if (col!=null)
                col.enabled = true;
            Lanmevia.Singleton<CameraManager>.Instance.CameraWaitAndFadeToClear(null, null, false);
            Lanmevia.Singleton<GameManager>.Instance.hasDoneFirstTransition = true;
            StartCoroutine(SoundDelay());
        }
        // Started on GameManager rather than on this component, so the one-frame delay does not
        // depend on this object staying active.
        Lanmevia.Singleton<GameManager>.Instance.StartCoroutine(UpdateAnimatorDelayed());
        Lanmevia.Singleton<PlayerManager>.Instance.UpdatePassengerItem();
        Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
    }

    /// <summary>
    /// Seconds SoundDelay waits before reactivating the FMOD listener object; only the isStart path
    /// starts it.
    /// </summary>
    public float soundDelayTime = 4.0f;

    /// <summary>
    /// Waits on Yielders.Get(KINEMATIC_DELAY), then applies enable to body.isKinematic.
    /// PutInVehicle sets the drivable vehicle's own body non-kinematic directly.
    /// </summary>
    IEnumerator DelayedKinematic(Rigidbody body, bool enable)
    {
        yield return Yielders.Get(KINEMATIC_DELAY);
        body.isKinematic = enable;
    }
    /// <summary>
    /// Distance from the truck's pivot to each side exit point, measured along its right axis.
    /// </summary>
    private const float PlayerExitDistance = 1.875f;
    /// <summary>
    /// Probe boxes from the last exit, with index 0 for left and 1 for right, kept for
    /// OnDrawGizmos.
    /// </summary>
    public BoxCastGizmo[] boxCasts;

    /// <summary>
    /// Tests one side and, if its box overlaps nothing in ExitVehicleLayerMask, moves the player to
    /// that side's exit point and returns true. On any overlap it marks the probe red and returns
    /// false, leaving the player untouched.
    /// </summary>
    private bool ExitVehicle(Side side, GameObject player, Vector3 left, Vector3 right, Vector3 leftExit, Vector3 rightExit)
    {
        var vehicle = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject;
        var size = Vector3.one * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastRadius;
        // In the Classic campaign before day 2, the left side is forced whatever the player
        // steered.
        if (GameManager.CurrentCampaign == Campaign.Classic && Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Day < 2)
            side = Side.Left;
        // None falls through to the left probe, the left exit point and gizmo index 0.
        var castPosition = side == Side.Right ? right : left;
        var exitPosition = side == Side.Right ? rightExit : leftExit;
        var index = side == Side.Right ? 1 : 0;
        var hits = Physics.OverlapBox(castPosition, size, vehicle.transform.rotation,
            Lanmevia.Singleton<PlayerManager>.Instance.ExitVehicleLayerMask.value);
        if (hits == null || hits.Length == 0)
        {
            player.transform.position = exitPosition;
            return true;
        }
        boxCasts[index].color = Color.red;
        return false;
    }
    /// <summary>
    /// Fallback order: left side, then right side, then the PlayerTarget of the first
    /// CargoDoorHandler found. With both sides blocked and no CargoDoorHandler, the player's
    /// position does not change.
    /// </summary>
    private void ExitVehicleNoPreference(GameObject player, Vector3 left, Vector3 right, Vector3 leftExit, Vector3 rightExit)
    {
        var vehicle = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject;
        var size = Vector3.one * Lanmevia.Singleton<PlayerManager>.Instance.SphereCastRadius;
        var hits = Physics.OverlapBox(left, size, vehicle.transform.rotation,
            Lanmevia.Singleton<PlayerManager>.Instance.ExitVehicleLayerMask.value);
        if (hits == null || hits.Length == 0)
        {
            player.transform.position = leftExit;
            return;
        }
        boxCasts[0].color = Color.red;
        hits = Physics.OverlapBox(right, size, vehicle.transform.rotation,
            Lanmevia.Singleton<PlayerManager>.Instance.ExitVehicleLayerMask.value);
        if (hits == null || hits.Length == 0)
        {
            player.transform.position = rightExit;
            return;
        }
        boxCasts[1].color = Color.red;
        var cargoDoor = FindObjectOfType<CargoDoorHandler>();
        if (cargoDoor)
            player.transform.position = cargoDoor.Interactable.PlayerTarget.position;
    }

    /// <summary>
    /// Data for one probe gizmo: center is in world space, and size is drawn as the cube's full
    /// size.
    /// </summary>
    [Serializable]
    public struct BoxCastGizmo
    {
        public Vector3 center;
        public Vector3 size;
        public Color color;
    }

    /// <summary>
    /// Waits one frame, so package visuals update after this frame's activation changes.
    /// </summary>
    private IEnumerator UpdateAnimatorDelayed()
    {
        yield return null;
        Lanmevia.Singleton<PlayerManager>.Instance.UpdatePackageVisuals();
    }

    /// <summary>
    /// FMOD event paths: the open sound plays on the drivable vehicle in PutInVehicle, and the
    /// close sound plays on the static truck in TransitionToPlayer.
    /// </summary>
    private string audioDoorOpenEvent = "event:/Truck/truckdoorOpen";
    private string audioDoorCloseEvent = "event:/Truck/truckdoorClose";
    /// <summary>
    /// Reactivates the FMOD listener object after soundDelayTime seconds, 4 by default.
    /// </summary>
    public IEnumerator SoundDelay()
    {
        yield return new WaitForSeconds(soundDelayTime);
        Lanmevia.Singleton<GameManager>.Instance.FMODListenerObject.SetActive(true);
    }

    /// <summary>
    /// Draws each recorded probe rotated by the current vehicle's rotation, then restores
    /// Gizmos.matrix and Gizmos.color for other gizmos. Reads PlayerManager's Vehicle, so it needs
    /// that singleton and its vehicle to be available.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!DrawGizmos)
            return;
        if (boxCasts != null && boxCasts.Length > 0)
        {
            var color = Gizmos.color;
            var matrix = Gizmos.matrix;
            for (var i = 0; i < boxCasts.Length; i++)
            {
                var cast = boxCasts[i];
                Gizmos.matrix = Matrix4x4.TRS(cast.center,
                    Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.transform.rotation, Vector3.one);
                Gizmos.color = cast.color;
                Gizmos.DrawCube(Vector3.zero, cast.size);
            }
            Gizmos.matrix = matrix;
            Gizmos.color = color;
        }
    }
    /// <summary>
    /// Here enabled is the parameter, which hides the component's enabled property. Each
    /// interactable and its MailboxHandler, ConversationHandler, CargoDoorHandler and
    /// VanTransitionTrigger get the same state. When enabling, LastStreet ends as the street of the
    /// last mailbox in list order.
    /// </summary>
    private void ToggleScripts(bool enabled) {
        foreach (var interactable in Interactables) {
            MailboxHandler box;
            if ((box = interactable.GetComponent<MailboxHandler>()) != null) {
                box.enabled = enabled;
                if (enabled) {
                    Lanmevia.Singleton<PlayerManager>.Instance.LastStreet = box.MailBox.Address.Street;
                }
            }

            ConversationHandler conversation;
            if ((conversation = interactable.GetComponent<ConversationHandler>()) != null) {
                conversation.enabled = enabled;
            }

            CargoDoorHandler cargoDoorHandler;
            if ((cargoDoorHandler = interactable.GetComponent<CargoDoorHandler>()) != null) {
                cargoDoorHandler.enabled = enabled;
            }

            VanTransitionTrigger vanTransitionTrigger;
            if ((vanTransitionTrigger = interactable.GetComponent<VanTransitionTrigger>()) != null) {
                vanTransitionTrigger.enabled = enabled;
            }
            
            interactable.enabled = enabled;
        }

        // Every CameraTransitionTrigger under the parent, inactive ones included, has its
        // GameObject shown or hidden to match.
        var opens = transform.parent.GetComponentsInChildren<CameraTransitionTrigger>(true);
        if (opens == null || opens.Length == 0)
            return;
        for (var i = 0; i < opens.Length; i++) {
            opens[i].gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Puts the player in the vehicle. If already inside and ignoreVehicle is false, callback runs
    /// at once and nothing else happens. Before hasDoneFirstTransition, only the flags, the vehicle
    /// enable and the UI hide run. While paused with the map closed, it returns before hiding the
    /// UI. In both cases callback never runs.
    /// </summary>
    public void TransitionToVehicle(Action callback = null, bool UseFade = true, bool ignoreVehicle = false)
    {
        if (Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle && !ignoreVehicle)
        {
            callback?.Invoke();
            return;
        }

        PlayerAudioCollisionHandler.IsInsideVolume = false;
        Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot = false;
        var vehicle = Lanmevia.Singleton<PlayerManager>.Instance.Vehicle;
        if (vehicle)
        {
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.enabled = true;
            var truck = Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic;
            var player = Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.gameObject;
            // Returns without hiding the UI or running callback.
            if (player == null || truck == null)
            {
                Debug.LogError("Unable to find player/vehicle. Transition failed.");
                return;
            }

            if (Lanmevia.Singleton<GameManager>.Instance.hasDoneFirstTransition)
            {
                if (GameManager.IsGamePaused && !MapBehaviour.IsOpen)
                    return;
                // With UseFade, PutInVehicle runs once the screen is black; without it,
                // PutInVehicle runs now and is told not to fade back to clear.
                if (UseFade)
                    Lanmevia.Singleton<CameraManager>.Instance.CameraFadeToBlack(() => {
                        PutInVehicle(truck, vehicle, player, callback);
                    }, 0.6f);
                else
                    PutInVehicle(truck, vehicle, player, callback, false);
            }
        }
        else
        {
            Debug.LogError("Unable to find vehicle, transition failed.");
        }

        Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
    }

    /// <summary>
    /// Performs the swap into the vehicle; UseFade here only controls the fade back to clear near
    /// the end.
    /// </summary>
    private void PutInVehicle(GameObject truck, VehicleController vehicle, GameObject player, Action callback = null, bool UseFade = true)
    {
        RuntimeManager.PlayOneShotAttached(audioDoorOpenEvent, vehicle.gameObject);
        Resources.UnloadUnusedAssets();
        // A truck still at the origin (within 0.001) is treated as unplaced and takes its pose
        // from the loaded save's VehicleTransform, when load data exists.
        if (Vector3.Distance(truck.transform.position, Vector3.zero) <= 0.001f)
            if (DataManager.CurrentLoad != null)
                if (DataManager.CurrentLoad.GameData != null)
                {
                    truck.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
                    truck.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3());
                }
        // The drivable vehicle takes the truck's pose, becomes active and gets a non-kinematic
        // body, while the truck is hidden.
        vehicle.gameObject.transform.position = truck.transform.position;
        vehicle.gameObject.transform.rotation =
            truck.transform.rotation;
        vehicle.gameObject.SetActive(true);
        truck.gameObject.SetActive(false);
        vehicle.cachedRigidbody.isKinematic = false;
        if (Lanmevia.Singleton<GameManager>.Instance.VehicleCamera &&
            Lanmevia.Singleton<GameManager>.Instance.PlayerCamera)
        {
            Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.enabled = true;
            // Priority 20 against 0 hands the live Cinemachine view back to the vehicle camera.
            Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.Priority = 20;
            Lanmevia.Singleton<GameManager>.Instance.PlayerCamera.Priority = 0;

            if (Lanmevia.Singleton<PlayerManager>.Instance.Debugging)
                Debug.Log("Transition to vehicle camera",
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCamera.VirtualCameraGameObject);
            Lanmevia.Singleton<GameManager>.Instance.EnableCameraCollider(true);
            Lanmevia.Singleton<GameManager>.Instance.PlayerCameraController.enabled = false;
            Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.enabled = true;
            Lanmevia.Singleton<GameManager>.Instance.FMODListenerObject.transform.localPosition = Vector3.zero;
            // If the vehicle camera is farther from the vehicle than its orbit distance, it is
            // reset and then pulled in along the same direction to exactly that distance. With the
            // vehicle at the origin, the camera at (0, 0, 10) and Distance 5, the result is (0, 0,
            // 5).
            if(Vector3.Distance(Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.transform.position, Lanmevia.Singleton<GameManager>.Instance.VehicleController.transform.position) > Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.mouseOrbit.Distance)
            {
                Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.ResetCamera();
                var cameraPosition = Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.transform.position;
                var vehiclePosition = Lanmevia.Singleton<GameManager>.Instance.VehicleController.transform.position;
                var finalPosition = vehiclePosition + (cameraPosition - vehiclePosition).normalized *
                    Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.mouseOrbit.Distance;
                Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.transform.position = finalPosition;
            }
            foreach (var playerControllerConversationCamera in Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.ConversationCameras)
            {
                playerControllerConversationCamera.Priority = 0;
            }
        }

        // The player object goes inactive before the events fire, so OnTransitionToWorld and
        // OnTransition(false) listeners see the player already hidden.
        player.SetActive(false);
        if (OnTransitionToWorld != null)
            OnTransitionToWorld.Invoke();
        if (OnTransition != null)
            OnTransition( false );
        Resources.UnloadUnusedAssets();
        if (UseFade)
            Lanmevia.Singleton<CameraManager>.Instance.CameraWaitAndFadeToClear(null, null, false);
        // Clears the active transition set on exit, then runs callback.
        Lanmevia.Singleton<GameManager>.Instance.ActiveWorldTransition = null;
        callback?.Invoke();
        Lanmevia.Singleton<PlayerManager>.Instance.UpdatePassengerItem();
        // SeasonsGreetings on day 23 only: if the player holds a package and the first package in
        // the mail inventory is a ParcelPieBox, the whole package is removed on entering the
        // vehicle.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Day == 23)
        {
            if(Lanmevia.Singleton<PlayerManager>.Instance.IsHoldingPackage)
            {
                var package =  Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.FirstOrDefault(x => x.IsPackage);
                if(package.Type == Mail.MailType.ParcelPieBox)
                {
                    Debug.Log("Removing Cake Box");
                    Lanmevia.Singleton<PlayerManager>.Instance.RemovePackageFull();
                }
            }
        }
        // In that campaign, turns off the delayed cold-breath effect for the in-truck character
        // name.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
            Lanmevia.Singleton<CharacterManager>.Instance.SetColdBreathDelayed("Thomas Weiss - Truck",false);

    }
    /// <summary>
    /// Called from Update while the vehicle is active. It shows or refreshes the Exit prompt only
    /// when the player has not paused the game and the active vehicle is stopped. When those
    /// conditions fail, it hides the UI unless the elements are already faded.
    /// </summary>
    private void UpdateUI()
    {
        if(MapBehaviour.IsOpen)
            return;
        if(!GameManager.IsGamePausedByPlayer && Lanmevia.Singleton<GameManager>.Instance.VehicleController.gameObject.activeInHierarchy && VehicleController.IsStopped)
        {
            // Parked in the end box with mail delivered: the prompt is left exactly as it is.
            if (PlayerManager.IsParkInEndBox && PlayerManager.HasDeliveredMailForToday)
                return;
            // Hides while the agenda is open or the day is ending. Past the check above,
            // CanExitVehicle is false only during a fade, so the first clause hides the prompt
            // when a fade runs with nothing delivered outside the end box.
            if (!CanExitVehicle && !PlayerManager.IsParkInEndBox && !PlayerManager.HasDeliveredMailForToday || (TimeManager.EndingDay || Lanmevia.Singleton<PlayerAgenda>.Instance.IsOpen))
            {
                Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
                return;
            }
            // When elements are faded, only the key image is swapped; otherwise the full prompt
            // with the Exit label is shown.
            if(currentPositiveActionState != TransitionAction.None) {
                var keyInteract = Lanmevia.Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ExitVehicle);
                if(Lanmevia.Singleton<UserInterfaceManager>.Instance.ElementsFaded) {
                    Lanmevia.Singleton<UserInterfaceManager>.Instance.UpdateUIElementImagePositive(keyInteract);
                }
                else {
                    Lanmevia.Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(InteractionTextPositive, keyInteract);
                }
            }
        }
        else if(!Lanmevia.Singleton<UserInterfaceManager>.Instance.ElementsFaded) {
            Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
        }
        // A running conversation that is not a musing hides the UI last, overriding anything shown
        // above.
        if(CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing) {
            Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
        }
    }

    /// <summary>
    /// Key is the positive image name and value the negative one. Keyboard input, and any source
    /// type other than keyboard or device, gives "E" and "Escape". Device input gives the
    /// controller names with the GetControllerPrefix result in front; a prefix P yields P+"Action1"
    /// and P+"Action4".
    /// </summary>
    public KeyValuePair<string, string> GetInputImageKey()
    {
        if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.KeyBindingSource)
        {
            return new KeyValuePair<string, string>(keyAction1_KeyboardPositive, keyAction1_KeyboardNegative);
        }
        if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource)
        {
            string ctrlPref = LakeExtensions.GetControllerPrefix();
            return new KeyValuePair<string, string>(ctrlPref + keyAction1_ControllerPositive, ctrlPref + keyAction1_ControllerNegative);
        }
        return new KeyValuePair<string, string>(keyAction1_KeyboardPositive, keyAction1_KeyboardNegative);
    }
    /// <summary>
    /// Only Park and None exist; UpdateUI shows the prompt for any value except None.
    /// </summary>
    enum TransitionAction
    {
        Park,
        None
    }
    #endregion
}

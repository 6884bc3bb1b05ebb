/*
 * Drives a cargo door through a PlayerInteractable. A player's input reaches OnInput, which sets
 * the static InventoryOpen flag, notifies OnInventoryOpen subscribers and, for the interact
 * action, runs the action held in currentActionState. Opening only fires the PullUp animation
 * trigger; PlayerManager's cargo events then open the CargoDoor, lock movement and refresh package
 * models, and switch the next action to Close. Closing hides the inventory UI and fires PullDown;
 * the close event shuts the door, restores movement and may start a musing about a held package.
 * SetState keeps currentActionState opposite to the door's IsOpen, and world transitions force the
 * door shut.
 */
using Lanmevia;
using InControl;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;
using UnityEngine.Rendering;
using Utilities;

[RequireComponent(typeof(PlayerInteractable))]
public class CargoDoorHandler : MonoBehaviour
{
    #region variables
    public const string TEXT_OPEN = "Open";

    [HideInInspector]
    public PlayerInteractable Interactable;

    private CargoDoor CargoDoor;

    [Tooltip("Text to describe what we are about to do with this object")]
    public string InspectText = "Look at ";

    [Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
    public string InspectName = "mailbox";

    public WorldSpaceMailTruckInventory UserInterface;

    private const string ANIMATION_KEY_TRIGGER_PULLUP = "PullUp";

    public const string ANIMATION_KEY_TRIGGER_PULLDOWN = "PullDown";

    /// <summary>
    /// Static, so it is shared by every instance; OnInput sets it, TriggerClose clears it, and
    /// Update reads it.
    /// </summary>
    public static bool InventoryOpen;
    public delegate void OnOpenInventory(bool open);
    public static OnOpenInventory OnInventoryOpen;

    /// <summary>
    /// This is the action the next interact performs: Close while the door is open and Open while
    /// it is closed.
    /// </summary>
    public CargoDoorAction currentActionState = CargoDoorAction.Open;

    private bool gameOverlayOpen = false;
    private const string SELECTED_PARCEL_MUSING_KEY = "Selected Parcel Musings";
    #endregion
    private void OnEnable()
    {
        Interactable = GetComponent<PlayerInteractable>();
        CargoDoor = GetComponent<CargoDoor>();
        AddListeners();
        WorldTransition.OnTransition += OnTransition;
        PlatformFunc.PlatformFunctionality.OnGameInterruption += OnGameOverlayActivated;
    }

    /// <summary>
    /// The argument is ignored, so every transition closes the door and re-enables movement.
    /// </summary>
    private void OnTransition(bool transitioningToPlayer)
    {
        CargoDoor.Close();
        SetState();
        PlayerMovementController.AllowInput = true;
    }

    private void OnDisable() {
        // While the application quits, the door is not closed and none of the handlers are
        // removed.
        if (Singleton<GameManager>.applicationIsQuitting) return;
        CargoDoor.Close();
        WorldTransition.OnTransition -= OnTransition;
        // The animation handlers and the interactable listeners added in AddListeners are removed here.
        PlayerManager.OnAnimateCargoOpenDone -= OnAnimateCargoOpenDone;
        PlayerManager.OnAnimateCargoClose -= OnAnimateCargoClose;
        PlayerManager.OnAnimateCargoOpen -= OnAnimateCargoOpen;
        Interactable.OnEnterTrigger.RemoveListener(SetState);
        Interactable.OnExitTrigger.RemoveListener(SetState);
        Interactable.OnInput.RemoveListener(OnInput);
        Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
        PlatformFunc.PlatformFunctionality.OnGameInterruption -= OnGameOverlayActivated;
    }

    /// <summary>
    /// OnEnable calls this. OnDisable removes each of these listeners once, so one call per enable
    /// keeps the two in balance.
    /// </summary>
    public void AddListeners()
    {
        Interactable.OnEnterTrigger.AddListener(SetState);
        Interactable.OnExitTrigger.AddListener(SetState);
        Interactable.OnInput.AddListener(OnInput);
        Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.Interact;
        Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);

        PlayerManager.OnAnimateCargoClose += OnAnimateCargoClose;
        PlayerManager.OnAnimateCargoOpen += OnAnimateCargoOpen;
        PlayerManager.OnAnimateCargoOpenDone += OnAnimateCargoOpenDone;
    }

    private void OnAnimateCargoOpen()
    {
        if (CargoDoor != null)
        {
            CargoDoor.Open();
            // Movement stays locked until OnAnimateCargoClose or OnTransition sets it back to
            // true.
            PlayerMovementController.AllowInput = false;
            UserInterface.UpdatePackageModels();
        }
    }

    public void UpdateUI()
    {
        if (Interactable != null) {
            // The prompt is hidden while the door is open (state Close) or while movement is
            // locked. Otherwise it shows "Open" with the state as an int, so Open sends 1.
            if (currentActionState == CargoDoorAction.Close || !PlayerMovementController.AllowInput) {
                Singleton<UserInterfaceManager>.Instance.Hide();
            } else {
                Interactable.UpdateUI(TEXT_OPEN, (int)currentActionState);
            }
        }
    }

    private void OnAnimateCargoOpenDone()
    {
        // Once the open animation finishes, the next interact closes the door.
        currentActionState = CargoDoorAction.Close;
        Singleton<PlayerManager>.Instance.ResetInteractionDelay();
        Singleton<UserInterfaceManager>.Instance.Hide();
    }

    private void OnAnimateCargoClose()
    {
        // The musing runs only when a package is held and no item is; it uses the address of the
        // first package in MailInventory.
        if (!isHoldingItem && isHoldingPackage)
        {
         CustomDialogueManager.StartMusing(SELECTED_PARCEL_MUSING_KEY, Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.Find(x => x.IsPackage).Address);
        }
        if (CargoDoor != null)
        {
            CargoDoor.Close();
            SetState();
            PlayerMovementController.AllowInput = true;
        }
    }

    private void ExecuteFunction(CargoDoorAction action)
    {
        if (action == CargoDoorAction.None) return;
        // The pending arrival action is cleared even when the interaction check below fails.
        PlayerInteractable.ActionOnArrival = null;
        if (Interactable.IsInteractionAllowed)
        {
            switch (action)
            {
                case CargoDoorAction.Open:
                {
                    if (!CargoDoor.IsOpen)
                    {
                        // This only starts the animation; the door itself opens later, in
                        // OnAnimateCargoOpen.
                        Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator.SetTrigger(ANIMATION_KEY_TRIGGER_PULLUP);
                        Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.NegativeInfinity);
                        Singleton<UserInterfaceManager>.Instance.Hide();
                    }
                    break;
                }
                case CargoDoorAction.Close:
                {
                    if (CargoDoor.IsOpen)
                    {
                        TriggerClose();
                    }
                    break;
                }
                case CargoDoorAction.Inspect:
                    Interactable.Inspect();
                    Singleton<PlayerManager>.Instance.ResetInteractionDelay();
                    break;
                default:
                    break;
            }
            // For Open the door is not open yet, so SetState keeps the state at Open until
            // OnAnimateCargoOpenDone changes it to Close.
            SetState();
        }
    }

    /// <summary>
    /// Both the interact path and Update's close-inventory path use this. The door stays open until
    /// OnAnimateCargoClose runs, so the SetState call below still gives Close.
    /// </summary>
    private void TriggerClose()
    {
        if (UserInterface != null)
        {
            UserInterface.HideUI();
        }
        Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator.SetTrigger(ANIMATION_KEY_TRIGGER_PULLDOWN);
        Singleton<PlayerManager>.Instance.ResetInteractionDelay();
        InventoryOpen = false;
        SetState();
    }

    private bool isHoldingPackage
    {
        get
        {
            // Find returns null when no entry is a package, which makes this false.
            return Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.Find(x => x.IsPackage) != null;
        }
    }


    private bool isHoldingItem
    {
        get
        {
            return Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.Find(x => x.IsItem) != null;
        }
    }

    public void OnInputTypeChanged(BindingSourceType type)
    {
        SetState();
    }

    /// <summary>
    /// Takes the state from the argument, not from the door.
    /// </summary>
    public void SetState(bool open)
    {
        if (open)
        {
            SetStateOpen();
        } else
        {
            SetStateClosed();
        }
    }

    /// <summary>
    /// This overload has no parameters, so it can be added as an interactable trigger and
    /// input-type listener; it reads the door's current IsOpen.
    /// </summary>
    public void SetState()
    {
        if (CargoDoor.IsOpen)
        {
            SetStateOpen();
        } else
        {
            SetStateClosed();
        }
    }

    private void SetStateOpen()
    {
        currentActionState = CargoDoorAction.Close;
        Singleton<UserInterfaceManager>.Instance.Hide();
    }


    private void SetStateClosed()
    {
        currentActionState = CargoDoorAction.Open;
        Interactable.UpdateUI(TEXT_OPEN, (int)currentActionState);
    }

    private void OnGameOverlayActivated(bool interrupted)
    {
        gameOverlayOpen = interrupted;
    }

    private void Update()
    {
        // Releasing the close-inventory binding closes the door only if all of these hold: the
        // flag is set, the door is open, interaction is allowed and the inventory UI root is
        // active.
        if (InventoryOpen && Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.CloseInventory.WasReleased && CargoDoor.IsOpen
            && Interactable.IsInteractionAllowed && UserInterface.UserInterfaceRoot.activeInHierarchy)
        {
            TriggerClose();
        }
    }

    public void OnInput(string action, GameObject obj)
    {
        // Input is ignored unless the player is interacting and the event targets this door's own
        // GameObject.
        if (!(PlayerManager.IsInteracting && object.Equals(obj, this.gameObject))) return;
        // The flag is the inverse of the door's state before the action runs: with the door closed
        // it becomes true. This happens for any action name, not only interact.
        InventoryOpen = !CargoDoor.IsOpen;
        if (OnInventoryOpen != null)
        {
            OnInventoryOpen(InventoryOpen);
        }

        if (action == Singleton<InputManager>.Instance.PlayerInput.Interact.Name) 
        { 
            ExecuteFunction(currentActionState); 
        }
    }

    /// <summary>
    /// The declaration order gives None=0, Open=1, Close=2 and Inspect=3, and these ints go to
    /// Interactable.UpdateUI.
    /// </summary>
    public enum CargoDoorAction
    {
        None,
        Open,
        Close,
        Inspect
    }
}

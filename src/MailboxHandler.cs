/*
 * Drives a mailbox interaction. It listens to the sibling PlayerInteractable's trigger, input and
 * input-type events and to PlayerManager's static animation events, and keeps currentActionState
 * and InteractionText in step with whether the player carries mail addressed to this Mailbox.
 * Interact input runs ExecuteFunction; for Deliver, it finds the matching Mail, swaps in pooled
 * letter models for both the player's hand and the mailbox, and hands the mail to PlayerManager.
 * When the deliver animation event arrives after an accepted delivery, a coroutine flies the
 * letter from the player's letter to the mailbox. Listeners are added in OnEnable and removed in
 * OnDisable.
 */
using System;
using System.Collections;
using ObjectPooling;
using UnityEngine;
using Cinematic;
using InControl;

[RequireComponent(typeof(PlayerInteractable))]
public class MailboxHandler : MonoBehaviour
{
    #region Fields
    public const string DELIVERY_TEXT = "Deliver Mail";
    public const string ANIMATION_KEY_DELIVER = "Deliver";
    public const string ANIMATION_KEY_PICKUP = "Pickup";

    [Tooltip("Text to describe what we are about to do with this object")]
    public string InspectText = "Look at ";
    [Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
    public string InspectName = "mailbox";
    public enum MailboxAction
    {
        None,
        Pickup,
        Deliver,
        Inspect
    }
    /// <summary>
    /// The SetState helpers resolve this value: each resets it to None, then UpdateDeliveryStatus
    /// raises it to Deliver when matching mail is carried. Its int value goes to the UI (None 0,
    /// Pickup 1, Deliver 2, Inspect 3).
    /// </summary>
    public MailboxAction currentActionState = MailboxAction.Deliver;
    [SerializeField] private int minutesForDelivery = 10;

    public string InteractionText = DELIVERY_TEXT;

    public Mailbox MailBox;
    /// <summary>
    /// This is the letter pose captured in OnEnable from the LetterObject assigned in the
    /// Inspector, and LerpLetter flies letters to it.
    /// </summary>
    Vector3 letterTargetPosition = Vector3.zero;
    Quaternion letterTargetRotation = Quaternion.identity;
    PlayerInteractable Interactable;
    /// <summary>
    /// This is set only after PlayerManager accepts a delivery, and OnAnimateDeliver ignores the
    /// animation event until then.
    /// </summary>
    bool hasMailBeenDelivered;
    [Tooltip("A letter or piece of mail that is enabled once this mailbox contains some mail.")]
    public GameObject LetterObject;
    private const string DELIVERED_LETTER_MUSING_KEY = "Delivered Letter Musings";
    #endregion
    #region Unity Methods
    private void OnEnable()
    {
        // MailBox is replaced here by the sibling Mailbox component, overriding any Inspector
        // value. LetterObject must already be assigned, or the pose reads below fail.
        Interactable = GetComponent<PlayerInteractable>();
        MailBox = GetComponent<Mailbox>();
        letterTargetPosition = LetterObject.transform.position;
        letterTargetRotation = LetterObject.transform.rotation;
        AddListeners();
    }

    public void AddListeners()
    {
        Interactable.OnEnterTrigger.AddListener(SetState);
        Interactable.OnExitTrigger.AddListener(SetState);
        Interactable.OnInput.AddListener(OnInput);
        Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
        // Binds the interactable to the Interact action, whose Name OnInput later compares
        // against.
        Interactable.CurrentPlayerAction = InputManager.Instance.PlayerInput.Interact;
        // These PlayerManager events are static, so each subscription is matched in
        // RemoveListeners, which OnDisable calls.
        PlayerManager.OnAnimateMailbox += OnAnimateMailbox;
        PlayerManager.OnAnimateDeliver += OnAnimateDeliver;
    }

    public void RemoveListeners()
    {
        Interactable.OnEnterTrigger.RemoveListener(SetState);
        Interactable.OnExitTrigger.RemoveListener(SetState);
        Interactable.OnInput.RemoveListener(OnInput);
        Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
        PlayerManager.OnAnimateMailbox -= OnAnimateMailbox;
        PlayerManager.OnAnimateDeliver -= OnAnimateDeliver;
    }

    private void OnAnimateDeliver()
    {
        // Every enabled handler hears this static event, so only the one that completed a delivery
        // reacts. It then unsubscribes, so the flight plays once until the component is enabled
        // again.
        if (hasMailBeenDelivered)
        {
            LetterObject.SetActive(true);
            StartCoroutine(LerpLetter(0.5f));
            PlayerManager.OnAnimateDeliver -= OnAnimateDeliver;
        }
    }

    IEnumerator LerpLetter(float duration)
    {
        float i = 0.0f;
        // t advances by deltaTime divided by duration. With duration 0.5, rate is 2, so at 60 fps
        // t gains about 0.033 a frame and reaches 1 after about 30 frames.
        float rate = 1.0f / duration;
        LetterObject.SetActive(true);
        // The flight starts from wherever the player's current letter model is, which
        // GetMailCurrentAddress may just have replaced.
        Vector3 startPosition = PlayerManager.Instance.LetterObject.transform.position;
        Quaternion startRotation = PlayerManager.Instance.LetterObject.transform.rotation;
        // The loop exits after the first frame where t passes 1. Lerp clamps t, so that frame puts
        // the letter exactly at the target before it is hidden.
        while (i <= 1.0f)
        {
            i += Time.deltaTime * rate;
            LetterObject.transform.position = Vector3.Lerp(startPosition, letterTargetPosition, i);
            LetterObject.transform.rotation = Quaternion.Lerp(startRotation, letterTargetRotation, i);
            yield return null;
        }
        LetterObject.SetActive(false);
    }

    private void OnDisable()
    {
        RemoveListeners();
    }

    private void OnAnimateMailbox()
    {
        // Only while the player is in range and interacting does the box toggle, and the new open
        // value then drives the prompt.
        if (Interactable.InRange && PlayerManager.IsInteracting)
        {
            MailBox.ToggleOpenClosed();
            SetState(MailBox.IsOpen);
            PlayerManager.Instance.UpdateMailUI();
        }
    }
    #endregion
    #region Class Methods

    /// <summary>
    /// Gets the players mail object that matches this mailboxes address
    /// Update the letter prefab to be the correct one.
    /// </summary>
    /// <returns>The first instance of the mailUnits found with the matching address.</returns>
    private Mail GetMailCurrentAddress()
    {
        // Takes the first carried mail whose Address equals this mailbox's, so further pieces for
        // the same address stay in the inventory.
        Mail mail = PlayerManager.Instance.DeliveryData.MailInventory.Find(x => x.Address == MailBox.Address);
        // Returns null if no mail matches this address.
        if (mail == null)
            return null;
        // Looks up the prefab by mail type. The ?. leaves prefab null when no entry matches, which
        // leads to the error branch, but the mail is still returned.
        GameObject prefab = PlayerManager.Instance.PackageManager.GetValue().MailPrefabsList.Find(x => x.MailType == mail.Type)?.Prefab;
        if (prefab != null)
        {
            // The hand copy is spawned hidden under the player's LetterParent at the local origin
            // and replaces PlayerManager's LetterObject, which LerpLetter uses as its start point.
            GameObject newLetterPickup = ObjectPoolManager.StaticSpawnObject(prefab);
            if (newLetterPickup != null)
            {
                newLetterPickup.SetActive(false);
                newLetterPickup.transform.SetParent(PlayerManager.Instance.LetterParent.transform);
                newLetterPickup.transform.localPosition = Vector3.zero;
                newLetterPickup.transform.localRotation = Quaternion.Euler(0,0,0);
                Destroy(PlayerManager.Instance.LetterObject);
                PlayerManager.Instance.LetterObject = newLetterPickup;
            }

            // The mailbox copy is shown as a child of this mailbox, keeps the old LetterObject's
            // rotation, and replaces LetterObject.
            GameObject newLetter = ObjectPoolManager.StaticSpawnObject(prefab);
            if (newLetter != null)
            {
                newLetter.SetActive(true);
                newLetter.transform.SetParent(this.transform);
                newLetter.transform.localPosition = Vector3.zero;
                newLetter.transform.localRotation = LetterObject.transform.rotation;
                Destroy(LetterObject);
                LetterObject = newLetter;
            }
        }
        else
        {
            Debug.LogError("Failed to find prefab in dictionary: " + mail.Type);
        }
        return mail;
    }

    /// <summary>
    /// Checks to see if the mail can be delivered, and if so, deliver it.
    /// </summary>
    private void AttemptDelivery()
    {
        // Null here means the player carries nothing for this address, so nothing is changed or
        // animated.
        Mail mail = GetMailCurrentAddress();
        if (mail == null)
        {
            Debug.LogError("Unable to find mail with given address: " + MailBox.Address);
            return;
        }

        // The state advances only when PlayerManager accepts the mail. On refusal, the letter
        // models swapped above stay as they are.
        if (PlayerManager.Instance.DeliverMail(mail, false))
        {
            hasMailBeenDelivered = true;
            // minutesForDelivery (10 by default) is passed as the third QueueTime argument.
            TimeManager.Instance.QueueTime(0, 0, minutesForDelivery);
            currentActionState = MailboxAction.None;
            // Recomputes the prompt, which stays on Deliver if other mail for this address
            // remains.
            SetState(MailBox.IsOpen);
            PlayerManager.Instance.UpdateMailUI();

            CustomDialogueManager.StartMusing(DELIVERED_LETTER_MUSING_KEY, MailBox.Address);
        }
    }

    public void OnInputTypeChanged( BindingSourceType type)
    {
        SetState();
    }

    /// <summary>
    /// Decides what which method do call depending on the mode.
    /// </summary>
    /// <param name="action">The mode used to determine how to interact.</param>
    private void ExecuteFunction(MailboxAction action)
    {
        // None means no prompt is offered, so input is ignored.
        if (action == MailboxAction.None)
            return;

        PlayerInteractable.ActionOnArrival = null;
        // Nothing happens while interaction is disallowed or the player is holding a package.
        if (Interactable.IsInteractionAllowed && !PlayerManager.Instance.IsHoldingPackage)
        {
            switch (action)
            {
                case MailboxAction.Pickup:
                    PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger(ANIMATION_KEY_PICKUP);
                    SetState(MailBox.IsOpen);
                    break;

                case MailboxAction.Deliver:
                    AttemptDelivery();
                    // The deliver trigger fires whether or not AttemptDelivery succeeded.
                    // OnAnimateDeliver moves the letter only if hasMailBeenDelivered is set.
                    PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger(ANIMATION_KEY_DELIVER);
                    break;
                case MailboxAction.Inspect:
                    Interactable.Inspect();
                    SetState(MailBox.IsOpen);
                    break;
            }
            // This runs after every allowed action, and then the prompt is refreshed from the
            // current open state.
            PlayerManager.Instance.ResetInteractionDelay();
            SetState(MailBox.IsOpen);
        }
    }

    public void SetState()
    {
        // While the cargo inventory is open or the player is not on foot, this overload leaves the
        // prompt untouched; SetState(bool) has no such check.
        if (CargoDoorHandler.InventoryOpen || !GameManager.Instance.playerIsOnFoot)
        {
            return;
        }

        if (MailBox.IsOpen)
            SetStateOpen();
        else
            SetStateClosed();
        // The prompt text and the action, as an int, go to the interactable's UI together.
        Interactable.UpdateUI(InteractionText, (int)currentActionState);
    }

    /// <summary>
    /// The caller supplies the open state, for example right after OnAnimateMailbox toggles the
    /// box.
    /// </summary>
    public void SetState(bool open)
    {
        if (open)
            SetStateOpen();
        else
            SetStateClosed();
        Interactable.UpdateUI(InteractionText, (int)currentActionState);
    }

    private void SetStateOpen()
    {
        // While the inventory is open, the open state keeps its previous action and text.
        if (CargoDoorHandler.InventoryOpen)
            return;

        currentActionState = MailboxAction.None;
        InteractionText = string.Empty;
        UpdateDeliveryStatus();
    }

    private void SetStateClosed()
    {
        currentActionState = MailboxAction.None;
        InteractionText = string.Empty;
        // Closing hides the mailbox letter, while opening leaves its visibility as it is.
        LetterObject.SetActive(false);
        UpdateDeliveryStatus();
    }

    private void UpdateDeliveryStatus()
    {
        // Scans until the first carried mail addressed here. Holding a package blocks the Deliver
        // offer, so the state stays None.
        for (int i = 0; i < PlayerManager.Instance.DeliveryData.MailInventory.Count; i++)
        {
            if (PlayerManager.Instance.DeliveryData.MailInventory[i].Address == MailBox.Address && !PlayerManager.Instance.IsHoldingPackage)
            {
                currentActionState = MailboxAction.Deliver;
                InteractionText = DELIVERY_TEXT;
                LetterObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Called when the PlayerInteractable reports input.
    /// From here we check what mode we're using, as well as what button is bound to it and execute based
    /// off of those criteria.
    /// </summary>
    public void OnInput(string action, GameObject obj)
    {
        if (CargoDoorHandler.InventoryOpen)
            return;

        // Acts only when the reported object is this GameObject, an interaction is under way and
        // the action name matches the Interact binding's name.
        if (PlayerManager.IsInteracting && Equals(obj, gameObject) && action == InputManager.Instance.PlayerInput.Interact.Name)
        {
            ExecuteFunction(currentActionState);
        }
    }
    #endregion
}

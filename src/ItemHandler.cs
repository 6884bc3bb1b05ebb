/*
 * Turns a PlayerInteractable's events into item actions. Entering or leaving its range and
 * input-type changes refresh the prompt, and an Interact input on this object runs the action in
 * currentActionState. Listeners are attached in OnEnable and detached in OnDisable, and every step
 * is skipped while the cargo inventory is open.
 */
using PixelCrushers;
using Lanmevia;
using Lanmevia.Attributes;
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(PlayerInteractable))]
[RequireComponent(typeof(ItemInteractable))]
public class ItemHandler : MonoBehaviour
{
    public string InteractionText = string.Empty;

    public enum ItemAction
    {
        None,
        Interact,
        Inspect
    }

    [Tooltip("Text to describe what we are about to do with this object")]
    public string InspectText = "Look at ";

    [Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
    public string InspectName = "mailbox";

    /// <summary>
    /// Sent to the UI as an int: None 0, Interact 1, Inspect 2.
    /// </summary>
    public ItemAction currentActionState;

    //Components
    PlayerInteractable Interactable;

    private void OnEnable()
    {
        // AddListeners uses this field, so it must run after this assignment.
        Interactable = GetComponent<PlayerInteractable>();
        AddListeners();
    }

    private void OnDisable()
    {
        Interactable.OnEnterTrigger.RemoveListener(SetState);
        Interactable.OnExitTrigger.RemoveListener(SetState);
        Interactable.OnInput.RemoveListener(OnInput);
        Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
    }

    public void AddListeners()
    {
        Interactable.OnEnterTrigger.AddListener(SetState);
        Interactable.OnExitTrigger.AddListener(SetState);
        Interactable.OnInput.AddListener(OnInput);
        Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
        Interactable.CurrentPlayerAction = InputManager.Instance.PlayerInput.Interact;
    }

    public void OnInputTypeChanged(BindingSourceType type)
    {
        SetState();
    }

    private void ExecuteFunction(ItemAction action)
    {
        if (action == ItemAction.None)
            return;

        // Cleared for every action other than None, even when interaction is not allowed.
        PlayerInteractable.ActionOnArrival = null;

        if (Interactable.IsInteractionAllowed)
        {
            switch (action)
            {
                // Interact has no effect of its own here; only the delay reset and prompt refresh
                // below apply.
                case ItemAction.Interact:
                    break;

                case ItemAction.Inspect:
                    {
                        Interactable.Inspect();
                        break;
                    }

                default:
                    break;
            }

            PlayerManager.Instance.ResetInteractionDelay();
            SetState();
        }
    }

    public void SetState()
    {
        if (CargoDoorHandler.InventoryOpen)
            return;
        
        Interactable.UpdateUI(InteractionText, (int)currentActionState);
    }

    public void OnInput(string action, GameObject obj)
    {
        if (CargoDoorHandler.InventoryOpen)
            return;
        
        // Ignores input aimed at other objects and any action other than Interact.
        if (Equals(obj, gameObject) && action == InputManager.Instance.PlayerInput.Interact.Name)
        {
            ExecuteFunction(currentActionState);
        }
    }
}

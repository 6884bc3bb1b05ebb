using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Script to set the SelectedObject reference in the FirstSelectedInputHandler, no manual work
/// needed because the rest is automatic.
/// </summary>
[DefaultExecutionOrder(1)]
public class SetSelectedObject : MonoBehaviour
{
    public SetSelectedObject()
    {
    }

    /// <summary>
    /// Shared across all instances: the one that last took the selection, and the priority bar
    /// others must meet.
    /// </summary>
    private static SetSelectedObject currentSelectedObject;
    [Range(0, 100)] public int Priority = 100;
    [HideInInspector] private bool shouldUpdate = false;

    public void SetShouldUpdate(bool shouldUpdate)
    {
        this.shouldUpdate = shouldUpdate;
    }

    private void OnEnable()
    {
        CheckSelection();

        InputTypeBroadcaster.Instance.LastInputTypeChanged += OnActiveDeviceChanged;
    }

    private void OnDisable()
    {
        // Releases the slot so the next enabled element can select without comparing priority.
        if (currentSelectedObject == this)
            currentSelectedObject = null;

        // Skips unsubscribing during quit so the broadcaster is not touched while it may already
        // be gone.
        if (!InputTypeBroadcaster.applicationIsQuitting)
        {
            if (InputTypeBroadcaster.HasInstance && InputTypeBroadcaster.Instance != null)
                InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnActiveDeviceChanged;
        }
    }

    private void LateUpdate()
    {
        if (shouldUpdate)
        {
            shouldUpdate = false;
            CheckSelection();
        }
    }

    /// <summary>
    /// If the last input type is a gamepad, then we need a new check. 
    /// If we check at every moment of mouse movement, we will activate and deactivate in the animations of the cursor
    /// </summary>
    /// <param name="type">New last input type</param>
    private void OnActiveDeviceChanged(BindingSourceType type)
    {
        // When nothing is selected, selection is retried in LateUpdate rather than now.
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
        {
            shouldUpdate = true; // Image active check can't be done in this frame, so feed it to LateUpdate
            return;
        }

        if (EventSystem.current.currentSelectedGameObject.TryGetComponent(out Selectable selectable))
        {
            // A selected element with no navigation cannot be moved off by gamepad, so selection
            // is retried.
            if (selectable.navigation.mode == Navigation.Mode.None)
            {
                shouldUpdate = true; // Image active check can't be done in this frame, so feed it to LateUpdate
                return;
            }
        }
        else
        {
            shouldUpdate = true; // Image active check can't be done in this frame, so feed it to LateUpdate
        }
    }

    public void CheckSelection()
    {
        if (currentSelectedObject == null)
        {
            Select();
            return;
        }

        // Equal priority wins, so of two elements with the same value the later one to check takes
        // the selection.
        if (Priority >= currentSelectedObject.Priority)
        {
            Select();
        }
    }

    private void Select()
    {
        if (EventSystem.current != null)
        {
            // Clearing first makes the event system treat reselecting the same object as a fresh
            // selection.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(gameObject);
            currentSelectedObject = this;
        }
    }
}

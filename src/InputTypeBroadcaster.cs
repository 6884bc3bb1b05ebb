using Lanmevia;
using InControl;
using System;
using UnityEngine;
/// <summary>
/// Handles the transmission of input type changed event.
/// </summary>
public class InputTypeBroadcaster : Singleton<InputTypeBroadcaster>
{
    /// <summary>
    /// The last input type changed event.
    /// </summary>
    public event Action<BindingSourceType> LastInputTypeChanged;
    /// <summary>
    /// Forwards InControl's static input-type event to this instance and, if present, to the
    /// controller image library.
    /// </summary>
    private void OnEnable()
    {
        SubscribeToLastInputTypeChanged();
        if (ControllerImageLibrary.HasInstance)
        {
            LastInputTypeChanged += ControllerImageLibrary.Instance.OnLastInputTypeChanged;
        }
    }

    /// <summary>
    /// Subscribes to last player action set input type changed.
    /// </summary>
	public void SubscribeToLastInputTypeChanged()
    {
        // Subscribing with +=, so every call adds another handler; InputManager.ResetToDefault
        // calls this again after each reset, and each extra handler makes listeners receive the
        // event once more.
        PlayerActionSet.LastInputTypeChanged += InvokeLastInputTypeChanged;
    }

    /// <summary>
    /// Invokes the last input type changed delegate.
    /// </summary>
    /// <param name="inputType"></param>
    private void InvokeLastInputTypeChanged(BindingSourceType inputType)
    {
        LastInputTypeChanged?.Invoke(inputType);
    }

    private void OnDestroy()
    {
        PlayerActionSet.LastInputTypeChanged -= InvokeLastInputTypeChanged;
        // Drops all external subscribers along with the static handler so none outlive this
        // object.
        LastInputTypeChanged = null;
    }

}

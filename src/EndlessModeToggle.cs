/*
 * Mirrors a UI Toggle into GameManager.EndlessMode. The value is copied when the component is
 * enabled and on each change, and every change also raises the static onEndlessModeToggleChange
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class EndlessModeToggle : MonoBehaviour
{
    public delegate void OnEndlessModeToggleChange();
    public static event OnEndlessModeToggleChange onEndlessModeToggleChange;

    private Toggle _toggle;
    private Toggle Toggle
    {
        get
        {
            if (_toggle == null) _toggle = GetComponent<Toggle>();
            return _toggle;
        }
    }

    private void OnEnable()
    {
        Toggle.onValueChanged.AddListener(OnValueChanged);
        // Copies the starting state, since onValueChanged only reports later changes.
        GameManager.EndlessMode = Toggle.isOn;
        Debug.Log("Endless mode: " + (GameManager.EndlessMode ? "Enabled" : "Disabled"));
    }

    private void OnDisable()
    {
        // Removing the listener pairs with OnEnable, so re-enabling does not register it twice.
        Toggle.onValueChanged.RemoveListener(OnValueChanged);
    }

    public void RaiseOnEndlessModeToggleChange()
    {
        onEndlessModeToggleChange?.Invoke();
    }

    public void OnValueChanged(bool value)
    {
        GameManager.EndlessMode = value;
        Debug.Log("Endless mode: " + (GameManager.EndlessMode ? "Enabled" : "Disabled"));
        RaiseOnEndlessModeToggleChange();
    }

}

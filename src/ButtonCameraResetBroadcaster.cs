/*
 * Raises a static OnClicked event whenever the assigned button is clicked, so any number of
 * listeners can react without holding a reference to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonCameraResetBroadcaster : MonoBehaviour
{
    public Button Button;

    public delegate void ClickAction();

    public static event ClickAction OnClicked;

    private void OnEnable()
    {
        Button.onClick.AddListener(BroadcastCameraReset);
    }

    public void BroadcastCameraReset()
    {
        OnClicked?.Invoke();
    }
}

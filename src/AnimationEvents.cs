/*
 * Handles the key points of the map's open and close animations, keeping MapBehaviour's open and
 * transitioning flags, the game pause and the map canvas in step. Opening sets both flags and
 * pauses the game. OnMapShown clears transitioning. Closing sets transitioning and unpauses.
 * OnMapHidden clears both flags and deactivates the canvas.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Events;

public class AnimationEvents : MonoBehaviour
{
    #region Private Variables

    [SerializeField] private MapController mapController;

    #endregion

    #region Unity Functions

    private void OnEnable()
    {
        // Uses a MapController on the same object when none is assigned in the inspector.
        if (mapController == null)
            mapController = GetComponent<MapController>();

    }

    #endregion

    #region Public Functions


    public void OnMapHidden()
    {
        MapBehaviour.IsOpen = false;
        MapBehaviour.IsTransistioning = false;

        mapController.CanvasGroup.gameObject.SetActive(false);
    }

    public void OnMapShown()
    {
        MapBehaviour.IsTransistioning = false;
    }

    public void OnStartHidding()
    {
        Singleton<UserInterfaceManager>.Instance.Hide();
        MapBehaviour.IsTransistioning = true;
        Singleton<GameManager>.Instance.UnpauseGame(false);
    }

    public void OnStartMapShow()
    {
        Singleton<UserInterfaceManager>.Instance.Hide();
        Singleton<GameManager>.Instance.PauseGame(false);
        MapBehaviour.IsOpen = true;
        MapBehaviour.IsTransistioning = true;
        mapController.CanvasGroup.gameObject.SetActive(true);
    }

    #endregion
}

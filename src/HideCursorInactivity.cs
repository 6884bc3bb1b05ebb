/*
 * Each frame, Update walks a priority chain to decide whether the cursor shows. Controller input
 * hides it, and being before a game or quitting to the menu shows it. Pause or an open inventory
 * shows it, unless the map or agenda is open. An open map or the static HideCursor hides it, then
 * idle timing and finally conversation state decide. SetMouseVisible applies visibility and lock
 * mode and raises OnCursorUpdate on every call, even when nothing changed, so listeners always
 * receive the current state. OnEnable registers this instance with MapController, and Update
 * re-registers it whenever that reference is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Hides the cursor after a certain amount of time of staying idle. This helps with a more cinematic
/// experience while watching the game play.
/// 
/// you can make the mouse visible/not visible by setting the static HideCursor field
/// </summary>
public class HideCursorInactivity : MonoBehaviour
{
    #region Fields
    public float HideAfterSeconds = 3;

    private float timeSpentIdle;

    [Tooltip("Hide the mouse if inactive for x amount of time.")]
    public bool HideWhenIdle;

    [Tooltip("Hide the mouse if last used device was a controller.")]
    public bool HideWhenUsingDevice = true;
    
    private Vector3 previousMousePosition = Lanmevia.Extensions.Zero;
    private bool mouseIsIdle;
    public bool HideCursorInEditor = true;

    public static bool HideCursor;
    #endregion

    private void OnEnable()
    {
        MapController.hideCursorInactivity = this;
    }

    public bool IsConversationActive => CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing;

    #region Update loop
    private void Update()
    {
        // True when the rebinding action set last saw input from a device binding rather than
        // keyboard or mouse.
        bool usingDevice = Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == InControl.BindingSourceType.DeviceBindingSource;

        if (HideWhenUsingDevice && usingDevice)
        {
            if (Cursor.visible)
                SetMouseVisible(false);

            return;
        }

        if (!GameManager.IsGameStarted || GameManager.IsQuittingToMenu)
        {
            SetMouseVisible(true);
            return;
        }

        if (GameManager.applicationIsQuitting)
            return;

        if (GameManager.IsGamePaused || CargoDoorHandler.InventoryOpen)
        {
            // If the map is open, the agenda is open, or no agenda instance exists, this branch
            // does not return, and the later checks decide instead.
            if (!MapBehaviour.IsOpen && PlayerAgenda.HasInstance && !PlayerAgenda.Instance.IsOpen)
            {
                SetMouseVisible(true);
                return;
            }
        }

        if (MapBehaviour.IsOpen || HideCursor)
        {
            SetMouseVisible(false);
            return;
        }

        if (HideWhenUsingDevice && usingDevice)
            mouseIsIdle = true;
        else if (HideWhenIdle)
            mouseIsIdle = Input.mousePosition == previousMousePosition;

        if (mouseIsIdle && HideWhenIdle)
        {
            // With HideAfterSeconds at 3, deltaTime accumulates until the total passes 3. The
            // timer then resets to 0 and the cursor hides, so counting starts over on the next
            // idle frame.
            if (timeSpentIdle <= HideAfterSeconds)
                timeSpentIdle += Time.deltaTime;
            else if (timeSpentIdle > HideAfterSeconds)
            {
                timeSpentIdle = 0;
                SetMouseVisible(false);
                return;
            }
        }
        else if (!mouseIsIdle && HideWhenIdle)
        {
            SetMouseVisible(true);

            // Stored only when movement is detected, so the next idle check compares against this
            // position.
            previousMousePosition = Input.mousePosition;
            return;
        }

        if (MapController.hideCursorInactivity == null)
            MapController.hideCursorInactivity = this;

        // Reached when the idle timer is still counting or HideWhenIdle is off; in the second case
        // the cursor stays hidden outside conversations.
        if (CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing)
            SetMouseVisible(true);
        else
            SetMouseVisible(false);
    }
    #endregion

    public delegate void CursorStateChange(bool visible);
    public static event CursorStateChange OnCursorUpdate;
    public void SetMouseVisible(bool visible, bool lockState = false)
    {
        if (Cursor.visible != visible)
        {
            Cursor.visible = visible;
            // Visible always unlocks. Hidden locks when lockState is true and is otherwise
            // confined to the window.
            Cursor.lockState = visible ? CursorLockMode.None : lockState ? CursorLockMode.Locked : CursorLockMode.Confined;

            if(!visible)
            { 
                //There are mouse interactions that do not refresh a valid mouse-hover, so we put mouse-out here
                PointerEventData pointerEventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                List<RaycastResult> results = new List<RaycastResult>();

                if (EventSystem.current != null)
                {
                    EventSystem.current.RaycastAll(pointerEventData, results);
                }
            }
        }
        // Raised outside the change check, so repeated calls with the same value still notify
        // subscribers each time.
        OnCursorUpdate?.Invoke(Cursor.visible);
    }
}

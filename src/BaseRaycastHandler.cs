using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(GraphicRaycaster))]
/// <summary>
/// Enables/disables a graphicraycaster based off the visibility of the Cursor
/// 
/// It is a way to tell our UI elements not to get visited while the cursor is not visible
/// </summary>

public class BaseRaycastHandler : MonoBehaviour
{
    private GraphicRaycaster _raycaster;

    private GraphicRaycaster Raycaster
    {
        get 
        { 
            if (_raycaster== null)
            {
                _raycaster = GetComponent<GraphicRaycaster>();
            }
                
            return _raycaster; 
        }
    }

    private void OnEnable()
    {
        // Applies the current visibility at once, so the state is right before the first event.
        HideCursorInactivity.OnCursorUpdate += UpdateState;
        UpdateState(Cursor.visible);
    }

    private void OnDisable()
    {
        // The event is static and would keep a reference to this handler after it is disabled.
        HideCursorInactivity.OnCursorUpdate -= UpdateState;
    }

    private void UpdateState(bool visible)
    {
        // With the cursor hidden, pointer raycasts no longer reach this canvas.
        Raycaster.enabled = visible;
    }
}

/*
 * Keeps an IMGUI debug window alive across scene loads and lets the user resize it by dragging a
 * handle in its bottom-right corner. DrawWindow is a window callback: it draws the content and
 * sets resizingWindow when a mouse press lands on the handle. ResizeWindow then resizes the
 * window, using the vertical mouse movement that UpdateMouseDelta records. For the height change
 * to match the current event, UpdateMouseDelta must run before ResizeWindow.
 */
using FMOD;
using Debug = UnityEngine.Debug;
using UnityEngine;
using FMOD.Studio;
using System;


public class FMODMemoryDebugger : MonoBehaviour
{
    /// <summary>
    /// Rect(0, 0, 450, 850) places the window in the top-left corner, 450 wide and 850 tall.
    /// </summary>
    private Rect windowRect = new Rect(0, 0, 450, 850);
    [SerializeField] private bool displayWindow = true;
    private bool resizingWindow;
    // mouse
    private Vector2 oldMousePosition = Vector2.zero;
    private Vector2 currentMousePosition = new Vector2(-999, -999);
    /// <summary>
    /// Vertical mouse movement only, between the two most recent UpdateMouseDelta calls.
    /// </summary>
    private float mouseDelta;
    // position
    private const float ResizeButtonWidth = 25f;
    private const float Spacing = 10f;
    private string windowTitle = "FMOD Memory Debugging";
    private void Awake()
    {
        // Passing the component marks its whole GameObject to survive scene loads.
        DontDestroyOnLoad(this);
    }

    private void UpdateMouseDelta()
    {
        currentMousePosition = Event.current.mousePosition;
        mouseDelta = currentMousePosition.y - oldMousePosition.y;
        oldMousePosition = currentMousePosition;
    }

    private void ResizeWindow()
    {
        // rawType still reports the release after another control has used the event, so releasing
        // the button always ends the resize.
        if (Event.current.rawType == EventType.MouseUp)
        {
            resizingWindow = false;
        }

        if (resizingWindow)
        {
            // Adds 12.5, half of ResizeButtonWidth, so the window edge stays centred under the
            // cursor on the handle rather than at the cursor's x.
            windowRect.width = Event.current.mousePosition.x - windowRect.x + 12.5f;
            // Height grows or shrinks by the vertical movement since the last update, not by the
            // absolute cursor position.
            windowRect.height = windowRect.height + mouseDelta;
        }
    }

    private void DrawWindow(int ID)
    {
        // Window-local 25 by 25 square in the bottom-right corner, rebuilt each call so it follows
        // the current size.
        var resizeRect = new Rect(windowRect.width - ResizeButtonWidth, windowRect.height - ResizeButtonWidth, ResizeButtonWidth, ResizeButtonWidth);
        if (Event.current.type == EventType.MouseDown && resizeRect.Contains(Event.current.mousePosition))
        {
            resizingWindow = true;
        }
        GUILayout.Label("Memory: ");

        //Resize button
        GUI.Label(resizeRect, "`∆");
        // Only the top 20 pixels act as the title bar for dragging, and the width of 10000 covers
        // any window width.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
    }
}

/*
 * Shows the prompt sprite for the map zoom-in or zoom-out action, chosen by ShowZoomIn, and
 * redraws it whenever the base class reports an input type change.
 */
using Lanmevia;
using UnityEngine;

public class DisplayZoomInput : BaseUpdateInputDisplay
{
    [Tooltip("Show zoom in controls. Otherwise will show zoom out controls")]
    public bool ShowZoomIn;
    
    public override void UpdateImage()
    {
        // Does nothing if the library is missing or quitting, so the last sprite stays in place.
        if (Singleton<ControllerImageLibrary>.HasInstance && !Singleton<ControllerImageLibrary>.applicationIsQuitting)
        {
            if (ShowZoomIn)
                Sprite.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.MapZoomIn);
            else
                Sprite.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.MapZoomOut);
        }
    }
}

/*
 * Shows input-device-specific art: either a sprite on this object's Image or one of several
 * GameObjects, chosen from the device the player last used. On enable it subscribes to the
 * broadcaster's LastInputTypeChanged event and at once applies the input manager's current last
 * input type, so the display is right before any new input arrives. On disable it unsubscribes.
 * Type selects the path: Sprite assigns one of the imageCombo sprites, and GameObject toggles the
 * objectCombo objects and records the one left active. Gamepad input is further split by
 * LakeExtensions.GetControllerType into PlayStation or generic controller art. GetSpriteWidth
 * reports the pixel width of whatever is currently shown.
 */
using System;
using Lanmevia;
using InControl;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class DeviceImageCombo
{
    public BindingSourceType type;

    /// <summary>
    /// Used for any binding source other than device, key or mouse; objectDefault plays the same
    /// role for objects.
    /// </summary>
    public Sprite spriteDefault;
    public Sprite spriteKeyboard;
    public Sprite spriteController;
    public Sprite spriteControllerPS;
}

[Serializable]
public class DeviceObjectCombo
{
    public BindingSourceType type;

    public GameObject objectDefault;
    public GameObject objectKeyboard;
    public GameObject objectController;
    public GameObject objectControllerPS;
}

/// <remarks>
/// Assumes that image display only needs swap on button presses.
/// </remarks>

public class DeviceImageSwap : UnityEngine.MonoBehaviour
{
    public enum SwapType
    {
        Sprite,
        GameObject,
    }

    public SwapType Type;

    public DeviceImageCombo imageCombo;
    public DeviceObjectCombo objectCombo;

    /// <summary>
    /// Filled lazily by the Sprite property.
    /// </summary>
    private UnityEngine.UI.Image _sprite;

    /// <summary>
    /// Object switched on by the last SwapObject call. It stays null until the first swap in
    /// GameObject mode, and GetSpriteWidth reads it.
    /// </summary>
    private UnityEngine.GameObject activeObjectCombo = null;

    private bool IsTypeSprite => Type == SwapType.Sprite;
    private bool IsTypeObject => Type == SwapType.GameObject;

    private UnityEngine.UI.Image Sprite
    {
        get
        {
            // Unity treats a destroyed Image as equal to null, so the lookup runs again in that
            // case.
            if (_sprite == null)
            {

                _sprite = GetComponent<UnityEngine.UI.Image>();
            }
            return _sprite;
        }
    }



    private void OnEnable()
    {
        // Subscribing before the direct call keeps later changes from being missed; the direct
        // call sets the initial look.
        Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged += OnInputTypeChanged;
        OnInputTypeChanged(Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType);
    }

    private void OnDisable()
    {
        ClearEvents();
    }

    private void ClearEvents()
    {
        // Unsubscribes only when the application is not quitting and a broadcaster instance
        // exists, so shutdown does not access Instance from here.
        if (Singleton<InputTypeBroadcaster>.applicationIsQuitting == false)
        {
            if (Singleton<InputTypeBroadcaster>.HasInstance && Singleton<InputTypeBroadcaster>.Instance != null)
            {
                Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged -= OnInputTypeChanged;
            }
        }
    }

    private void OnInputTypeChanged(BindingSourceType type)
    {
        // None leaves the current sprite or objects as they are.
        if (type == BindingSourceType.None)
            return;

        if (Type == SwapType.Sprite)
        {
            SwapSprite(type);
        }
        else
        {
            SwapObject(type);
        }
    }

    private void SwapSprite(BindingSourceType type)
    {
        // Device bindings mean a gamepad, and the controller type chooses PlayStation art over the
        // generic controller art.
        if (type == BindingSourceType.DeviceBindingSource)
        {
            if (LakeExtensions.GetControllerType() ==
                LakeExtensions.ControllerType.Playstation)
            {

                Sprite.sprite = imageCombo.spriteControllerPS;
            }
            else
            {

                Sprite.sprite = imageCombo.spriteController;
            }
        }
        else
        if (type == BindingSourceType.KeyBindingSource || type == BindingSourceType.MouseBindingSource)
        {
            Sprite.sprite = imageCombo.spriteKeyboard;
        }
        else
        {
            Sprite.sprite = imageCombo.spriteDefault;
        }
    }
    /// <summary>
    /// In GameObject mode this reads an Image on the active object, and returns 0 if there is no
    /// active object or it has no Image.
    /// </summary>
    public float GetSpriteWidth()
    {
        if (Type == SwapType.Sprite)
        {
            return Sprite.sprite.rect.width;
        }
        else
        {
            if (activeObjectCombo != null)
            {
                Image spriteObj = activeObjectCombo.GetComponent<Image>();

                if (spriteObj != null)
                {
                    return spriteObj.sprite.rect.width;
                }
            }
        }
        return 0;
    }
    private void SwapObject(BindingSourceType type)
    {
        // Reset first; each branch below assigns it again.
        activeObjectCombo = null;

        if (type == BindingSourceType.DeviceBindingSource)
        {
            objectCombo.objectKeyboard.SetActive(false);

            // If the default slot holds the controller object, it is left for the controller
            // branch below to set.
            if (objectCombo.objectDefault != objectCombo.objectController)
            {
                objectCombo.objectDefault.SetActive(false);
            }

            if (LakeExtensions.GetControllerType() ==
                LakeExtensions.ControllerType.Playstation)
            {
                objectCombo.objectController.SetActive(false);
                objectCombo.objectControllerPS.SetActive(true);

                activeObjectCombo = objectCombo.objectControllerPS;
            }
            else
            {
                objectCombo.objectController.SetActive(true);
                objectCombo.objectControllerPS.SetActive(false);

                activeObjectCombo = objectCombo.objectController;
            }
        }
        else
        if (type == BindingSourceType.KeyBindingSource || type == BindingSourceType.MouseBindingSource)
        {
            objectCombo.objectController.SetActive(false);
            objectCombo.objectControllerPS.SetActive(false);

            // If the default slot is the keyboard object, it is not switched off just before being
            // switched on.
            if (objectCombo.objectDefault != objectCombo.objectKeyboard)
            {
                objectCombo.objectDefault.SetActive(false);
            }

            objectCombo.objectKeyboard.SetActive(true);

            activeObjectCombo = objectCombo.objectKeyboard;
        }
        else
        {
            // The default object is switched on last, so it stays visible even when it is also one
            // of the other slots.
            objectCombo.objectControllerPS.SetActive(false);
            objectCombo.objectController.SetActive(false);
            objectCombo.objectKeyboard.SetActive(false);
            objectCombo.objectDefault.SetActive(true);

            activeObjectCombo = objectCombo.objectDefault;


        }
    }

}

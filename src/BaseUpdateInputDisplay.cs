/*
 * Base for UI images that show an input prompt: while enabled it listens for input-type changes on
 * the broadcaster and asks the subclass to redraw through UpdateImage.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseUpdateInputDisplay : MonoBehaviour
{
    Image _sprite;

    public Image Sprite
    {
        get
        {
            if (_sprite == null)
                _sprite = GetComponent<Image>();
            return _sprite;
        }
    }

    public void OnEnable()
    {
        if (InputManager.HasInstance)
            InputTypeBroadcaster.Instance.LastInputTypeChanged += OnLastInputTypeChanged;
        UpdateImage();
    }

    void OnDisable()
    {
        // Skipped while the application is quitting, so the broadcaster is not accessed during
        // shutdown.
        if (InputManager.HasInstance && !InputManager.applicationIsQuitting)
            InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnLastInputTypeChanged;
    }
    
    public void OnLastInputTypeChanged(InControl.BindingSourceType type)
    {
        UpdateImage();
    }

    public abstract void UpdateImage();
}

/*
 * Binds a UI slider to a float preference stored under Key. On enable it loads the saved value, or
 * defaultValue when none exists, and on each change it stores the new value and notifies
 * SetPlayerPrefs listeners with the key.
 */
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerPrefsSlider : MonoBehaviour
    {
    public string Key;
    public float defaultValue = 100.0f;
    public Slider Slider;

    private void OnEnable()
    {
        if(Slider == null)
        {
            Slider = GetComponent<Slider>();
        }

        if (Slider)
        {
            Slider.enabled = true;
            // The value is set before the listener is attached, so loading does not write the
            // value back or send a notification.
            Slider.value = GetValue();
            Slider.onValueChanged.AddListener(SetValue);
        }
        
       
    }

    private void OnDisable()
    {
        if (Slider)
        {
        // This removes every listener added from code, including any added by other scripts.
        Slider.onValueChanged.RemoveAllListeners();
        }
    }

    public void SetValue(float value)
    {
        PlayerPrefsWrapper.SetFloat(Key, value);
        SetPlayerPrefs.InvokeOnSettingsChanged(Key);
        
    }

    public float GetValue()
    {
        return PlayerPrefsWrapper.GetFloat(Key, defaultValue);
    }
}

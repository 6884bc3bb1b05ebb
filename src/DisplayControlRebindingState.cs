/*
 * Shows "[custom]" or "[default]" from the "CustomBindings" preference: any nonzero value means
 * custom, and a missing key or 0 means default. It reads the preference on start and on each
 * enable, and also whenever SetPlayerPrefs reports a change, ignoring reports for other keys.
 */
using PlayerPrefsWrapping;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class DisplayControlRebindingState : MonoBehaviour
{
    TextMeshProUGUI _label;
    const string TEXT_DEFAULT = "[default]";
    const string TEXT_CUSTOM = "[custom]";

    TextMeshProUGUI Label
    {
        get
        {
            if (_label == null)
                _label = GetComponent<TextMeshProUGUI>();
            return _label;
        }
    }

    void Start()
    {
        CheckPlayerPref(SETTINGS_KEY);
        // Subscribed in Start and removed only in OnDestroy, so the label keeps updating while the
        // object is disabled.
        SetPlayerPrefs.OnSettingsChanged += CheckPlayerPref;
    }

    private void OnEnable()
    {
        CheckPlayerPref(SETTINGS_KEY);
    }

    void OnDestroy()
    {
        SetPlayerPrefs.OnSettingsChanged -= CheckPlayerPref;
    }

    void CheckPlayerPref(string key)
    {
        if (key != SETTINGS_KEY)
            return;

        var customIsSaved = System.Convert.ToBoolean(PlayerPrefsWrapper.GetInt(SETTINGS_KEY, defaultValue));
        Label.text = customIsSaved ? TEXT_CUSTOM : TEXT_DEFAULT;
    }

    private const string SETTINGS_KEY = "CustomBindings";
    private const int defaultValue = (int)0;
}

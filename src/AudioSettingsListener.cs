/*
 * Keeps one FMOD VCA's volume equal to a float stored under Key in PlayerPrefsWrapper, with 1 as
 * the default. The value is applied on enable and again whenever GraphicsManager.OnUpdateUI or
 * SetPlayerPrefs.OnSettingsChanged fires, and both handlers are removed on disable.
 */
using FMODUnity;
using Lanmevia;
using PlayerPrefsWrapping;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// Class to bind an FMOD VCA value to a key in PlayerPrefsWrapper
/// </summary>
public class AudioSettingsListener : MonoBehaviour
{
    /// <summary>
    /// The various VCA environments our game has
    /// </summary>
    public enum VCAPath
    {
        /// <summary>
        /// Each Description string is the FMOD VCA path that is passed to RuntimeManager.GetVCA.
        /// </summary>
        [Description("vca:/MASTER")]
        Master,
        [Description("vca:/MUSIC")]
        Music,
        [Description("vca:/VO")]
        VO,
        [Description("vca:/SFX")]
        SFX
    }

    [Tooltip("The path of the VCA")]
    public VCAPath VCA;

    [Tooltip("The key in PlayerPrefsWrapper (class SettingsKeys) to use")]
    public string Key;

    private void OnEnable()
    {
        GraphicsManager.OnUpdateUI += UpdateValues;
        SetPlayerPrefs.OnSettingsChanged += UpdateValues;
        UpdateValues();
    }

    private void OnDisable()
    {
        GraphicsManager.OnUpdateUI -= UpdateValues;
        SetPlayerPrefs.OnSettingsChanged -= UpdateValues;
    }

    /// <summary>
    /// The string argument is ignored, so the result is the same as the parameterless overload
    /// below.
    /// </summary>
    public void UpdateValues(string val) => RuntimeManager.GetVCA(VCA.Description()).setVolume(PlayerPrefsWrapper.GetFloat(Key, 1f));

    private void UpdateValues() => RuntimeManager.GetVCA(VCA.Description()).setVolume(PlayerPrefsWrapper.GetFloat(Key, 1f));

}

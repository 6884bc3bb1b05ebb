/*
 * Picks the subtitle language once at Start. A stored "Language" preference wins; otherwise the OS
 * language is mapped to a two-letter code, with English as the fallback. The result is written
 * back to the preference, announced as a settings change, and pushed into dialogue localization
 * and the UI relocalization event.
 */
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms.Impl;

public class DetectSystemLanguage : MonoBehaviour
{
    /// <summary>
    /// All three Chinese variants collapse to "zh". A system language missing from this table, such
    /// as Italian, keeps the "en" default.
    /// </summary>
    Dictionary<SystemLanguage, string> languages = new Dictionary<SystemLanguage, string>
    {
        {SystemLanguage.English, "en"},
        {SystemLanguage.Chinese, "zh"},
        {SystemLanguage.ChineseSimplified, "zh"},
        {SystemLanguage.ChineseTraditional, "zh"},
        {SystemLanguage.French, "fr"},
        {SystemLanguage.German, "de"},
        {SystemLanguage.Japanese, "ja"},
        {SystemLanguage.Portuguese, "pt"},
        {SystemLanguage.Russian, "ru"},
        {SystemLanguage.Spanish, "es"},
        {SystemLanguage.Turkish, "tr"}
    };

    private void Start()
    {
        string language = "en";

        //If they don't have a language preference set
        if(!PlayerPrefsWrapper.HasKey("Language"))
        {
            if(languages.ContainsKey(Application.systemLanguage))
                language = languages[Application.systemLanguage];
        }
        else
        {
            language = PlayerPrefsWrapper.GetString("Language", "No Name");
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("subtitle_language", language);
        }	

        // This write runs even when nothing changed, so the first run stores the detected code and
        // later runs skip detection.
        PlayerPrefsWrapper.SetString("Language", language);
        SetPlayerPrefs.InvokeOnSettingsChanged("Language");
        Localization.language = language;
        LocalizeUI.OnLanguageChanged?.Invoke();
    }
}

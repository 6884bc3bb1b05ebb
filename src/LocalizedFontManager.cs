/*
 * Loads the LocalizedFontSettings asset for the saved language through Addressables and applies
 * that asset's culture to the current thread. It then raises the static CurrentFontChanged event.
 * OnEnable migrates the saved language once, loads the settings, and reloads them on each
 * "Language" settings change. The manager holds one settings reference at a time, releasing the
 * previous one after a switch and the current one on destroy.
 */
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using System.Threading;
using System.Globalization;
using PlayerPrefsWrapping;
using PixelCrushers.DialogueSystem;

public class LocalizedFontManager : Singleton<LocalizedFontManager>
{
    /// <summary>
    /// Static, so listeners can subscribe before the singleton exists; it is raised after the
    /// settings and thread culture change.
    /// </summary>
    public static UnityEvent CurrentFontChanged = new UnityEvent();
    [System.Serializable]
    class FontSettingsAssetReference
    {
        public AssetReference localizedFontSettings;
        public string language = "en";
    }

    [SerializeField] private List<FontSettingsAssetReference> fontSettingsAssetReferences = new List<FontSettingsAssetReference>();
    private AssetReference currentFontSettingsAssetReference;

    private LocalizedFontSettings currentFontSettings;
    public LocalizedFontSettings CurrentFontSettings
    {
        get { return currentFontSettings; }
    }

    private void OnEnable()
    {
        // Runs until the LocalizationVersion key is written: a saved "en" language is cleared to
        // the empty string.
        if (!PlayerPrefsWrapper.HasKey("LocalizationVersion"))
        {
            if (PlayerPrefsWrapper.HasKey("Language"))
            {
                if (PlayerPrefsWrapper.GetString("Language", "No Name") == "en")
                {
                    PlayerPrefsWrapper.SetString("Language", "");
                }
            }

            PlayerPrefsWrapper.SetInt("LocalizationVersion", 1);
        }

        UpdateSettings();

        SetPlayerPrefs.OnSettingsChanged += PlayerPrefsChanged;
    }

    private void OnDisable()
    {
        SetPlayerPrefs.OnSettingsChanged -= PlayerPrefsChanged;
    }

    private void OnDestroy()
    {
        if (currentFontSettingsAssetReference != null)
            currentFontSettingsAssetReference.ReleaseAsset();
    }

    private void PlayerPrefsChanged(string key)
    {
        if(key == "Language")
        {
            UpdateSettings();
        }
    }

    public void UpdateSettings()
    {
        string newLanguage = PlayerPrefsWrapper.GetString("Language", "");
        Localization.language = newLanguage;
        UpdateSettings(newLanguage);
    }

    public void UpdateSettings(string language)
    {
        FontSettingsAssetReference settingsAssetReference =
            fontSettingsAssetReferences.Find(x => x.language == language);

        // Languages with no entry fall back to the "en" entry; with no "en" entry either, the next
        // line throws.
        if (settingsAssetReference == null)
        {
            settingsAssetReference = fontSettingsAssetReferences.Find(x => x.language == "en");
        }

        AsyncOperationHandle<LocalizedFontSettings> asyncOperationHandle;

        // Reuses an existing handle; otherwise the load blocks until finished, so Result is usable
        // at once.
        if (settingsAssetReference.localizedFontSettings.OperationHandle.IsValid())
        {
            asyncOperationHandle = settingsAssetReference.localizedFontSettings.OperationHandle.Convert<LocalizedFontSettings>();
        }
        else
        {
            asyncOperationHandle = settingsAssetReference.localizedFontSettings.LoadAssetAsync<LocalizedFontSettings>();
            asyncOperationHandle.WaitForCompletion();
        }

        LocalizedFontSettings oldFontSettings = currentFontSettings;
        AssetReference oldFontSettingsAssetReference = currentFontSettingsAssetReference;

        currentFontSettings = asyncOperationHandle.Result;
        currentFontSettingsAssetReference = settingsAssetReference.localizedFontSettings;

        CultureInfo newCultureInfo = string.IsNullOrEmpty(currentFontSettings.CultureCode)
            ? Extensions.GetCurrentCultureInfo()
            : new CultureInfo(currentFontSettings.CultureCode);

        Thread.CurrentThread.CurrentCulture = newCultureInfo;
        Thread.CurrentThread.CurrentUICulture = newCultureInfo;

        CurrentFontChanged?.Invoke();

        // The old asset is released only after listeners have switched fonts, and not when the
        // same settings were loaded again.
        if (oldFontSettings != currentFontSettings && oldFontSettingsAssetReference != null)
            oldFontSettingsAssetReference.ReleaseAsset();

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}

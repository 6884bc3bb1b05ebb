using System.Linq;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;

/// <summary>
/// The display modes that the settings offer: resolutions, refresh rates and frame-rate limits,
/// and applying the chosen ones.
/// </summary>
public class WindowManager : Singleton<WindowManager>
{
    /// <summary>
    /// Frame-rate limits; index 0 is no limit.
    /// </summary>
    public static int[] FpsOptions = { -1, 30, 60, 120, 144 };

    /// <summary>
    /// Refresh rates; index 0 keeps the monitor's setting.
    /// </summary>
    public static int[] RefreshRateOptions = { 0, 60, 75, 120, 144 };

    /// <summary>
    /// The screen's resolutions, each size once, smallest first.
    /// </summary>
    public Resolution[] SortedResolutions => Screen.resolutions
        .GroupBy(resolution => (resolution.width, resolution.height))
        .Select(group => group.First())
        .OrderBy(resolution => resolution.width)
        .ThenBy(resolution => resolution.height)
        .ToArray();

    public string GenerateResolutionString(Resolution resolution)
    {
        return resolution.width + " x " + resolution.height;
    }

    public int[] GetSortedRefreshRates()
    {
        return Screen.resolutions.Select(resolution => resolution.refreshRate).Distinct().OrderBy(rate => rate).ToArray();
    }

    public string GetRefreshRateString(int refreshRate)
    {
        return refreshRate + " Hz";
    }

    private void OnEnable()
    {
        SetPlayerPrefs.OnSettingsChanged += ApplySettings;
        ApplySettings(string.Empty);
    }

    private void OnDisable()
    {
        SetPlayerPrefs.OnSettingsChanged -= ApplySettings;
    }

    /// <summary>
    /// Applies the stored resolution (an index into SortedResolutions), window mode, refresh rate
    /// and frame-rate limit (an index into FpsOptions) at start and when one of them changes; a
    /// setting not stored yet keeps the screen's current one.
    /// </summary>
    private void ApplySettings(string key)
    {
        if (key != string.Empty && key != SettingKeys.ResolutionKey && key != SettingKeys.WindowModeKey && key != SettingKeys.RefreshRate && key != SettingKeys.TargetFps)
            return;
        Resolution resolution = PlayerPrefsWrapper.HasKey(SettingKeys.ResolutionKey) ? SortedResolutions[PlayerPrefsWrapper.GetInt(SettingKeys.ResolutionKey)] : Screen.currentResolution;
        Screen.SetResolution(resolution.width, resolution.height, (FullScreenMode)PlayerPrefsWrapper.GetInt(SettingKeys.WindowModeKey, (int)Screen.fullScreenMode), PlayerPrefsWrapper.GetInt(SettingKeys.RefreshRate, Screen.currentResolution.refreshRate));
        Application.targetFrameRate = FpsOptions[PlayerPrefsWrapper.GetInt(SettingKeys.TargetFps, 0)];
    }
}

using System.Linq;
using Lanmevia;
using UnityEngine;

/// <summary>
/// The display modes that the settings offer: resolutions, refresh rates and frame-rate limits.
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
}

/*
 * On each enable, builds the option list for a StandardOptionSelector from the same FillTypes used
 * by the dropdown filler, then asks the selector to show its saved value. Each option pairs a
 * label with an int value. Resolutions use their index in WindowManager's sorted list, refresh
 * rates use the rate itself, and FPS and enum entries use their index. Resolution and refresh-rate
 * arrays are filled back to front, so they display in reverse of the sorted source while their
 * values stay tied to it. Those two builders also set the selector's defaultValue, which must
 * happen before SetSavedValue runs.
 */
using System;
using System.Text;
using UnityEngine;

public class FillSettingOptions : MonoBehaviour
{
    #region Inspector
    [SerializeField] private StandardOptionSelector optionSelector;
    [SerializeField] private FillDropdownMenu.FillTypes fillType;
    #endregion Inspector

    private void OnEnable()
    {
        optionSelector.options = GetOptionsFor(fillType);
        optionSelector.SetSavedValue();
    }

    private StandardOptionSelectorOption[] GetOptionsFor(FillDropdownMenu.FillTypes toFill)
    {
        switch (toFill)
        {
            case FillDropdownMenu.FillTypes.RefreshRates:
                return GetRefreshRates();
            case FillDropdownMenu.FillTypes.Resolutions:
                return GetResolutions();
            case FillDropdownMenu.FillTypes.Fps:
                return GetFps();
            case FillDropdownMenu.FillTypes.Quality4Steps:
                return GetEnumNames(typeof(GraphicsProfile.Quality4Steps));
            case FillDropdownMenu.FillTypes.Quality3Steps:
                return GetEnumNames(typeof(GraphicsProfile.Quality3Steps));
            case FillDropdownMenu.FillTypes.ShaderQuality:
                return GetEnumNames(typeof(GraphicsProfile.ShaderQuality));
            default:
                // AntiAliasing has no case here, so it lands in this throw along with any value
                // outside the enum.
                throw new ArgumentOutOfRangeException(nameof(toFill), toFill, null);
        }
    }

    private StandardOptionSelectorOption[] GetResolutions()
    {
        var resolutions = Lanmevia.Singleton<WindowManager>.Instance.SortedResolutions;
        var resolutionOptions = new StandardOptionSelectorOption[resolutions.Length];
        for (var i = 0; i < resolutions.Length && i < resolutionOptions.Length; i++)
        {
            var resolutionString = Lanmevia.Singleton<WindowManager>.Instance.GenerateResolutionString(resolutions[i]);
            // With three resolutions, i=0 goes to slot 2 with value 0 and i=2 goes to slot 0 with
            // value 2. The list is reversed on screen, but each value still indexes
            // SortedResolutions.
            resolutionOptions[resolutions.Length - (i + 1)] = new StandardOptionSelectorOption(resolutionString, i);
            // With nothing stored the running resolution stays, so the selector shows it.
            if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
                optionSelector.defaultValue = i;
        }

        return resolutionOptions;
    }

    private StandardOptionSelectorOption[] GetRefreshRates()
    {
        var refreshRates = Lanmevia.Singleton<WindowManager>.Instance.GetSortedRefreshRates();
        var refreshRateOptions = new StandardOptionSelectorOption[refreshRates.Length];
        // With nothing stored the running refresh rate stays, so the selector shows it.
        optionSelector.defaultValue = Screen.currentResolution.refreshRate;
        for (var i = 0; i < refreshRates.Length && i < refreshRateOptions.Length; i++)
        {
            var refreshRateString =
                Lanmevia.Singleton<WindowManager>.Instance.GetRefreshRateString(refreshRates[i]);
            // Sorted rates [60, 120, 144] produce options in the order 144, 120, 60, each carrying
            // its own rate as the value.
            refreshRateOptions[refreshRates.Length - (i + 1)] =
                new StandardOptionSelectorOption(refreshRateString, refreshRates[i]);
        }

        return refreshRateOptions;
    }

    private StandardOptionSelectorOption[] GetFps()
    {
        var fpss = WindowManager.FpsOptions;
        var fpsOptions = new StandardOptionSelectorOption[fpss.Length];
        // Slot 0 takes the place of FpsOptions[0] with value 0, and the loop from 1 uses the index
        // as the value, so a stored value i refers to FpsOptions[i].
        fpsOptions[0] = new StandardOptionSelectorOption("no limit", 0);
        for (var i = 1; i < fpsOptions.Length && i < fpss.Length + 1; i++)
        {
            var k = fpss[i];
            fpsOptions[i] = new StandardOptionSelectorOption(k + " fps", i);
        }

        return fpsOptions;
    }

    private StandardOptionSelectorOption[] GetEnumNames(Type theEnum)
    {
        var enumNames = Enum.GetNames(theEnum);
        var enumOptions = new StandardOptionSelectorOption[enumNames.Length];
        for (var i = 0; i < enumNames.Length && i < enumOptions.Length; i++)
        {
            enumOptions[i] = new StandardOptionSelectorOption(AddSpacesToSentence(enumNames[i].ToLower()), i);
        }

        return enumOptions;
    }

    /// <summary>
    /// Uses the same spacing rule as FillDropdownMenu: a space goes before a capital after a
    /// non-capital, or before the last capital of an acronym that is followed by lowercase.
    /// </summary>
    private string AddSpacesToSentence(string text, bool preserveAcronyms = true)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;
        var newText = new StringBuilder(text.Length * 2);
        newText.Append(text[0]);
        for (var i = 1; i < text.Length; i++)
        {
            if (char.IsUpper(text[i]))
                if (text[i - 1] != ' ' && !char.IsUpper(text[i - 1]) ||
                    preserveAcronyms && char.IsUpper(text[i - 1]) &&
                    i < text.Length - 1 && !char.IsUpper(text[i + 1]))
                    newText.Append(' ');
            newText.Append(text[i]);
        }
        return newText.ToString();
    }
}

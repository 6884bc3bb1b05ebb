/*
 * Clears a Dropdown's options on Awake and refills them with labels for the setting type chosen in
 * the inspector. The sources are the resolutions from WindowManager, the FPS and refresh-rate
 * lists with a fixed first label, a fixed anti-aliasing list, or the names of a GraphicsProfile
 * enum split into words. In every case, option index i lines up with position i of its source
 * list.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class FillDropdownMenu : MonoBehaviour
{
	[Serializable]
	public enum FillTypes
    {
		Resolutions,
		Fps, 
		RefreshRates, 
		AntiAliasing,
		Quality4Steps, 
		Quality3Steps, 
		ShaderQuality
	}

	#region Inspector
	[SerializeField] private Dropdown dropdownMenu;
	[SerializeField] private FillTypes typeToFill;
	#endregion Inspector

	private void Awake()
	{
		if (dropdownMenu.options.Count > 0)
		{
			// Removes any options set up in the editor, so only generated entries remain.
			dropdownMenu.options.RemoveRange(0, dropdownMenu.options.Count);
		}
		switch (typeToFill)
		{
			case FillTypes.Resolutions:
				FillResolution();
				break;
			case FillTypes.Fps:
				FillFps();
				break;
			case FillTypes.RefreshRates:
				FillRefreshRate();
				break;
			case FillTypes.AntiAliasing:
				FillAntiAliasing();
				break;
			case FillTypes.Quality4Steps:
				FillEnumNames(typeof(GraphicsProfile.Quality4Steps));
				break;
			case FillTypes.Quality3Steps:
				FillEnumNames(typeof(GraphicsProfile.Quality3Steps));
				break;
			case FillTypes.ShaderQuality:
				FillEnumNames(typeof(GraphicsProfile.ShaderQuality));
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private void FillResolution()
	{
		var resolutions = Lanmevia.Singleton<WindowManager>.Instance.SortedResolutions;
		for (var i = 0; i < resolutions.Length; i++)
		{
			var resolutionString = Lanmevia.Singleton<WindowManager>.Instance.GenerateResolutionString(resolutions[i]);
			dropdownMenu.options.Add(new Dropdown.OptionData(resolutionString));
		}
	}

	private void FillFps()
	{
		var fpss = WindowManager.FpsOptions;
		// FpsOptions[0] is shown as "No target" and the loop starts at 1, so dropdown index i
		// still matches FpsOptions index i.
		dropdownMenu.options.Add(new Dropdown.OptionData("No target"));
		for (var i = 1; i < fpss.Length; i++)
		{
			var option = fpss[i] + " FPS";
			dropdownMenu.options.Add(new Dropdown.OptionData(option));
		}
	}

	private void FillRefreshRate()
	{
		var refreshRates = WindowManager.RefreshRateOptions;
		// Same layout as the FPS list: index 0 means keep the monitor setting, and index i matches
		// RefreshRateOptions[i].
		dropdownMenu.options.Add(new Dropdown.OptionData("Monitor setting"));
		for (var i = 1; i < refreshRates.Length; i++)
		{
			var newOption = refreshRates[i] + " Hz";
			dropdownMenu.options.Add(new Dropdown.OptionData(newOption));
		}
	}

	private void FillAntiAliasing()
	{
		dropdownMenu.options.Add(new Dropdown.OptionData("None"));
		dropdownMenu.options.Add(new Dropdown.OptionData("FXAA"));
		dropdownMenu.options.Add(new Dropdown.OptionData("SMAA"));
		dropdownMenu.options.Add(new Dropdown.OptionData("TAA"));
	}

	private void FillEnumNames(Type theEnum)
	{
		var enumNames = Enum.GetNames(theEnum);
		for (var i = 0; i < enumNames.Length; i++)
		{
			dropdownMenu.options.Add(new Dropdown.OptionData(AddSpacesToSentence(enumNames[i])));
		}
	}

	/// <summary>
	/// Inserts a space before a capital that follows a lowercase letter or other non-space
	/// character. With preserveAcronyms, it also inserts one before the last capital of a run that
	/// is followed by a lowercase letter. For example, "VeryHigh" becomes "Very High", and
	/// "HDRQuality" stays unbroken until i=3, where 'Q' follows 'R' and precedes 'u', giving "HDR
	/// Quality". Null or whitespace-only input returns an empty string.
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

using UnityEngine;

/// <summary>
/// A left/right picker over a list of named options, storing the chosen option's value under
/// settingKey.
/// </summary>
public class StandardOptionSelector : OptionSelector
{
	public StandardOptionSelectorOption[] options = new StandardOptionSelectorOption[0];
	/// <summary>
	/// Shown while nothing is stored under settingKey: the value the game applies then.
	/// </summary>
	public int defaultValue;

	protected override void RefreshUI()
	{
		int saved = PlayerPrefsWrapping.PlayerPrefsWrapper.GetInt(settingKey, defaultValue);
		_currentOption = Mathf.Max(0, System.Array.FindIndex(options, option => option != null && option.value == saved));
		UpdateUI();
	}

	/// <summary>
	/// Wraps past either end of the list.
	/// </summary>
	protected override void ChangeSetting(int optionPosition)
	{
		if (options.Length == 0)
			return;
		_currentOption = (optionPosition % options.Length + options.Length) % options.Length;
		SetPlayerPref(options[_currentOption].value);
		UpdateUI();
	}

	protected override void UpdateUI()
	{
		if (options.Length > 0)
			UpdateUI(options[_currentOption]);
		SetArrows();
	}

	protected override void SetArrows()
	{
		if (leftArrow != null)
			leftArrow.SetActive(interactable && options.Length > 1);
		if (rightArrow != null)
			rightArrow.SetActive(interactable && options.Length > 1);
	}
}

/*
 * Greys out and locks a set of UI controls unless stored player-prefs integers match the required
 * values, and rechecks whenever SetPlayerPrefs raises its settings-changed event. In single mode
 * one key is compared with one value. In multiple mode every listed key must match its own value.
 * On a switch to disabled, it saves the owning Selectable's navigation and sets the mode to None,
 * so controller navigation cannot land on it. On a switch back, it restores the saved up and down
 * links, and prevEnabled makes each of these branches run only when the state actually changes.
 */
using PlayerPrefsWrapping;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DisableSettingsOnVariable : MonoBehaviour
{
	#region Inspector
	[SerializeField] private bool useMultipleValues;
	[SerializeField] private SettingKeyCombo[] settingKeys;
	[SerializeField] private string settingsKey;
	[SerializeField] private int valueToEnable;
	[SerializeField] private Selectable[] selectablesToControl;
	[SerializeField] private CanvasGroup fadeGroup;
	[SerializeField] private float disabledAlpha = .3f;
	#endregion Inspector
	private bool useSingleValue => !useMultipleValues;
	/// <summary>
	/// Starts true, so the first disabled result saves navigation, while a first enabled result
	/// leaves navigation untouched.
	/// </summary>
	private bool prevEnabled = true;
	public Selectable Selectable
	{
		get
		{
			if (_selectable == null)
			{
				_selectable = GetComponent<Selectable>();
			}
			return _selectable;
		}
	}

	private Selectable _selectOnUp, _selectOnDown, _selectable;
	private Navigation _savedNavigation;

	[Serializable]
	public class SettingKeyCombo
    {
		public string key;
		public int valueToEnable;
    }

	private void OnEnable()
	{
		SetPlayerPrefs.OnSettingsChanged += SetState;
		// SetState never reads its key argument, so any settings change, and this initial call,
		// triggers a full recheck.
		SetState(settingsKey);
	}

	private void OnDisable()
	{
		SetPlayerPrefs.OnSettingsChanged -= SetState;
	}

	private void SetState(string key)
	{
		// A missing key leaves interactable, alpha and navigation exactly as they were.
		if (useSingleValue && !PlayerPrefsWrapper.HasKey(settingsKey))
        {
			return;
        }
		// If any listed key is absent, the state stays as it was rather than counting as a
		// mismatch.
		if (useMultipleValues && settingKeys != null)
        {
			for (int i = 0; i < settingKeys.Length; i++)
            {
				if (!PlayerPrefsWrapper.HasKey(settingKeys[i].key))
                {
					return;
                }
			}
		}
		var shouldBeEnabled = false;
		if (useSingleValue)
        {
			shouldBeEnabled = PlayerPrefsWrapper.GetInt(settingsKey) == valueToEnable;
		}
		else
        {
			shouldBeEnabled = true;
			for(int i = 0; i < settingKeys.Length; i++)
            {
				// Every pair must match: with required A=1 and B=2 and stored A=1 and B=3, the
				// result is disabled.
				if (PlayerPrefsWrapper.GetInt(settingKeys[i].key) != settingKeys[i].valueToEnable)
                {
					shouldBeEnabled = false;
                }
            }
		}
		for (var i = 0; i < selectablesToControl.Length; i++)
		{
			selectablesToControl[i].interactable = shouldBeEnabled;
		}
		// For example, with the default disabledAlpha of 0.3, a disabled group draws at 30%
		// opacity.
		fadeGroup.alpha = shouldBeEnabled ? 1 : disabledAlpha;
		if (shouldBeEnabled && !prevEnabled)
        {
			// Rebuilds navigation from the copy taken when the object was disabled, putting the
			// saved up and down targets back.
			var nav = _savedNavigation;
			nav.selectOnUp = _selectOnUp;
			nav.selectOnDown = _selectOnDown;
			Selectable.navigation = nav;
		}
		else if (!shouldBeEnabled && prevEnabled)
        {
			// The current navigation is captured before it is replaced, so the enable branch can
			// restore it later.
			var nav = Selectable.navigation;
			_savedNavigation = nav;
			_selectOnUp = nav.selectOnUp;
			_selectOnDown = nav.selectOnDown;
			Selectable.navigation = new Navigation()
			{
				mode = Navigation.Mode.None
			};
		}
		prevEnabled = shouldBeEnabled;
	}
}

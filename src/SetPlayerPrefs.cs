/*
 * Binds a Toggle to an integer preference, storing 1 for on and 0 for off. It shows the stored
 * value on enable, and every change writes it and raises the static OnSettingsChanged with the
 * key.
 */
using System;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerPrefs : MonoBehaviour
{
	public static event SettingsChanged OnSettingsChanged;

	public delegate void SettingsChanged(string key);

	public string Key;
	public Toggle Toggle;
	public int defaultValue = 1;

	void OnEnable()
	{
		if (Toggle == null)
		{
			Toggle = GetComponent<Toggle>();
		}

		if (Toggle == null)
		{
			return;
		}

		Toggle.enabled = true;
		// isOn is set before the listener is added, so showing the stored value does not write it
		// straight back.
		Toggle.isOn = GetValue();
		Toggle.onValueChanged.AddListener(SetValue);
	}

	void OnDisable()
	{
		if (Toggle != null)
		{
			// Clears all runtime listeners on the Toggle, including any added by other scripts.
			Toggle.onValueChanged.RemoveAllListeners();
		}
	}

	public void SetValue(bool value)
	{
		SetValue(Convert.ToInt32(value));
	}

	public void SetValue(int value)
	{
		PlayerPrefsWrapper.SetInt(Key, value);
		OnSettingsChanged?.Invoke(Key);
	}

	public bool GetValue()
	{
		// Any stored value other than 1 reads as off.
		return PlayerPrefsWrapper.GetInt(Key, defaultValue) == 1;
	}

	public static void InvokeOnSettingsChanged(string key)
	{
		OnSettingsChanged?.Invoke(key);
	}
}

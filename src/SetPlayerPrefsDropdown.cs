/*
 * Binds a Dropdown's selected index to an integer preference and reports each change through
 * SetPlayerPrefs' shared settings event.
 */
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerPrefsDropdown : MonoBehaviour
{
	public string Key;
	public Dropdown dropdown;
	public int defaultValue = 0;

	private void OnEnable()
	{
		if (dropdown == null)
		{
			dropdown = GetComponent<Dropdown>();
		}

		if (dropdown == null)
		{
			return;
		}

		dropdown.enabled = true;
		// The value is set before the listener is added, so loading the stored index does not
		// trigger a write.
		dropdown.value = GetValue();
		dropdown.onValueChanged.AddListener(SetValue);
	}

	void OnDisable()
	{
		if (dropdown != null)
		{
			dropdown.onValueChanged.RemoveAllListeners();
		}
	}

	public void SetValue(int value)
	{
		PlayerPrefsWrapper.SetInt(Key, value);
		SetPlayerPrefs.InvokeOnSettingsChanged(Key);
	}

	public int GetValue()
	{
		return PlayerPrefsWrapper.GetInt(Key, defaultValue);
	}
}

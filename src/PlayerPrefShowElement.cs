/*
 * Shows or hides a target object based on an integer player pref: non-zero means active, or
 * inactive when invert is set. The check runs in Awake, on every enable and whenever
 * SetPlayerPrefs reports a change to this key.
 */
using System;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPrefShowElement : MonoBehaviour
{
	[SerializeField] private GameObject target;

	[SerializeField] private string settingsString;

	[SerializeField] private int defaultValue = 1;

	[SerializeField] private bool invert = false;

	private void Awake()
	{
		CheckPlayerPref(settingsString);
		// Subscribed in Awake and removed only in OnDestroy, so changes still arrive while the
		// object is inactive.
		SetPlayerPrefs.OnSettingsChanged += CheckPlayerPref;
	}

	private void OnDestroy()
	{
		SetPlayerPrefs.OnSettingsChanged -= CheckPlayerPref;
	}

	private void OnEnable()
	{
		CheckPlayerPref(settingsString);
	}

	private void CheckPlayerPref(string key)
	{
		if (key != settingsString)
			return;

		if (target == null)
			target = gameObject;

		bool value = Convert.ToBoolean(PlayerPrefsWrapper.GetInt(settingsString, defaultValue));
		if (invert)
			target.gameObject.SetActive(!value);
		else
			target.gameObject.SetActive(value);
	}
}

/*
 * Pairs a display name with an integer value for one option of a selector; OptionSelector shows
 * the name, and ToString returns it.
 */
using System;
using Lanmevia;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class StandardOptionSelectorOption
{
	public string name;
	public int value;

	public StandardOptionSelectorOption(string name, int value)
	{
		this.name = name;
		this.value = value;
	}

	public override string ToString()
	{
		return name;
	}
}

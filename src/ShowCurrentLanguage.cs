/*
 * Shows the native name of the current language in the attached text. It reads the language key
 * from player prefs on enable and again whenever LocalizeUI reports a language change.
 */
using System;
using PlayerPrefsWrapping;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class ShowCurrentLanguage : MonoBehaviour
{
	[Serializable]
	private class Language
	{
		public string name = "";
		public string key = "";

		public Language(string name, string key)
		{
			this.name = name;
			this.key = key;
		}
	}

	private static string LANGUAGE_SETTING_KEY = "Language";
	
	/// <summary>
	/// Each entry pairs a display name with the key matched against the saved setting; order
	/// matters only for the first entry, which is the fallback.
	/// </summary>
	[SerializeField]
	private readonly Language[] languages =
	{
		new Language("english", ""),
		new Language("deutsch", "de"),
		new Language("中文", "zh"),
		new Language("français", "fr"),
		new Language("español", "es"),
		new Language("日本語", "ja"),
		new Language("русский", "ru"),
		new Language("português", "pt"),
		new Language("türkçe", "tr"),
		new Language("italiano", "it"),
		new Language("magyar", "hu")
	};
	
	private TMP_Text _text;

	public TMP_Text Text
	{
		get
		{
			if (_text == null)
				_text = GetComponent<TMP_Text>();
			return _text;
		}
	}
	
	
	private void OnEnable()
	{
		SetLanguage();
		LocalizeUI.OnLanguageChanged.AddListener(SetLanguage);
	}
	private void OnDisable()
	{
		LocalizeUI.OnLanguageChanged.RemoveListener(SetLanguage);
	}

	private void SetLanguage()
	{
		string language = PlayerPrefsWrapper.GetString(LANGUAGE_SETTING_KEY, string.Empty);

		// For example, a saved "fr" shows "français", and a key not in the list shows the first
		// entry's name.
		var languageVisual =
			Array.Find(languages, x => x.key == language) ?? languages[0]; //fallback/default value is first language
		
		Text.text = languageVisual.name;
	}
}

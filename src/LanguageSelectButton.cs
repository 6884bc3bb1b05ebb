/*
 * Acts as the button for one language. On enable it checks the stored language setting: on a match
 * it takes controller focus, shows its highlight and switches its SetSelectedObject helper on;
 * otherwise it hides the highlight and switches the helper off. A click stores the code and raises
 * SetPlayerPrefs' settings-changed notice, so listeners such as DisableSettingsOnVariable recheck.
 * It then switches the dialogue system's localization language, notifies LocalizeUI listeners, and
 * tags crash reports with the code.
 */
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Windows;

[RequireComponent(typeof(Button))]
public class LanguageSelectButton : MonoBehaviour
{
	[Tooltip("Language this button represents.")]
	[SerializeField] private string languageCode = string.Empty;
	[SerializeField] private GameObject selectedLanguageHighlight;
	[SerializeField] private string settingKey = "Language";
	private Button _button;
	private Button Button
	{
		get
		{
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}
			return _button;
		}
	}

	private UserInterfaceAudio _audio;
	private UserInterfaceAudio Audio
	{
		get
		{
			if (_audio == null)
            {
				_audio = GetComponent<UserInterfaceAudio>();
            }
			return _audio;
		}
	}

	SetSelectedObject _setSelectedObject;
	SetSelectedObject SetSelectedObject
	{
		get
		{
			if (_setSelectedObject == null)
			{
				_setSelectedObject = GetComponent<SetSelectedObject>();
			}
			return _setSelectedObject;
		}
	}

	private void OnEnable()
	{
		Button.onClick.AddListener(SetLanguage);

		if (PlayerPrefsWrapper.GetString(settingKey) == languageCode)
		{
			// Clearing the selection first makes the next call register as a new selection.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(this.gameObject);
			selectedLanguageHighlight.SetActive(true);
			this.SetSelectedObject.enabled = true;
			this.SetSelectedObject.SetShouldUpdate(true);
		}
        else
        {
			selectedLanguageHighlight.SetActive(false);
			this.SetSelectedObject.enabled = false;
			this.SetSelectedObject.SetShouldUpdate(false);
		}
	}

	private void OnDisable()
	{
		// Removing the handler on disable keeps repeated enables from stacking duplicate click
		// handlers.
		Button.onClick.RemoveListener(SetLanguage);
	}

	private void SetLanguage()
	{
		PlayerPrefsWrapper.SetString(settingKey, languageCode);
		SetPlayerPrefs.InvokeOnSettingsChanged(settingKey);
		Localization.language = languageCode;
		PixelCrushers.LocalizeUI.OnLanguageChanged?.Invoke();
		UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("subtitle_language", languageCode);
	}
}

/*
 * Settings screen that reopens its last tab on enable and closes on Back or Escape. The static
 * IsPopupOpen flag, set from outside, blocks closing while a popup is up.
 */
using Lanmevia;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
	public static bool IsPopupOpen;

	[SerializeField]
	private Button exitButton;

	[SerializeField]
	private TabMenuController tabMenuController;

	[SerializeField]
	private GameObject pickLanguagePopup;

	[SerializeField]
	private Button exitLanguageSelectionButton;

	[SerializeField]
	private GameObject musicLicencePopup;

	[SerializeField]
	private Button exitMusicLicenceButton;

	private bool isSelectingLanguage
	{
		get { return pickLanguagePopup.activeSelf; }
	}

	private bool isShowingMusicLicence
	{
		get { return musicLicencePopup.activeSelf; }
	}

	private void OnEnable()
	{
		if (tabMenuController != null)
		{
			tabMenuController.OpenPreviouslyActiveTab();
		}
	}

	private void Update()
	{
		if (InputManager.Instance.PlayerInput.UIPlayerActions.Back.WasPressed || Input.GetKeyDown(KeyCode.Escape))
		{
			// Back closes the whole menu only when no popup is showing. ExitMenu, when called from
			// elsewhere, closes an open language or licence popup first through that popup's own
			// close button.
			if (!isSelectingLanguage && !isShowingMusicLicence && !IsPopupOpen)
			{
				ExitMenu();
			}
		}
	}

	public void ExitMenu()
	{
		if (IsPopupOpen)
			return;	
		
		if (isSelectingLanguage)
		{
			exitLanguageSelectionButton.onClick.Invoke();
			return;
		}

		if (isShowingMusicLicence)
		{
			exitMusicLicenceButton.onClick.Invoke();
			return;
		}

		exitButton.onClick.Invoke();
	}
}

/*
 * On start, reads the skip-dialogue and continue-button settings, each defaulting to off. If both
 * are stored as 1, it turns skip-dialogue off and leaves continue on.
 */
using PlayerPrefsWrapping;
using UnityEngine;

public class InvalidOptionsResetter : MonoBehaviour
{
	void Start()
	{
		bool skipDialogueButtonSetting = PlayerPrefsWrapping.PlayerPrefsWrapper.GetInt(SettingKeys.SkipDialogueButton, 0) == 1;
		bool continueButtonSetting = PlayerPrefsWrapping.PlayerPrefsWrapper.GetInt(SettingKeys.ContinueButton, 0) == 1;

		// both should not be true at the same time
		if (skipDialogueButtonSetting && continueButtonSetting)
		{
			PlayerPrefsWrapping.PlayerPrefsWrapper.SetInt(SettingKeys.SkipDialogueButton, 0);
		}
	}
}

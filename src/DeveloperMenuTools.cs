/*
 * Holds developer menu path constants and an IsEnabled flag.
 */
using UnityEngine;

public class DeveloperMenuTools : MonoBehaviour {
	const string MenuName = "Tools/Developer/Toggle Save Compression";
	const string SettingName = "MySetting";
	const string OpenSaveFolderName = "Tools/Developer/Open Save Folder";
	const string PingBuildFolder = "Tools/Developer/Ping Build Folder/Windows";
	const string OpenAddressablesFolderName = "Tools/Developer/Open Addressables Folder";
	const string DeleteSavesName = "Tools/Developer/Delete Saves";

	/// <summary>
	/// Has no backing state, so every read returns true.
	/// </summary>
	public static bool IsEnabled {
        get { return true; }
    }
}

/*
 * While enabled, Save and Load are subscribed to GameManager's save and load events; Load only
 * logs, and Save logs and then increments the GameManager's save data.
 */
using UnityEngine;
using EVP;
using Lanmevia;
using UnityEngine.UI;

public class PlayerSaveHandler : MonoBehaviour, ISaveLoadHandler {

	private void OnEnable() {
		GameManager.OnStartSave += Save;
		GameManager.OnStartLoad += Load;
	}

	private void OnDisable() {
		GameManager.OnStartSave -= Save;
		GameManager.OnStartLoad -= Load;
	}

	public void Load() {
        Debug.Log("Player save handler - Load");
    }

    public void Save() {
        Debug.Log("Player save handler - Save");
        Singleton<GameManager>.Instance.IncrementSaveData();
    }
}

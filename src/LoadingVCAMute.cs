/*
 * Silences the four FMOD VCAs listed in parameters while this object is enabled. When it is
 * disabled, it restores each VCA to the player's saved volume, defaulting to 1 if none is saved.
 * Unmute picks one of three paths. If the object is still active, it fades with its own coroutine,
 * first waiting for the master bank if it has not loaded. If the object is inactive but a
 * GameManager exists, the fade runs on GameManager instead. Otherwise the volume is set at once.
 * It does nothing while the application is quitting.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using PlayerPrefsWrapping;
using System;
using System.Collections;
using UnityEngine;

public class LoadingVCAMute : MonoBehaviour
{
    private struct Param
    {
        public string name;
        public string key;
    }

    /// <summary>
    /// Each entry pairs a VCA path with the preference key that holds its saved volume.
    /// </summary>
    private Param[] parameters = new[]
    {
        new Param
        {
            name = "vca:/MASTER",
            key = "MasterVolume"
        },
        new Param
        {
            name = "vca:/MUSIC",
            key = "MusicVolume"
        },
        new Param
        {
            name = "vca:/VO",
            key = "DialogueVolume"
        },
        new Param
        {    
            name = "vca:/SFX",
            key = "SoundEffectsVolume"
        }
    };

    public float LerpDurationSeconds = 1f;

    private void Mute()
    {
        if (parameters == null) return;

        foreach (Param item in parameters)
        {
            var vca = RuntimeManager.GetVCA(item.name);

            vca.setVolume(0);
        }
    }

    private void UnmuteLerpVolume(Param item)
    {
        var vca = RuntimeManager.GetVCA(item.name);
        // VCAs whose lookup is invalid are skipped rather than faded.
        if (vca.isValid())
        {
            StartCoroutine(LerpVolume(LerpDurationSeconds, PlayerPrefsWrapper.GetFloat(item.key, 1f), vca));
        }
    }

    private void Unmute()
    {
        if (parameters == null || Singleton<GameManager>.applicationIsQuitting) return;

        foreach (Param item in parameters)
        {
            // Unity cannot start coroutines on an inactive object, which is why a disabled
            // object's fade is handed to GameManager.
            if (gameObject != null && gameObject.activeInHierarchy)
            {
                if (FMODExtensions.HasMasterBankLoaded())
                {
                    UnmuteLerpVolume(item);
                }
                else
                {
                    Param tempItem = item;
                    StartCoroutine(WaitForBankLoad(() =>
                    {
                        UnmuteLerpVolume(tempItem);
                    }));
                }
            }
            else if (!Singleton<GameManager>.applicationIsQuitting && Singleton<GameManager>.HasInstance)
            {
                GameManager.Instance.StartCoroutine(LerpVolume(LerpDurationSeconds, PlayerPrefsWrapper.GetFloat(item.key, 1f), RuntimeManager.GetVCA(item.name)));
            }
            else
            {
                var vca = RuntimeManager.GetVCA(item.name);
                if (vca.isValid())
                {
                    vca.setVolume(PlayerPrefsWrapper.GetFloat(item.key, 1f));
                }
            }
        }
    }

    private IEnumerator WaitForBankLoad(Action action)
    {
        // Loading is triggered only if master banks are neither loaded nor already being loaded,
        // and the coroutine then waits either way.
        if (!RuntimeManager.HaveMasterBanksLoaded && !FMODAddressableBankLoader.HasMasterBankLoadInitialized)
        {
            FMODAddressableBankLoader.Instance.Load();
            FMODAddressableBankLoader.LoadCurrentCampaignBanks();
        }

        yield return new WaitUntil(() => FMODExtensions.HasMasterBankLoaded());

        action?.Invoke();
    }

    private IEnumerator LerpVolume(float duration, float target, VCA vca)
    {
        float time = 0;
        float start;
        vca.getVolume(out start);
        // A zero or negative duration is treated as one second.
        if (duration <= 0f)
            duration = 1;

        float rate = 1 / duration;
        // The last step overshoots 1, and Mathf.Lerp clamps it, so the volume ends exactly on
        // target. For example, with duration 1 and 0.3-second frames, time goes 0.3, 0.6, 0.9,
        // 1.2.
        while (time <= 1f)
        {
            time += Time.deltaTime * rate;
            vca.setVolume(Mathf.Lerp(start, target, time));
            yield return null;
        }
    }

    private void OnEnable()
    {
        Mute();
    }

    private void OnDisable()
    {
        Unmute();
    }
}

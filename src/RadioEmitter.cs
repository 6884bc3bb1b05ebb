/*
 * Drives the radio StudioEventEmitter on the same GameObject. While enabled, the component is
 * registered in GameManager's radio emitter list. Each frame it pushes the music volume and radio
 * filter parameters to the emitter's instance, sets a global dialogue-music parameter, and sets
 * the volume according to AudioControllerFMOD.IsInside. LateUpdate records the distance to the
 * player, or to the vehicle while the player is in one. Settings come from player preferences on
 * Awake and whenever SetPlayerPrefs reports a change.
 */
using FMODUnity;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using System;
using UnityEngine;

[RequireComponent(typeof(StudioEventEmitter))]
public class RadioEmitter : MonoBehaviour
{
    public const string KEY_RADIO_FILTER = "RadioEffect";
    public const string KEY_RADIO_ENABLED = "KeepRadio";

    public const string KEY_PARAM_MUSICVOLUME = "music_volume";
    public const string KEY_PARAM_RADIOFILTER = "radio_filter";
    public const string KEY_PARAM_DIALOGUEMUSIC = "dialogue_music";

    private StudioEventEmitter _eventEmitter;

    /// <summary>
    /// The event description's maximum distance, or infinity when there is no emitter or its
    /// description is invalid.
    /// </summary>
    public float MaxDistance
    {
        get
        {
            if (Emitter != null)
            {
                Emitter.EventInstance.getDescription(out var desc);
                if (desc.isValid())
                {
                    desc.getMinMaxDistance(out var min, out var max);
                    return max;
                }
            }
            return float.PositiveInfinity;
        }
    }

    public float MusicVolume = 1f;
    public float MusicVolumeMuffled = .5f;

    public float Volume
    {
        get
        {
            // IsInside is set by InteriorAmbienceControllerFMOD.SetInterior.
            if (AudioControllerFMOD.IsInside)
                return MusicVolume;
            return MusicVolumeMuffled;
        }
    }

    /// <summary>
    /// Stays at negative infinity until the first LateUpdate where a PlayerManager exists.
    /// </summary>
    private float _distance = float.NegativeInfinity;
    public float Distance => _distance;

    /// <summary>
    /// music_volume receives MusicVolume only while the player has paused the game, and 0
    /// otherwise.
    /// </summary>
    private float paramMusicVolume => GameManager.IsGamePausedByPlayer ? MusicVolume : 0f;
    private float paramRadioFilter = 1f;

    /// <summary>
    /// 1 during a dialogue conversation or a player pause, otherwise 0.
    /// </summary>
    private float paramDialogueMusic => DialogueManager.IsConversationActive || GameManager.IsGamePausedByPlayer ? 1f : 0f;

    /// <summary>
    /// Static, so the setting is shared by every radio emitter.
    /// </summary>
    public static bool keepRadioEnabled = true;

    /// <summary>
    /// These start true so the first update tries each lookup. After a failed lookup they stay
    /// false, and that parameter is never touched again.
    /// </summary>
    private bool hasParamMusicVolume = true;
    private bool hasParamDialogueMusic = true;
    private bool hasParamRadioFilter = true;

    public StudioEventEmitter Emitter
    {
        get
        {
            if (_eventEmitter == null)
            {
                _eventEmitter = GetComponent<StudioEventEmitter>();
            }

            return _eventEmitter;
        }
    }

    private void LateUpdate()
    {
        if (PlayerManager.HasInstance)
        {
            if (PlayerManager.Instance.IsInVehicle)
                _distance = Vector3.Distance(PlayerManager.Instance.Vehicle.transform.position, transform.position);
            else
                _distance = Vector3.Distance(PlayerManager.Instance.PlayerController.transform.position, transform.position);
        }
    }

    private void Awake()
    {
        // The key argument is ignored, so an empty string simply forces a read of both settings.
        UpdateSettings(string.Empty);
    }

    private void OnEnable()
    {
        SetPlayerPrefs.OnSettingsChanged += UpdateSettings;
        if (!GameManager.Instance.AudioController.RadioController.RadioEmitters.Contains(this))
        {
            GameManager.Instance.AudioController.RadioController.RadioEmitters.Add(this);
        }
    }

    private void OnDisable()
    {
        SetPlayerPrefs.OnSettingsChanged -= UpdateSettings;
        // Removal is skipped during shutdown or when quitting to the menu, when the manager chain
        // may already be gone.
        if (GameManager.HasInstance &&
            !Singleton<GameManager>.applicationIsQuitting &&
            !GameManager.IsQuittingToMenu &&
            GameManager.Instance.AudioController != null &&
            GameManager.Instance.AudioController.RadioController != null &&
            GameManager.Instance.AudioController.RadioController.RadioEmitters != null &&
            GameManager.Instance.AudioController.RadioController.RadioEmitters.Contains(this))
        {
            GameManager.Instance.AudioController.RadioController.RadioEmitters.Remove(this);
        }
    }

    private void UpdateSettings(string key)
    {
        // The stored integer (default 1) is used directly as the radio_filter value.
        paramRadioFilter = PlayerPrefsWrapper.GetInt(KEY_RADIO_FILTER, 1);
        keepRadioEnabled = PlayerPrefsWrapper.GetInt(KEY_RADIO_ENABLED, 1) > 0;
    }

    private void Update()
    {
        if (Emitter != null)
        {
            UpdateParameters();
        }
    }

    private void UpdateParameters()
    {
        hasParamMusicVolume = SetParameterSafe(KEY_PARAM_MUSICVOLUME, paramMusicVolume, hasParamMusicVolume);
        hasParamRadioFilter = SetParameterSafe(KEY_PARAM_RADIOFILTER, paramRadioFilter, hasParamRadioFilter);
        hasParamDialogueMusic = SetGlobalParameterSafe(KEY_PARAM_DIALOGUEMUSIC, paramDialogueMusic, hasParamDialogueMusic);
        Emitter.EventInstance.setVolume(Volume);
    }

    /// <summary>
    /// Looks the parameter up on the emitter's instance only while hasParam is true. The first
    /// non-OK result returns false, and because the caller stores that result, the parameter is
    /// never looked up or set again for this emitter.
    /// </summary>
    private bool SetParameterSafe(string key, float value, bool hasParam)
    {
        if (hasParam)
        {
            FMOD.RESULT result = Emitter.EventInstance.getParameterByName(key, out var paramFMOD);
            if (result != FMOD.RESULT.OK)
            {
                hasParam = false;
                return hasParam;
            }
        }

        if (hasParam)
        {
            Emitter.EventInstance.setParameterByName(key, value);
        }

        return hasParam;
    }

    private bool SetGlobalParameterSafe(string key, float value, bool hasParam)
    {
        if (hasParam)
        {
            // Same rule as SetParameterSafe, but against the global FMOD Studio system rather than
            // this emitter's instance.
            FMOD.RESULT result = RuntimeManager.StudioSystem.getParameterByName(key, out var paramFMOD);
            if (result != FMOD.RESULT.OK)
            {
                hasParam = false;
                return hasParam;
            }
        }

        if (hasParam)
        {
            RuntimeManager.StudioSystem.setParameterByName(key, value);
        }

        return hasParam;
    }
}

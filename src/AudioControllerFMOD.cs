/*
 * Drives the game's FMOD audio from one component: a looping ambience event, a music/radio event,
 * randomly placed scatter one-shots, mixer VCA volumes and global reverb and dialogue parameters.
 * Each Update frame feeds vehicle speed, ambience region, wind, reverb zones and radio state into
 * the events. Music is held back by a per-day warmup timer, started by OnNextDay, SetRandomWarmup
 * or EnableRadio, before PlayMusic runs. OnEnable starts ambience, subscribes to settings,
 * loading, dialogue and day events, and runs the day setup at once. OnDisable and DisableMusic
 * stop and release both event instances.
 */
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Atmos;
using EVP;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[RequireComponent(typeof(VehicleRadioController))]
public class AudioControllerFMOD : MonoBehaviour
{
    /// <summary>
    /// Signature for handlers that are told when the static IsInside flag flips.
    /// </summary>
    public delegate void OnIsInsideChangedDelegate();
    /// <summary>
    /// Static, so every handler hears changes no matter which instance of this component is active.
    /// </summary>
    public static OnIsInsideChangedDelegate OnIsInsideChanged;

    //FMOD Event References.
    public CampaignDependentReference<EventReference> AmbienceEventReference;
    /// <summary>
    /// Created, started and released in PlayAmbience; OnDisable and DisableMusic stop it and clear
    /// the handle.
    /// </summary>
    EventInstance ambienceInstance;

    public EventReference ScatterEventReference;

    public CampaignDependentReference<EventReference> MusicEventReference;
    /// <summary>
    /// The radio/music event; its handle may be recreated lazily by Update, PlayMusic or OnNextDay
    /// whenever isValid is false.
    /// </summary>
    public EventInstance musicInstance;
    public bool playMusic = true;

    public Transform transform;
    public bool PlayScatterSounds;
    public Rigidbody rigidbody;

    /// <summary>
    /// Seconds since the last scatter one-shot; reset to zero each time one fires.
    /// </summary>
    float timeSinceLastScatterEvent;
    /// <summary>
    /// Angle in degrees, redrawn after each one-shot, used by GetPointOnCircle to place
    /// ScatterTransform around this object.
    /// </summary>
    float scatterRandomAngle;
    /// <summary>
    /// Seconds to wait before the next scatter one-shot, redrawn between ScatterSoundMinInterval
    /// and ScatterSoundMaxInterval after each shot.
    /// </summary>
    float scatterRandomTimeInterval = 1f;
    public float ScatterSoundPositionRadius = 1.0f;

    public float ScatterSoundMinAngle;
    public float ScatterSoundMaxAngle;

    public float ScatterSoundMinInterval = 1.0f;
    public float ScatterSoundMaxInterval = 5.0f;

    public GameObject ScatterTransform;

    public VehicleController Vehicle;
    public PlayerMovementController Player;
    public bool UpdateSpeedParameter = true;

    public float musicVolume = 1;

    VehicleRadioController _radioController;

    /// <summary>
    /// True while the start-of-day warmup timer has not yet reached its target, which is when
    /// Update keeps music from starting.
    /// </summary>
    public bool IsCooldownActive => timeSinceStartOfDay < startOfDayWarmupTime;

    //Private values for storing current settings.
    public AmbienceRegion lastAmbienceRegion = AmbienceRegion.Town;
    /// <summary>
    /// Static region written from outside; Update copies it into lastAmbienceRegion each frame
    /// before it is used for parameters, reverb and wind.
    /// </summary>
    public static AmbienceRegion AmbienceRegion = AmbienceRegion.Town;

    /// <summary>
    /// The region's enum value as a number, sent to the ambience event.
    /// </summary>
    private float lastAmbienceRegionID = 1;

    [Tooltip("Delay to switch from radio to ambient when moving out of range of our own truck.")]
    public float MaxRangeDelay = 3f;

    public static bool IsInTunnel
    {
        get;
        set;
    }

    /// <summary>
    /// The setter invokes OnIsInsideChanged only when the value really changes, so writing the same
    /// value twice raises no event.
    /// </summary>
    public static bool IsInside
    {
        get => _isInside;
        set
        {
            if (value != _isInside)
            {
                _isInside = value;
                OnIsInsideChanged?.Invoke();
            }
        }
    }

    static bool _isInside;
    /// <summary>
    /// PARAM_AMBIENCE and PARAM_CAR_SPEED hold the same parameter name.
    /// </summary>
    const string PARAM_AMBIENCE = "ambience_par", PARAM_CAR_SPEED = "ambience_par", PARAM_COLD_WIND = "ambience_cold_wind", PARAM_DIALOGUE_AMBIENCE = "dialogue_ambience", PARAM_DIALOGUE_MUSIC = "dialogue_music", PARAM_IN_TRUCK = "in_truck", PARAM_MUSIC_VOLUME = "music_volume";
    /// <summary>
    /// Public so other code can read or set the same global dialogue-music parameter that Update
    /// and PlayMusic write.
    /// </summary>
    public const string PARAM_GLOBAL_DIALOGUE = "dialogue_music";

    [HideInInspector]
    public float timeSinceStartOfDay;

    public float MinimumWarmup = 60;
    public float MaximumWarmup = 90;
    public float VolumeTransitionDuration = 1f;
    /// <summary>
    /// Seconds since EnableRadio reset it; muting during warmup waits until this reaches
    /// radioShutdownDelay.
    /// </summary>
    public float timeSinceRadioShutdown;

    public const float DEFAULT_RADIO_MAX_DISTANCE = 20f;
    /// <summary>
    /// Accumulates time while the player is not being served by the truck's outside radio; only
    /// once it passes MaxRangeDelay does the music follow this transform.
    /// </summary>
    public float rangeDelayCounter;

    public bool UseLerpForVolumes;

    const float VOLUME_OUTSIDE = 0.5f;

    [Tooltip("Amount of seconds to wait before starting ambience music at the start of a new day.")]
    public float startOfDayWarmupTime = 120f;
    public float randomWarmupTime = 60f;

    private void Update()
    {
        // Speed is a fraction of the vehicle's top speed, e.g. 45 percent becomes 0.45; a disabled
        // vehicle or a turned-off flag gives 0.
        if (gameObject.activeInHierarchy)
        {
            if (!UpdateSpeedParameter)
            {
                speed = 0f;
            }
            else if (Vehicle.gameObject.activeInHierarchy)
			{
                speed = Vehicle.SpeedAsPercentage / 100f;
			}
            else
			{
                speed = 0f;
			} 
        }

        lastAmbienceRegion = AmbienceRegion;
        lastAmbienceRegionID = (int)lastAmbienceRegion;

        // Both writes go to the same parameter name, and the second runs last, so the region
        // number is the value left for this frame.
        ambienceInstance.setParameterByName(PARAM_AMBIENCE, speed);
        ambienceInstance.setParameterByName(PARAM_AMBIENCE, lastAmbienceRegionID);

        // Wind only exists in the Seasons Greetings campaign, so other campaigns never touch the
        // cold-wind parameter.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            UpdateWindValue();
            ambienceInstance.setParameterByName(PARAM_COLD_WIND, windValue);
        }

        UpdateReverbZones();

        if (playMusic)
        {
            // Warmup phase: the music stays silent until timeSinceStartOfDay reaches
            // startOfDayWarmupTime.
            if (timeSinceStartOfDay < startOfDayWarmupTime)
            {
                timeSinceStartOfDay += Time.deltaTime;
                if(timeSinceRadioShutdown < radioShutdownDelay)
                    timeSinceRadioShutdown += Time.deltaTime;
                // Muting waits for the radio to be off, the shutdown delay to pass and no diner
                // radio override, so a quick radio toggle does not cut the music.
                if (musicInstance.isValid() && !IsRadioEnabled && timeSinceRadioShutdown >= radioShutdownDelay && !DinerRadio.overridePlayDinerRadio)
                    musicInstance.setVolume(0f);
            }
            else
            {
                // After warmup, a handle is created only when none exists and the game is not
                // quitting, so no event is made during teardown.
                if (!musicInstance.isValid() && !GameManager.IsQuittingToMenu && !GameManager.applicationIsQuitting)
                    musicInstance = RuntimeManager.CreateInstance(MusicEventReference.GetValue());
                if(musicInstance.isValid() && !IsRadioEnabled)
                {
                    PLAYBACK_STATE state;
                    musicInstance.getPlaybackState(out state);
                    //No need to play the event if it has already been played and is still playing.
                    if (state == PLAYBACK_STATE.STOPPED || state == PLAYBACK_STATE.STOPPING)
                        PlayMusic();
                    else
                        musicInstance.setVolume(1f);
                }
            }

            if (musicInstance.isValid())
            {
                // With the radio kept on, the player out of the truck but in radio range and the
                // radio parameter above 0, the music plays from the mail truck at half volume.
                if(RadioEmitter.keepRadioEnabled && !PlayerManager.Instance.IsInVehicle && RadioController != null && RadioController.GetRadioStatus() && RadioController.InRangeOfRadio && AudioManager.GetGlobalParameter(PARAM_RADIO) > 0)
				{
                    musicInstance.set3DAttributes(RuntimeUtils.To3DAttributes(PlayerManager.Instance.MailTruckStatic.transform));
                    musicInstance.setVolume(VOLUME_OUTSIDE);
                }
				else
				{
                    // Outside that case the music keeps its old position until rangeDelayCounter
                    // passes MaxRangeDelay, e.g. 3 seconds, and then follows this transform every
                    // frame.
                    if (rangeDelayCounter > MaxRangeDelay)
                        musicInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
                    else
                        rangeDelayCounter += Time.deltaTime;

                    
                    // Reads the RadioEffect setting, default 1, so the filter can be turned on or
                    // off from preferences.
                    musicInstance.setParameterByName("radio_filter", PlayerPrefsWrapper.GetInt("RadioEffect", 1));
                }

                // Gives 1 while the player has paused the game and 0 otherwise, unless the diner
                // radio override below forces 1 while not paused.
                musicVolume = GameManager.IsGamePausedByPlayer ? 1f : 0f;

                if (DinerRadio.overridePlayDinerRadio && !GameManager.IsGamePausedByPlayer)
                    musicVolume = 1f;

                musicInstance.setParameterByName(PARAM_MUSIC_VOLUME, musicVolume);

                FMODUnity.RuntimeManager.StudioSystem.setParameterByName(PARAM_DIALOGUE_MUSIC, paramDialogueMusic);
                // In-truck is 1 only when a player exists, sits in the vehicle and the game is not
                // paused by the player.
                musicInstance.setParameterByName(PARAM_IN_TRUCK, (PlayerManager.HasInstance && PlayerManager.Instance.IsInVehicle && !GameManager.IsGamePausedByPlayer) ? 1 : 0);

                AudioManager.SetGlobalParameter(PARAM_GLOBAL_DIALOGUE, paramDialogueMusic);

                // Passing false leaves the dialogue database unchecked on this per-frame refresh;
                // OnEnable and OnInitComplete pass true.
                UpdateRadioParameter(false);        
            }
        }
        else
        {
            // With music turned off, a playing or starting event is faded out rather than cut.
            if (musicInstance.isValid())
            {
                PLAYBACK_STATE state;
                musicInstance.getPlaybackState(out state);

                if (state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING)
                    musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }

        if (PlayScatterSounds && !GameManager.IsGamePaused)
        {
            timeSinceLastScatterEvent += Time.deltaTime;
            // Scatter one-shots fire at random intervals, e.g. with the default 1 to 5 seconds the
            // next shot waits somewhere in that range.
            if (timeSinceLastScatterEvent >= scatterRandomTimeInterval)
            {
                if (ScatterTransform)
                    RuntimeManager.PlayOneShotAttached(ScatterEventReference, ScatterTransform);
                timeSinceLastScatterEvent = 0.0f;
                scatterRandomAngle = Random.Range(ScatterSoundMinAngle, ScatterSoundMaxAngle);
                scatterRandomTimeInterval = Random.Range(ScatterSoundMinInterval, ScatterSoundMaxInterval);
            }
            
            // Runs every frame, so ScatterTransform follows this object at the current random
            // angle and ScatterSoundPositionRadius.
            if (ScatterTransform)
                ScatterTransform.transform.position = GetPointOnCircle(ScatterSoundPositionRadius, scatterRandomAngle);
        }
    }

    /// <summary>
    /// Mixer VCA paths matched to the volume settings in LoadPlayerPrefs and LoadAllPlayerPrefs.
    /// </summary>
    const string VCA_SFX = "vca:/SFX", VCA_VO = "vca:/VO", VCA_MUSIC = "vca:/MUSIC", VCA_MASTER = "vca:/MASTER";
    /// <summary>
    /// Global parameter names set by UpdateReverbZones to mark which reverb applies.
    /// </summary>
    const string REVERB_TOWN = "Reverb_Town", REVERB_FOREST = "Reverb_Forest", REVERB_PLAIN = "Reverb_Plain", REVERB_TUNNEL = "Reverb_Tunnel", REVERB_INSIDE = "Reverb_Inside";

    public void PlayMusic()
    {
        
        // When a new handle is made here it is also attached to the FMOD listener object, so it
        // follows the listener.
        if (!musicInstance.isValid() && !GameManager.IsQuittingToMenu)
        {
            musicInstance = RuntimeManager.CreateInstance(MusicEventReference.GetValue());
            RuntimeManager.AttachInstanceToGameObject(musicInstance, GameManager.Instance.FMODListenerObject.transform, null);
        }

        if (musicInstance.isValid())
        {
            PLAYBACK_STATE state;
            musicInstance.getPlaybackState(out state);

            if (state == PLAYBACK_STATE.STOPPED && !CreditsManager.IsPlayingCreditsEndGame)
            {
                //RADIO
                musicInstance.start();
                musicInstance.setVolume(1f);
                // Releasing right after start is the usual FMOD pattern: the event keeps playing
                // and is destroyed only once it stops.
                musicInstance.release();
                
            }
            else if (!CreditsManager.IsPlayingCreditsEndGame)
            {
                musicInstance.setVolume(1f);
            }
 
            FMOD.Studio.System system = RuntimeManager.StudioSystem;
            // The dialogue-music parameter is set from conversation state alone here, while Update
            // uses paramDialogueMusic, which also covers pausing and day end.
            system.setParameterByName(PARAM_DIALOGUE_MUSIC, CustomDialogueManager.IsConversationActive ? 1f : 0f);
            musicInstance.setParameterByName(PARAM_MUSIC_VOLUME, musicVolume);
            AudioManager.SetGlobalParameter(PARAM_GLOBAL_DIALOGUE, paramDialogueMusic);
        }
        else
        {
            Debug.LogError("Attempted to play music while instance was invalid.", gameObject);
        }
        
    }

    /// <summary>
    /// Gives the music event's maximum 3D distance, using DEFAULT_RADIO_MAX_DISTANCE of 20 when the
    /// event reports 0 or less, and positive infinity when no valid instance or description exists.
    /// </summary>
    public float RadioMaxDistance
    {
        get
        {
            if (musicInstance.isValid())
            {
                EventDescription description;
                musicInstance.getDescription(out description);
                if (description.isValid())
                {
                    description.getMinMaxDistance(out _, out var maxDistance);

                    if (maxDistance <= 0)
                        maxDistance = DEFAULT_RADIO_MAX_DISTANCE;

                    return maxDistance;
                }
            }

            return float.PositiveInfinity;
        }
    }

    void OnValidate()
    {
        // Fills missing references in the editor with the first VehicleController and
        // PlayerMovementController found in the scene.
        if (Vehicle == null) Vehicle = FindObjectOfType<VehicleController>(); 
        if (Player == null) Player = FindObjectOfType<PlayerMovementController>();
    }

    void PlayAmbience()
    {
        // Ambience starts fresh each time the component is enabled, using the reference for the
        // current campaign.
        ambienceInstance = RuntimeManager.CreateInstance(AmbienceEventReference.GetValue());
        ambienceInstance.start();
        ambienceInstance.release();

        ambienceInstance.setParameterByName(PARAM_AMBIENCE, 0);
        ambienceInstance.setParameterByName(PARAM_AMBIENCE, 0);
    }

    /// <summary>
    /// Fetched from this GameObject once and cached; RequireComponent ensures the component is
    /// there.
    /// </summary>
    public VehicleRadioController RadioController
    {
        get
        {
            if (_radioController == null)
            {
                _radioController = GetComponent<VehicleRadioController>();
            }

            return _radioController;
        }
    }

    private void OnEnable()
    {
        // If the dialogue system is not ready yet the radio check is deferred to OnInitComplete,
        // since the database check needs it.
        if (DialogueManager.Instance.isInitialized)
        {
            UpdateRadioParameter(true);
        }
        else
        {
            DialogueManager.Instance.initializationComplete += OnInitComplete;
        }

        SetPlayerPrefs.OnSettingsChanged += LoadPlayerPrefs;
        // LoadAllPlayerPrefs removes itself after running, so the faded volume load only happens
        // on the first loading completion.
        UILoadingStreamer.onDone += LoadAllPlayerPrefs;

        PlayAmbience();

        GameTimer.OnNextDay += OnNextDay;
        // Runs the day setup at once for the current day, then SetRandomWarmup draws a fresh
        // warmup and resets the timer.
        OnNextDay(TimeManager.Instance.Timer.GameTime.Day, true);
        SetRandomWarmup();
    }

    public void SetRandomWarmup()
    {
        // With the defaults 60 and 90 the music waits between one and one and a half minutes.
        startOfDayWarmupTime = Random.Range(MinimumWarmup, MaximumWarmup);

        timeSinceStartOfDay = 0;
    }

    /// <summary>
    /// Lets music start on the next Update by filling the warmup timer.
    /// </summary>
    public void DisableWarmup()
    {
        timeSinceStartOfDay = startOfDayWarmupTime;
    }

    void OnNextDay(int day, bool isNormalDay)
    {
        if (RadioController.debugging)
        {
            Debug.Log("day: " + day + ", normal: " + isNormalDay);
        }

        // On the intro day music is turned off, and the flag stays false until other code sets it
        // again.
        if (TimeManager.Instance.IsIntroDay)
            playMusic = false;

        // On other days, if music is wanted, a handle is made if needed, music starts and the
        // warmup is redrawn and reset.
        if (!TimeManager.Instance.IsIntroDay && playMusic)
        {
            if(!musicInstance.isValid())
                musicInstance = RuntimeManager.CreateInstance(MusicEventReference.GetValue());

            playMusic = true;
            PlayMusic();

            if (RadioController.debugging)
            {
                Debug.Log("OnNextDay");
            }

            timeSinceStartOfDay = 0;

            SetRandomWarmup();
        }
    }

    /// <summary>
    /// Subscribed in OnEnable when the dialogue system was not yet initialized.
    /// </summary>
    void OnInitComplete()
    {
        UpdateRadioParameter(true);
    }

    private void OnDisable()
    {
        // Stop with fade, release and clear the handle, so later isValid checks see no instance
        // and code can create a new one.
        if (ambienceInstance.isValid())
        {
            ambienceInstance.stop(STOP_MODE.ALLOWFADEOUT);
            ambienceInstance.release();
            ambienceInstance.clearHandle();
        }

        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
            musicInstance.release();
            musicInstance.clearHandle();
        }

        UILoadingStreamer.onDone -= LoadAllPlayerPrefs;

        SetPlayerPrefs.OnSettingsChanged -= LoadPlayerPrefs;

        GameTimer.OnNextDay -= OnNextDay;

        // Checked first, since the dialogue singleton may already be gone when this object is
        // disabled.
        if(DialogueManager.HasInstance)
            DialogueManager.Instance.initializationComplete -= OnInitComplete;
    }

    void LoadPlayerPrefs(string key)
    {
        // Maps a changed setting key to its VCA and applies it at once; keys not listed are
        // ignored.
        switch (key)
        {
            case "SoundEffectsVolume":
                UpdateVCA(VCA_SFX, "SoundEffectsVolume");
                break;
            case "DialogueVolume":
                UpdateVCA(VCA_VO, "DialogueVolume");
                break;
            case "MusicVolume":
                UpdateVCA(VCA_MUSIC, "MusicVolume");
                break;
            case "MasterVolume":
                UpdateVCA(VCA_MASTER, "MasterVolume");
                break;
        }
    }

    /// <summary>
    /// Fades a VCA from its current volume to target; a duration of 0 or less is treated as 1
    /// second. At 60 frames per second and 1 second, i rises about 0.0167 per frame, and Mathf.Lerp
    /// clamps the last step at target.
    /// </summary>
    IEnumerator LerpVolume(float duration, float target, FMOD.Studio.VCA vca)
    {
		float i = 0.0f;
		float start;
        vca.getVolume(out start);

        if (duration <= 0)
            duration = 1f;
        float rate = 1.0f / duration;

        while (i <= 1.0f)
        {
            i += Time.deltaTime * rate;
            vca.setVolume(Mathf.Lerp(start, target, i));
            yield return null;
        }
    }

    void UpdateVCA(string vca, string key, bool useLerp = false)
    {
        // Reads the stored volume under key and either sets it directly or fades to it over
        // VolumeTransitionDuration.
        var vcaRef = RuntimeManager.GetVCA(vca);
        if (useLerp)
        {
            StartCoroutine(LerpVolume(VolumeTransitionDuration, PlayerPrefsWrapper.GetFloat(key), vcaRef));
        }
        else
        {
            vcaRef.setVolume(PlayerPrefsWrapper.GetFloat(key));
        }
    }

    void LoadAllPlayerPrefs()
    {
        UpdateVCA(VCA_SFX, "SoundEffectsVolume", true);
        UpdateVCA(VCA_VO, "DialogueVolume", true);
        UpdateVCA(VCA_MUSIC, "MusicVolume", true);
        UpdateVCA(VCA_MASTER, "MasterVolume", true);

        UILoadingStreamer.onDone -= LoadAllPlayerPrefs;
    }

    void UpdateReverbZones()
    {
        // Skipped only while the intro is active on the intro day outside Seasons Greetings;
        // otherwise the outside mix follows IsInside.
        if (!GameManager.IsIntroActive || !TimeManager.Instance.IsIntroDay || GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            if (IsInside)
                VCPController.SetOutsideEnabled();
            else
                VCPController.SetOutsideDisabled();
        }

        //Shows what reverbzone is applied to the mix
        FMOD.Studio.System system = RuntimeManager.StudioSystem;
        // One reverb parameter per zone is set to 1: Town and Forest have their own, while Lake
        // and Field share Plain.
        system.setParameterByName(REVERB_TOWN, lastAmbienceRegion == AmbienceRegion.Town ? 1 : 0);
        system = RuntimeManager.StudioSystem;
        system.setParameterByName(REVERB_FOREST, lastAmbienceRegion == AmbienceRegion.Forest ? 1 : 0);
        system = RuntimeManager.StudioSystem;
        system.setParameterByName(REVERB_PLAIN, (lastAmbienceRegion == AmbienceRegion.Lake || lastAmbienceRegion == AmbienceRegion.Field) ? 1 : 0);
        system = RuntimeManager.StudioSystem;
        system.setParameterByName(REVERB_TUNNEL, IsInTunnel ? 1 : 0);
        system = RuntimeManager.StudioSystem;
        system.setParameterByName(REVERB_INSIDE, IsInside ? 1 : 0);
    }

    /// <summary>
    /// True only when the radio component exists, reports the radio on, and the global radio
    /// parameter is above 0.
    /// </summary>
    bool IsRadioEnabled => RadioController != null && RadioController.GetRadioStatus() && AudioManager.GetGlobalParameter(PARAM_RADIO) > 0;

    /// <summary>
    /// Static so other code can read the wind level last sent to the ambience event.
    /// </summary>
    public static float windValue = 0;
    const float MAX_WIND_TOWN = 0f;
    const float MAX_WIND_FOREST = 0.3f;
    const float MAX_WIND_LAKE = 0.5f;

    /// <summary>
    /// Wind peaks by region: Lake 0.5, Forest 0.3, Town and Field 0; any other region also gives 0.
    /// </summary>
    float GetMaxWindValue()
    {
        switch (lastAmbienceRegion)
        {
            case AmbienceRegion.Forest:
                return MAX_WIND_FOREST;
            case AmbienceRegion.Town:
                return MAX_WIND_TOWN;
            case AmbienceRegion.Lake:
                return MAX_WIND_LAKE;
            case AmbienceRegion.Field:
                return 0f;
        }
        return 0f;
    }

    void UpdateWindValue()
    {
        // Weather from Cloudy up, except None, silences the wind; e.g. clear weather at the lake
        // gives 0.5.
        if (WeatherControllerManager.CurrentWeather >= WeatherType.Cloudy && WeatherControllerManager.CurrentWeather != WeatherType.None)
        {
            windValue = 0;
            return;
        }
        windValue = GetMaxWindValue();
        return;
    }

    public static float RadioValue = 0;
    const string PARAM_RADIO = "Radio_param";

    /// <summary>
    /// This checks if a character is currently within a conversation, the game is paused by the player, or the day is ending.
    /// </summary>
    float paramDialogueMusic
    {
        get
        {
            // Returns 1 while a conversation runs, the player has paused or the day is ending, and
            // 0 otherwise.
            if (!CustomDialogueManager.IsConversationActive && !GameManager.IsGamePausedByPlayer && !TimeManager.EndingDay)
                return 0f;
            return 1f;
        }
    }

    /// <summary>
    /// This checks the radio controller to see if the radio is on in the character's inventory.
    /// </summary>
    /// <param name="CheckDatabase">Check if the lua variable for radio should be checked?</param>
    private void UpdateRadioParameter(bool CheckDatabase)
    {
        if (RadioController != null)
        {
            // RadioValue becomes 1 only if the radio is on and the day is not ending, with the
            // player in the vehicle or overrideRadioStatus set.
            RadioValue = RadioController.GetRadioStatus(CheckDatabase) && ((PlayerManager.Instance.IsInVehicle || overrideRadioStatus) && !TimeManager.EndingDay) ? 1 : 0;

            // Leaving the vehicle forces 0 unless the radio is being kept on outside.
            if (!PlayerManager.Instance.IsInVehicle && !RadioEmitter.keepRadioEnabled)
                RadioValue = 0f;

            if (musicInstance.isValid())
            {
                musicInstance.setParameterByName("radio_filter", PlayerPrefsWrapper.GetInt("RadioEffect", 1));
            }
        }
    }

    /// <summary>
    /// Lets the radio count as on for RadioValue while the player is out of the vehicle, unless
    /// keepRadioEnabled is off.
    /// </summary>
    public bool overrideRadioStatus;

    /// <summary>
    /// Stops the music instance and ambience instance.
    /// </summary>
    public void DisableMusic()
    {
        if (ambienceInstance.isValid())
        {
            ambienceInstance.stop(STOP_MODE.ALLOWFADEOUT);
            ambienceInstance.release();
            ambienceInstance.clearHandle();
        }

        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
            musicInstance.release();
            musicInstance.clearHandle();
        }
    }

    /// <summary>
    /// Enables the radio and sets the timeSinceStartOfDay to equal the warmup time.
    /// </summary>
    public void EnableRadio()
    {
        // Resetting the shutdown timer and filling the warmup timer makes Update treat music as
        // allowed at once.
        timeSinceRadioShutdown = 0;
        timeSinceStartOfDay = startOfDayWarmupTime;
        PlayMusic();
    }

    /// <summary>
    /// Places a point on a horizontal circle around this object, angle in degrees measured in the
    /// x-z plane; e.g. radius 1, angle 90 gives the object's position plus 1 on z.
    /// </summary>
    Vector3 GetPointOnCircle(float radius = 1, float angle = 0)
    {
        Vector2 point = new Vector2(transform.position.x, transform.position.z);
        float newX = (float)(radius * Mathf.Cos((angle) * Mathf.PI / 180)) + point.x;
        float newY = (float)(radius * Mathf.Sin((angle) * Mathf.PI / 180)) + point.y;
        return new Vector3(newX, transform.position.y, newY);
    }

    //Variables used to monitor the truck's state and reference values, and to be passed to FMOD parameters.

    //Used to calculate the truck's speed, and whether it is inside or outside.
    float speed;
    float RadioDefaultDistance = 20;
    float RadioMuffledDistance = 15;

    /// <summary>
    ///  Waits this amount of seconds before reducing volume to zero after turning off the radio.
    /// Prevents long pauses while disabling/enabling the radio.
    /// </summary>
    public float radioShutdownDelay = 1f;
    
}

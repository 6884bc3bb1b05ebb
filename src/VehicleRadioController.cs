using System.Collections.Generic;
using InControl;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the truck radio: it turns the radio on and off, keeps the dialogue database variable in
/// step, shows the first-days radio tutorial in the Classic campaign, and drives the FMOD radio and
/// music parameters from the player's distance to the truck and to other radio sources.
/// </summary>
public class VehicleRadioController : MonoBehaviour
{
    #region Constants

    // reference to variable in the dialogue database of whether the radio has been set on yet or not
    private readonly string radioVariableTag = "GameState.RadioAudio";

    private const string WEATHER_FORECAST_CONVERSATION_KEY = "Weather Forecast";
    private const string WEATHER_FORECAST_VARIABLE_KEY = "GameState.WeatherForecastDone";


    #endregion Private Fields

    #region Public Fields

    public string radioText; // Text for the dialogue box for the tutorial in the truck
    public Sprite keyImage; // the Keyboard image
    public Sprite controllerImage; // the Xbox Controller image
    public Sprite controllerImagePS;
    public GameObject tutorialCanvas; // the canvas window
    public TextMeshProUGUI canvasText; // the text on the tutorial canvas
    public Image canvasImage; // the Image object that will be switched between Xbox Controller and Keyboard

    #endregion Public Fields
    #region Private Fields

    /// <summary>
    /// The tutorial flags move from CheckForConversation to CheckForPlayerInTruck to
    /// hasShownTutorial to hasCompletedTutorial; each step gates the next one in
    /// CheckRadioTutorial.
    /// </summary>
    bool CheckForConversation; // True if the mail day conversation has been seen
    bool CheckForPlayerInTruck; // True if the tutorial conversation has previously been seen
    bool hasShownTutorial; // True if the tutorial has been shown in game.
    bool hasCompletedTutorial; // True if the player has manually turned off the radio
    bool radioStatus; // True if the radio is on. Script expects truck to be running off world's start -
                            // if starting on truck then turn off radio

    bool wasInVehicle; // True if the player was in the vehicle on the last frame.

    PixelCrushers.DialogueSystem.TextMeshProSupport.LocalizeTextMeshPro _localization;

    private bool isInVehicle; //true if player is in vehicle
    PixelCrushers.DialogueSystem.DialogueSystemEvents events; //list of events from dialogue manager for conversation start/end etc.

    private const string TAG_LORI_MEETING1 = "LoriYoung.Meeting1Done";
    #endregion Private Fields
    bool isRadioAllowed;    // The player cannot turn on the radio until after a dialog in the truck station


    #region Public Methods

    private void Start()
    {
        ResetRadioTutorial();
    }

    /// <summary>
    /// OnDisable removes every handler added here, so subscribing something new here also needs a
    /// matching unsubscribe there.
    /// </summary>
    private void OnEnable()
    {
        InputTypeBroadcaster.Instance.LastInputTypeChanged += OnInputTypeChanged;
        WorldTransition.OnTransition += OnTransition;
        // Takes the repair state on enable, so the radio cannot be turned on before the truck
        // station dialogue in early Classic days.
        isRadioAllowed = IsRadioFixed;

        InputManager.Instance.PlayerInput.VehiclePlayerActions.ToggleRadio.OnBindingsChanged += OnBindingsChanged;
        if (canvasText != null)
            _localization = canvasText.GetComponent<LocalizeTextMeshPro>();
    }

    /// <summary>
    /// Refreshes the button image only while the radio tutorial text is showing, so other text on
    /// the shared canvas keeps its own sprite.
    /// </summary>
    private void OnBindingsChanged()
    {
        if (canvasText.text == radioText)
        {
            UpdateTutorialSprite();
        }
    }

    void OnInputTypeChanged(BindingSourceType type)
    {
        if (canvasText.text == radioText)
        {
            UpdateTutorialSprite();
        }
    }

    private void OnDisable()
    {
        // While quitting, the singletons may already be gone, so each unsubscribe first checks
        // that its instance still exists.
        if (!InputManager.applicationIsQuitting)
        {
            if (!InputTypeBroadcaster.applicationIsQuitting && InputTypeBroadcaster.HasInstance &&
                InputTypeBroadcaster.Instance != null)
            {
                InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnInputTypeChanged;
            }

            if (InputManager.HasInstance && !InputManager.applicationIsQuitting &&
                InputManager.Instance.PlayerInput.VehiclePlayerActions != null)
            {
                InputManager.Instance.PlayerInput.VehiclePlayerActions.ToggleRadio.OnBindingsChanged -=
                    OnBindingsChanged;
            }

            WorldTransition.OnTransition -= OnTransition;
        }
    }

    /// <summary>
    /// Hides the tutorial on the transition to the player and shows it again on the transition
    /// back, until it is completed. From day 3, or outside the Classic campaign, the tutorial is
    /// marked complete and never comes back.
    /// </summary>
    private void OnTransition(bool transitioningToPlayer)
    {
        if (transitioningToPlayer)
        {
            if (hasShownTutorial)
            {
                tutorialCanvas.gameObject.SetActive(false);
            }
        }
        else
        {
            if (hasShownTutorial && !hasCompletedTutorial)
            {
                if (TimeManager.Instance.Timer.GameTime.Day >= 3 || GameManager.CurrentCampaign != Campaign.Classic)
                {
                    hasCompletedTutorial = true;
                    return;
                }

                tutorialCanvas.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reset the tutorial
    /// </summary>
    void ResetRadioTutorial()
    {
        // since radio is off, we need the dialogue to check if player is in truck station to turn on
        CheckForConversation = true;
        CheckForPlayerInTruck = false;
        hasShownTutorial = false;
        hasCompletedTutorial = false;
    }

    /// <summary>
    /// Input and the tutorial run before the audio update, so a toggle made this frame is heard in
    /// the same frame.
    /// </summary>
    private void Update()
    {
        // Skips everything while quitting, because the managers used below may already be torn
        // down.
        if (GameManager.IsQuittingToMenu || GameManager.applicationIsQuitting)
        {
            return;
        }

        isInVehicle = PlayerManager.Instance.IsInVehicle;

        CheckInput();
        CheckRadioTutorial();

        UpdateRadioState();
    }

	/// <summary>
	/// Each check returns as soon as the player is within a radio source's range; nothing is done
	/// past these checks.
	/// </summary>
	private void UpdateRadioAmbience()
    {
        foreach(RadioEmitter emitter in RadioEmitters)
        {
            if (Vector3.Distance(
                PlayerManager.Instance.PlayerController.transform.position,
                emitter.transform.position) <= emitter.MaxDistance)
            {
                Debug.Log("InRange Radio");
                return;
            }
        }

        if (RadioEmitter.keepRadioEnabled && !PlayerManager.Instance.IsInVehicle && GetRadioStatus(false) && 
            Vector3.Distance(PlayerManager.Instance.PlayerController.transform.position, 
            PlayerManager.Instance.MailTruckStatic.transform.position) <= GameManager.Instance.AudioController.RadioMaxDistance)
        {
            Debug.Log("InRange VehicleRadio");
            return;
        }
    }

    /// <summary>
    /// Called by Update, checks input and toggles radioStatus, then calls TurnOnOffRadio
    /// </summary>
    void CheckInput()
    {
        // All radio input is ignored while the camera fade is running.
        if (isInVehicle)
        {
            if (!CameraManager.Instance.IsFadeActive)
            {
                //important to not have radio conversation start before exitting truck

                if (!wasInVehicle)
                {
                    // The && binds tighter than ||, so endless mode turns the radio on with every
                    // entry whatever the campaign or day; otherwise only Seasons Greetings day 29
                    // does.
                    if ((GameManager.CurrentCampaign == Campaign.SeasonsGreetings) &&
                        (TimeManager.Instance.Timer.GameTime.Day == 29) || 
                        GameManager.EndlessMode)
                    {
                        SetRadioStatus( true);
                    }
                    else if (!DialogueLua.GetVariable(WEATHER_FORECAST_VARIABLE_KEY).AsBool)
                    {
                        CustomDialogueManager.StartMusing(WEATHER_FORECAST_CONVERSATION_KEY);

                        //don't show radio weather conversation again
                        DialogueLua.SetVariable(WEATHER_FORECAST_VARIABLE_KEY, true);

                        SetRadioStatus(false);

                        //check for conversation end, then turn radio on
                        if (events == null)
                            events = PixelCrushers.DialogueSystem.DialogueManager.Events;

                        // Listens for both end and cancel, so skipping the forecast still turns
                        // the radio on. The early return stops the toggle press from being read on
                        // the entry frame.
                        if (events != null)
                        {
                            events.conversationEvents.onConversationEnd.AddListener(EnableRadioOnEndConversation);
                            events.conversationEvents.onConversationCancelled.AddListener(EnableRadioOnEndConversation);
                        }
                            

                        return;
                    }
                }


                //look for input from player to toggle radio
                if (InputManager.Instance.PlayerInput.VehiclePlayerActions.ToggleRadio.WasReleased &&
                    !CustomDialogueManager.IsConversationActive)
                {
                    SetRadioStatus(!radioStatus);

                    if (hasShownTutorial)
                    {
                        hasCompletedTutorial = true;
                        RemoveRadioTutorial();

                    }
                }

                  
            }
        }

        // Stored even when out of the vehicle, so the next entry is seen as a fresh entry.
        if (!isInVehicle || !CameraManager.Instance.IsFadeActive)
            wasInVehicle = isInVehicle;
    }

    /// <summary>
    /// Turns the radio on once and removes both listeners, so later conversations do not switch the
    /// radio on again.
    /// </summary>
    private void EnableRadioOnEndConversation(Transform transform)
    {
        SetRadioStatus(true);
        if (events == null)
            events = DialogueManager.Instance.gameObject.GetComponent<PixelCrushers.DialogueSystem.DialogueSystemEvents>();
        events.conversationEvents.onConversationEnd.RemoveListener(EnableRadioOnEndConversation);
        events.conversationEvents.onConversationCancelled.RemoveListener(EnableRadioOnEndConversation);
    }

    /// <summary>
    /// Set the status of the radio in the dialogue database
    /// And update the music audiocontroller
    /// </summary>
    /// <param name="Status"></param>
    public void SetRadioStatus(bool Status)
    {
        isRadioAllowed = IsRadioFixed;

        if (isRadioAllowed)
        {
            radioStatus = Status;
            if (Status)
            {
                var audioController = GameManager.Instance.AudioController;
                if (audioController)
                {
                    audioController.playMusic = true;
                    audioController.overrideRadioStatus = (PlayerPrefsWrapper.GetInt("KeepRadio", 1) > 0); //If the radio menu is "On" is true
                }
            }

            // conv variable exists in database, setting radio to whatever status is
            if (DialogueLua.DoesVariableExist(radioVariableTag))
            {
                DialogueLua.SetVariable(radioVariableTag, radioStatus);


            }
            else // this exception means we need to update our Dialogue Database
            {
                Debug.LogError("\"" + radioVariableTag + "\" wasn't found in the database. Variable wasn't set");
            }
        }
    }

    /// <summary>
    /// Return true if the db variable about radio is true, and tell us if we can change it with CheckRadio inputff
    /// </summary>
    public bool GetRadioStatus(bool CheckDatabase = false)
    {
        //special case is AudioController's music manager - we need to keep radio while in pod area
        if (CheckDatabase)
        {
            if (DialogueLua.DoesVariableExist(radioVariableTag))
            {
                radioStatus = DialogueLua.GetVariable(radioVariableTag).asBool;
            }
            else
            {
                radioStatus = false;
                Debug.LogError("\"" + radioVariableTag + "\" wasn't found in the database. Turning off radio");
            }
        }

        return radioStatus;
    }

    /// <summary>
    /// Check the dialogue database for a special flag that gets set mid-game
    /// </summary>
    private bool IsRadioFixed
    {
        get
        {
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    if (TimeManager.Instance.Timer.GameTime.Day > 2) return true;

                    if (DialogueLua.DoesVariableExist(TAG_LORI_MEETING1))
                        return DialogueLua.GetVariable(TAG_LORI_MEETING1).asBool;

                    break;
                case Campaign.SeasonsGreetings:
                    return true;
            }

            return true;
        }
    }

    /// <summary>
    ///  The order of operations is to check for start conversation, check if player is in truck, then
    /// Set the radio tutorial
    /// </summary>
    public void CheckRadioTutorial()
    {
        if (GameManager.CurrentCampaign != Campaign.Classic) return; // no tutorial outside of campaign mode

        if (!hasShownTutorial && !hasCompletedTutorial)
        {
            //conversation is complete, check for player in trick against, then set radio tutorial
            if (CheckForConversation && !CheckForPlayerInTruck && IsRadioFixed) // it is MAIL DAY
            {
                CheckForPlayerInTruck = true;
                CheckForConversation = false;
            }

            if (CheckForPlayerInTruck)  // it's mail day
            {
                if (isInVehicle)
                {
                    SetRadioTutorial(); // player is in truck, then show radio tutorial
                }
            }
        }
    }

    /// <summary>
    /// Set the radio tutorial and toggle it's ability to show
    /// </summary>
    public void SetRadioTutorial()
    {
        if (TimeManager.Instance.Timer.GameTime.Day < 3 && GameManager.CurrentCampaign == Campaign.Classic && !GameManager.EndlessMode)
        {
            CheckForPlayerInTruck = false;

            tutorialCanvas.gameObject.SetActive(true);
            canvasText.text = radioText;

            if (_localization == null)
                _localization = canvasText.GetComponent<LocalizeTextMeshPro>();

            // The text changes in code, so the localisation must be refreshed or the raw text
            // would show.
            _localization.UpdateText();
            UpdateTutorialSprite();
            hasShownTutorial = true;
        }
        else
        {
            RemoveRadioTutorial();
        }
    }

    /// <summary>
    /// Keeps the current sprite when the library has no image for the bound input.
    /// </summary>
    private void UpdateTutorialSprite()
    {
        string inputKey = string.Empty;
        inputKey = ControllerImageLibrary.Instance.FindKeyForInput(InputManager.Instance.PlayerInput.VehiclePlayerActions.ToggleRadio);

        //try to find the corresponding sprite
        if (ControllerImageLibrary.Instance.HasKey(inputKey))
            {
                canvasImage.sprite =
                    ControllerImageLibrary.Instance.FindSpriteForPlayerAction(InputManager.Instance.PlayerInput.VehiclePlayerActions.ToggleRadio);
            }
    }

	/// <summary>
	/// remove the tutorial
	/// </summary>
	private void RemoveRadioTutorial()
    {
        // Marks the tutorial complete, so clearing the canvas also ends the tutorial for good.
        tutorialCanvas.gameObject.SetActive(false);
        canvasImage.sprite = null;
        canvasText.text = string.Empty;
        hasCompletedTutorial = true;
    }

    void LateUpdate()
    {
        // Distance is zero while driving, so the truck always counts as in range.
        if (PlayerManager.Instance.IsInVehicle)
        {
            distanceToTruck = 0f;
            return;
        }

        distanceToTruck = Vector3.Distance(
            PlayerManager.Instance.PlayerController.transform.position,
            PlayerManager.Instance.MailTruckStatic.transform.position);
    }

    #endregion Public Methods

	private float distanceToTruck;
	public bool InRangeOfRadio = false;
	public bool InRangeOfRadioOther = false;
	public bool debugging = true;
	public List<RadioEmitter> RadioEmitters = new List<RadioEmitter>();

    private const string PARAM_RADIO = "Radio_param";
    private const string PARAM_MUSIC_RANGE = "music_range";

    public bool PlayerHasRadioEnabled
    {
        get { return GetRadioStatus(true); }
    }

	private AudioControllerFMOD _controller;
    private AudioControllerFMOD AudioController
    {
        get {
            if(_controller == null)
            {
                _controller = GameManager.Instance.AudioController;
            }

            return _controller;
        }
    }

    public bool playerHadRadioEnabled = false;
    public bool wasInRangeOfOther = false;
    public bool wasInRangeOfSelf = false;

    public float TruckMaxDistance = 40f;
    public float cooldownDuration = 5f;

    float cooldownTimer = 0f;

	private bool radioEnabled = false;

    private float value = 0f;

    /// <summary>
    /// Works out the in-range flags, sets the global radio parameter and the music range parameter,
    /// then runs the warmup and cooldown handling. It compares this frame's state with last
    /// frame's, kept in the "had" and "was" fields at the end.
    /// </summary>
    void UpdateRadioState()
    {
		radioEnabled = PlayerHasRadioEnabled;

		InRangeOfRadio = false;
		InRangeOfRadioOther = false;

        //Audio Controller distance does not use squared distance since there needs to be accurate attenuation

        if(AudioController != null && distanceToTruck <= AudioController.RadioMaxDistance)
		{
			InRangeOfRadio = true;
		}

        //Radio speaker calculates squared dist, but does check accurately by multiplying distance back
		if(RadioEmitters != null && RadioEmitters.Count > 0)
		{
			foreach(RadioEmitter radioEmitter in RadioEmitters)
			{
				if(radioEmitter.Distance <= radioEmitter.MaxDistance)
				{
					InRangeOfRadioOther = true;
				}
			}
		}

		// The truck radio is heard only in the vehicle or within RadioMaxDistance of it. The diner
		// override forces the parameter to 1 whatever the radio state.
		value = (PlayerHasRadioEnabled) ? 1f : 0f;
		if(PlayerManager.HasInstance && !PlayerManager.Instance.IsInVehicle && !InRangeOfRadio)
		{
			value = 0f;
		}
		if(DinerRadio.overridePlayDinerRadio)
		{
			value = 1f;
		}

		AudioManager.SetGlobalParameter(PARAM_RADIO, value);



        if (AudioController != null && AudioController.musicInstance.isValid())
        {
			AudioController.musicInstance.setParameterByName(PARAM_MUSIC_RANGE, ((InRangeOfRadioOther) ? 1f : 0f));
        }

        if(PlayerHasRadioEnabled && AudioController != null)
        {
			if(!playerHadRadioEnabled && debugging)
			{
				Debug.Log("Enable radio");
			}
            AudioController.EnableRadio();
			if(AudioController.musicInstance.isValid())
			{
				AudioController.musicInstance.setVolume(1f);
			}
        }

        if(!InRangeOfRadio && wasInRangeOfSelf)
        {
            //Reset any dinerRadio delayed music
			if(debugging)
            {
                Debug.Log("Moved out of range truck radio");
            }
            AudioController.rangeDelayCounter = 0.0f;
        }

		// With the radio off and no other source nearby: turning it off starts the cooldown full,
		// at cooldownDuration, so music stays at default volume at once; leaving another source's
		// range resets the timer to 0 and waits cooldownDuration seconds.
		if(!PlayerHasRadioEnabled && !InRangeOfRadioOther)
        {
            if (playerHadRadioEnabled)
            {
                //This handles the pod, it wont trigger if there is a diner nearby

                //If player turned radio off while out of range
                //Start cooldown to keep music at default volume
                cooldownTimer = cooldownDuration;
                if (debugging)
				{
					Debug.Log("Disable radio default");
				}
				AudioController?.SetRandomWarmup();
            }

            if(wasInRangeOfOther)
			{
				//player must have moved out of range / driven away
				//Disable warmup window (Timefallback) & set a new random start time
                cooldownTimer = 0.0f;
                if(debugging)
				{
					Debug.Log("RadioDisabled out of range");
				}

                this.AudioController?.SetRandomWarmup();

            }

            if(cooldownTimer < cooldownDuration)
			{
				//while cooldown happens with radio disabled and nothing nerby
				//count up and let ambiance be at default volume

				cooldownTimer += Time.deltaTime;

			}
            else
            {
                // Not in range, cooldown expired - we are back in normal fading behavior
                // therefore we need to make sure the ambiance doesnt stay muted if it should be playing

                if(AudioController != null && !AudioController.IsCooldownActive)
                {
					if(AudioController.musicInstance.isValid())
					{
						AudioController.musicInstance.setVolume(1f);
					}
                }
            }
		}

        // Turning the radio off, or newly entering another source's range, hands the warmup over
        // to the nearby source.
        if (!PlayerHasRadioEnabled && InRangeOfRadioOther)
        {
            if (playerHadRadioEnabled)
            {
                //If player turn off radio in range of a diner 

                if(debugging) 
                {
                    Debug.Log("Disable radio in range");
                }

                //Set DinerRadio warmup time if not yet done and proceed to regular audioController warmup startTimer
                //so if the player dont come closer again, the DinerRadio will still sets audioController back to normal
                //start effect, else audioController will keep waiting for DinerRadio forever
                AudioController.DisableWarmup();
            }

            if(!wasInRangeOfOther)
			{
                if (debugging) 
                {
                    Debug.Log("RadioDisabled but in range");
                }

                AudioController.DisableWarmup();
			}
		}

        // Saved last, so the edge checks above compare against the previous frame.
        playerHadRadioEnabled = PlayerHasRadioEnabled;
        wasInRangeOfOther = InRangeOfRadioOther;
        wasInRangeOfSelf = InRangeOfRadio;
    }

	/// <summary>
	/// Shows the radio and music audio state for debugging; it is not called from the code shown.
	/// </summary>
	void DrawRadioStateDebug()
	{
		GUILayout.Label("PlayMusic: " + GameManager.Instance.AudioController.playMusic.ToString());

		FMOD.Studio.PLAYBACK_STATE playbackState;
		GameManager.Instance.AudioController.musicInstance.getPlaybackState(out playbackState);
		
		GUILayout.Label(
			"Emitter: " + AudioController.MusicEventReference.GetValue().ToString() + 
			", state: " + playbackState.ToString() + 
			", distance: " + distanceToTruck.ToString("N2") + "/" +  GameManager.Instance.AudioController.RadioMaxDistance.ToString("N2")
		);

		FMOD.Studio.PLAYBACK_STATE playbackState2;
		foreach(RadioEmitter emitter in RadioEmitters)
		{
			emitter.Emitter.EventInstance.getPlaybackState(out playbackState2);
			GUILayout.Label(
				"Emitter: " + emitter.Emitter.Event + 
				", state: " + playbackState2.ToString() + 
				", distance: " + emitter.Distance.ToString("N2") + "/" +  emitter.MaxDistance.ToString("N2")
			);
		}

		GUILayout.Label("PlayerHasRadioEnabled: " + PlayerHasRadioEnabled.ToString());
		GUILayout.Label("InRangeOfRadio: " + InRangeOfRadio.ToString());
		GUILayout.Label("InRangeOfRadioOther: " + InRangeOfRadioOther.ToString());
		GUILayout.Label("Radio_param: " + AudioManager.GetGlobalParameter(PARAM_RADIO).ToString());
		GUILayout.Label("dialogue_music: " + AudioManager.GetGlobalParameter("dialogue_music").ToString());

        float value = 0f;
		GameManager.Instance.AudioController.musicInstance.getParameterByName(PARAM_MUSIC_RANGE, out value);
		GUILayout.Label("music_range: " + value.ToString());

		GameManager.Instance.AudioController.musicInstance.getVolume(out value);
		GUILayout.Label("MusicInstance Volume: " + value.ToString());

		GUILayout.Label("Timer: " + cooldownTimer.ToString("N2") + "/" + cooldownDuration.ToString("N2"));

		GUILayout.Label("TimerAudioController: " + GameManager.Instance.AudioController.timeSinceStartOfDay.ToString("N2") + "/" + GameManager.Instance.AudioController.startOfDayWarmupTime.ToString("N2"));

        GUILayout.Label("TimerSwitchDelay: " + GameManager.Instance.AudioController.rangeDelayCounter.ToString("N2") + "/" + GameManager.Instance.AudioController.MaxRangeDelay.ToString("N2"));
	}
}

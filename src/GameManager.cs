/*
 * Coordinates one game session. Awake makes sure an input manager exists and synchronously creates
 * the current campaign's player from an Addressables reference. OnEnable then either resumes a
 * pending save through StartGame or waits for the loading screen to hide before starting the
 * intro. Loading runs as the LoadGameEnum coroutine, which restores time, positions, cameras and
 * deliveries from DataManager.CurrentLoad, and it finishes in FinishLoadFade once the flow fade is
 * done. Saving is a handshake: SaveGame raises OnStartSave, each handler calls IncrementSaveData,
 * and the last one triggers DataManager.SaveData. Static flags and events share pause, intro,
 * loading and menu state with other systems, and Lua functions registered in OnEnable let
 * conversations drive teleports, credits and mail.
 */
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using FMOD.Studio;
using Cinemachine;
using FMODUnity;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using TMPro;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.Playables;
using System.Collections;
using System.Collections.Generic;
using System.Linq; // Required for LINQ-to-Objects
using UnityEngine.ResourceManagement.ResourceLocations;
using Lake;


/// <summary>
/// A scene singleton whose static fields and events are shared with other systems. Static values
/// persist across scene loads, so flags such as EndlessMode and IsGameLoading carry state from the
/// previous scene into the next GameManager's Awake and OnEnable.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public delegate void NextDayEvent();
    /// <summary>
    /// A plain public static delegate field rather than an event, so any code can assign or clear
    /// it. It is raised only by InvokeStartOfDayCompleteDelayed, after that method's delay.
    /// </summary>
    public static NextDayEvent OnStartOfDayComplete;

    /// <summary>
    /// These objects are destroyed by DisposeIntroDirectors, which runs both when the intro is
    /// skipped and at the start of LoadGameEnum.
    /// </summary>
    public GameObject[] DisposableIntroDirectors;
    /// <summary>
    /// Used by SkipIntroToDayTwoAfterFade, which pauses each playing director, deactivates it and
    /// then reactivates it. Null entries are tolerated there and filtered out of the array.
    /// </summary>
    public IntroSequenceDirector[] IntroDirectors;
    public PlayableDirector PrologueDirector;
    public IntroSequenceDirector IntroDirector;
    public VanTransitionTrigger[] StaticTruckDoors;
    public DisableAnimator FadeAnimator;
    public Image FadeImage;
    public Transform PlayerStartPosition;
    public Transform TruckStartPosition;
    public GameObject Tutorial;
    public DisableAnimator AnimatorDisable;
    public IntroEnterHouseListener EnterHouseListener;
    public Button SkipIntroButton;

    // Seasons Greetings
    public GameObject CreditsSegrTVFrame;
    public Material CreditsSegrTVFramePostProcessingMaterial;
    /// <summary>
    /// Created or reused on the main camera by ShowCreditsTVFrame and destroyed by
    /// HideCreditsTVFrame. TriggerTvOffEffect only logs an error while this is null.
    /// </summary>
    private ApplyCRTEffect CRTEffectComponent;

    public Transform worldMainParent;
    /// <summary>
    /// Awake loads and instantiates exactly one of these two references according to
    /// CurrentCampaign, and OnDestroy releases the matching one. A campaign that is neither value
    /// falls back to the classic reference in both places.
    /// </summary>
    public AssetReference classicPlayer;
    public AssetReference segrPlayer;

    /// <summary>
    /// Title of the conversation that StartIntro starts for the SeasonsGreetings campaign in place
    /// of playing the prologue timeline.
    /// </summary>
    [PixelCrushers.DialogueSystem.ConversationPopupAttribute(true)]
    public string PrologueConversationSegr = "Prologue";

    /// <summary>
    /// ShowCredits and HideCredits toggle the GameObject of whatever CreditsManager this reference
    /// returns for the current campaign.
    /// </summary>
    public CampaignDependentReference<CreditsManager> Credits = new CampaignDependentReference<CreditsManager>();

    private InputManager InputManagerInstance;

    public GameObject InputManagerPrefab;

    /// <summary>
    /// Set to true by the load, skip, tutorial and SeasonsGreetings intro paths. The transition
    /// logic that reads it lives outside this class.
    /// </summary>
    public bool hasDoneFirstTransition = false;
    public bool playerIsOnFoot;

    [HideInInspector]
    public PlayerInteractable LastInteracted;

    public CinemachineVirtualCamera VehicleCamera;
    public CustomCameraController VehicleCameraController;

    public Camera VideoPlayerCamera;

    public CinemachineVirtualCamera PlayerCamera;
    public CinemachineVirtualCamera PreviousCamera;

    public PlayerCameraController PlayerCameraController;

    public GameObject FMODListenerObject;
    public InteriorAmbienceControllerFMOD InteriorAmbienceController;

    public EVP.VehicleController VehicleController;

    public CanvasGroup savingIndicatorCanvasGroup;

    private FlowHandler _flowHandler;
    /// <summary>
    /// Found in the scene on first access and then cached. While no FlowHandler exists,
    /// FindObjectOfType runs again on every access and the property returns null.
    /// </summary>
    public FlowHandler FlowHandler
    {
        get
        {
            if (_flowHandler == null)
            {
                _flowHandler = FindObjectOfType<FlowHandler>();
            }

            return _flowHandler;
        }
    }


    public TextMeshProUGUI NotificationText;
    public Animator NotificationAnimator;

    /// <summary>
    /// Notification strings. ShowDeleteNotification joins DELETED, the id and SUCCESFULLY, so an id
    /// of "3" produces "DELETED 3 SUCCESSFULLY".
    /// </summary>
    const string SAVED_SUCCESFULLY = "Saved Successfully";

    const string DELETED = "DELETED ";
    const string SUCCESFULLY = " SUCCESSFULLY";

    public CinemachineBrain cinemachineBrain;
    private float timeSinceLastConversation = 0f;

    public PlayerTeleport ReusableTeleport;

    [HideInInspector]
    public GameObject ActiveWorldTransition;

    public Transform MailtruckStaticTeleportPosition;
    public CargoDoor CargoDoor;

    [HideInInspector]
    public IceCollisionHandler IceCollisionHandler;

    public WorldTransition DefaultWorldTransition;

    public float conversationActiveDelay = 0.5f;

    /// <summary>
    /// Keyed by the world transition name, as stored in GameData.WorldTransition. LoadGamePlayer
    /// skips its whole restore step when the saved name is absent. FinishSkipIntro and
    /// StartTutorial use the indexer directly and throw KeyNotFoundException if their key is
    /// missing.
    /// </summary>
    public Dictionary<string, WorldTransition> TransitionList = new Dictionary<string, WorldTransition>();

    /// <summary>
    /// Raised by both ConversationEnd overloads. OnEnable adds ResetActivePlayableDirector as a
    /// listener, and SetTeleportStreamerTarget adds ResetTeleportStreamerTarget, which removes
    /// itself after one call.
    /// </summary>
    [HideInInspector]
    public UnityEvent OnConversationEnd = new UnityEvent();

    const float POST_PROLOGUE_WAIT_DURATION = 1f;
    const float CAMERA_NEAR_CLIP_PLANE = 0.4f;
    const float KINEMATIC_DELAY = 1f;

    /// <summary>
    /// The getter combines the stored flag with live conditions. Pausing is refused while
    /// CameraManager reports a real fade, and while credits are playing unless the campaign is
    /// SeasonsGreetings. The setter changes only the stored flag, so reading the value back right
    /// after setting true can still give false. For example: flag true, no fade, credits playing,
    /// Classic campaign gives false.
    /// </summary>
    public static bool IsPauseAllowed
    {
        get { return _isPauseAllowed && !Singleton<CameraManager>.Instance.ActualFadeActive && (!CreditsManager.AreCreditsPlaying || CurrentCampaign == Campaign.SeasonsGreetings); }
        set { _isPauseAllowed = value; }
    }

    private static bool _isPauseAllowed = false;

    /// <summary>
    /// Unlike IsPauseAllowed, this checks HasInstance first, so it returns false when no
    /// CameraManager instance exists.
    /// </summary>
    public bool IsFadeActive
    {
        get
        {
            return Singleton<CameraManager>.HasInstance && Singleton<CameraManager>.Instance.ActualFadeActive;
        }
    }

	/// <summary>
	/// These static flags survive scene loads. QuitToMenu clears EndlessMode and
	/// IsGameLoadingEndlessMode together.
	/// </summary>
	public static bool EndlessMode = false;
    public static bool IsGameStarted = false;

    /// <summary>
    /// A fixed spawn pose used by Awake only for an endless-mode start that is not loading a save.
    /// </summary>
    private readonly Vector3 ENDLESS_MODE_PLAYER_START_POSITION = new Vector3(-5.083526f, 25.65f, 644.2092f);
    private readonly Vector3 ENDLESS_MODE_PLAYER_START_ROTATION = new Vector3(0f, -15.788f, 0f);

    /// <summary>
    /// The setter raises OnCampaignChanged before copying the value into
    /// DialogueManager.CurrentCampaign. Handlers that read the dialogue side during the event
    /// therefore still see the previous campaign. Assigning the same value again still raises the
    /// event.
    /// </summary>
    public static Campaign CurrentCampaign
    {
        get
        {
            return currentCampaign;
        }
        set
        {
            currentCampaign = value;

            if (OnCampaignChanged != null)
            {
                OnCampaignChanged();
            }

            DialogueManager.CurrentCampaign = currentCampaign;
        }
    }
    private static Campaign currentCampaign = Campaign.Classic;
    public static string GetCampaignLabel()
    {
        return CurrentCampaign.Description();
    }

    public delegate void CampaignEvent();
    public static event CampaignEvent OnCampaignChanged;

    public delegate void PauseEvent(bool requestedByUser);
    public static event PauseEvent OnPaused;
    public static event PauseEvent OnResume;
    public static bool IsGamePausedByPlayer = false;

    public delegate void GameEvent();
    public static event GameEvent OnNewGame;
    public static event GameEvent OnGameLoaded;
    public static event GameEvent OnStartSave;
    public static event GameEvent OnStartLoad;
    public static event GameEvent OnGameSaved;

	public static bool IsInitialized = false;
    public static bool IsIntroActive = true;
    public static bool SkippedIntro = false;

    /// <summary>
    /// The one-based day of the last loaded save, set near the end of LoadGameEnum. It stays 0
    /// until a save has been loaded.
    /// </summary>
    public static int DayLoadedSave = 0;

	/// <summary>
	/// Holds the Time.time of the most recent UnpauseGame call. The value -1 means no unpause has
	/// happened yet.
	/// </summary>
	public static float TimeResumePause = -1f;

    public static bool IsGameLoading = false;
    public static bool IsGameLoadingEndlessMode = false;

    public static bool IsMenuOpen = false;
    public static bool IsMainMenuActive = false;
    public static bool IsQuittingToMenu = false;

    [SerializeField] private float returnToMenuFadeDuration = 3f;

    /// <summary>
    /// Derived only from Time.timeScale, so anything else that sets the time scale to 0 also counts
    /// as paused here.
    /// </summary>
    public static bool IsGamePaused
    {
        get { return Time.timeScale == 0; }
    }
    public static bool IsSaving
    {
        get { return false; }
    }
    /// <summary>
    /// Counts save acknowledgements. Each assignment compares the count with the number of handlers
    /// currently on OnStartSave. Once it reaches that number, DataManager.SaveData runs and the
    /// count resets to 0. Example: three handlers are subscribed and each calls IncrementSaveData
    /// once; the third call makes the count 3 &gt;= 3, so the data is written and the count returns
    /// to 0. With no handlers, the write never starts from here.
    /// </summary>
    private static int DataSavingCompleted
    {
        get { return _dataSaved; }
        set
        {
            _dataSaved = value;
            if (OnStartSave != null && OnStartSave.GetInvocationList().Length != 0 && _dataSaved >= OnStartSave.GetInvocationList().Length)
            {
                DataManager.SaveData();
                _dataSaved = 0;
            }
        }
    }
    private static int _dataSaved = 0;

    public delegate void OnInitializationComplete();
    /// <summary>
    /// Raised near the end of OnEnable, after the start path has been chosen and the Lua functions
    /// registered.
    /// </summary>
    public static event OnInitializationComplete initializationComplete;

    /// <summary>
    /// Registered as a Lua function. It returns at once, and OnStartOfDayComplete fires later from
    /// the coroutine.
    /// </summary>
    public void StartOfDayComplete()
    {
        StartCoroutine(InvokeStartOfDayCompleteDelayed());
    }

    IEnumerator InvokeStartOfDayCompleteDelayed(float delay = 0.5f)
    {
        if (CurrentCampaign == Campaign.SeasonsGreetings)
        {
            // On game day 29 of the SeasonsGreetings campaign, the streamer's player cell is
            // refreshed before the wait rather than after it.
            if (TimeManager.Instance.Timer.GameTime.Day == 29)
            {
                Streamer.ForceUpdatePlayerCellPosition();
            }
        }

        // Waits for the instruction Yielders returns for the delay, 0.5 by default, before
        // notifying listeners.
        yield return Yielders.Get(delay);

        if (OnStartOfDayComplete != null)
        {
            OnStartOfDayComplete();
        }
    }

    /// <summary>
    /// Prepares what OnEnable and StartGame rely on: a save base path, an InputManager instance,
    /// and the player object for the current campaign.
    /// </summary>
    void Awake()
    {
        // Applies the default path only when none was set earlier, so a path chosen before this
        // scene loaded is kept.
        if (string.IsNullOrEmpty(DataManager.basePath))
        {
            DataManager.basePath = Application.persistentDataPath + "/lake/";
        }

        AsyncOperationHandle playerLoadingOperation;

        // Instantiates the input manager prefab under this object's parent only when no instance
        // exists and the application is not quitting. Otherwise the existing singleton is reused.
        if (!Singleton<InputManager>.HasInstance && !Singleton<InputManager>.applicationIsQuitting)
        {
            GameObject inputManager = GameObject.Instantiate(InputManagerPrefab, transform.parent);
            InputManagerInstance = inputManager.GetComponent<InputManager>();
        }
        else
        {
            InputManagerInstance = Singleton<InputManager>.Instance;
        }


        // WaitForCompletion blocks until the Addressables load finishes, so the player object
        // exists before the rest of Awake and before OnEnable runs. Both the GameObject and its
        // Character component receive the same fixed name.
        switch (CurrentCampaign)
        {
            case Campaign.Classic:
            default:
                playerLoadingOperation = classicPlayer.LoadAssetAsync<GameObject>();
                
                GameObject classicPlayerGO = GameObject.Instantiate((playerLoadingOperation.WaitForCompletion() as GameObject), worldMainParent);
                classicPlayerGO.name = "Meredith Weiss";
                classicPlayerGO.GetComponent<Character>().name = "Meredith Weiss";

                break;
                
            case Campaign.SeasonsGreetings:
                playerLoadingOperation = segrPlayer.LoadAssetAsync<GameObject>();
                
                GameObject segrPlayerGO = GameObject.Instantiate((playerLoadingOperation.WaitForCompletion() as GameObject).gameObject, worldMainParent);
                segrPlayerGO.name = "Thomas Weiss";
                segrPlayerGO.GetComponent<Character>().name = "Thomas Weiss";
                break;
        }
        
        // Set only after the player has been instantiated.
        IsInitialized = true;

        // Endless mode either waits in MovePlayerEndlessMode to restore a saved position, or
        // teleports straight to the fixed start pose.
        if (EndlessMode)
        {
            if (IsGameLoadingEndlessMode)
            {
                StartCoroutine(MovePlayerEndlessMode());
            }
            else
            {
                PlayerManager.Instance.PlayerController.TeleportToCustomDestination(ENDLESS_MODE_PLAYER_START_POSITION, Quaternion.Euler(ENDLESS_MODE_PLAYER_START_ROTATION));
            }
        }
    }

    /// <summary>
    /// The endless-mode counterpart of the placement half of LoadGameEnum. It waits until
    /// PersistentLoadingManager reports loading progress of 1 or more, then restores the on-foot or
    /// in-vehicle state from DataManager.CurrentLoad and places the objects. Finally it points the
    /// minimap at whichever of the vehicle or the player is active.
    /// </summary>
    IEnumerator MovePlayerEndlessMode()
    {
        yield return new WaitUntil(() => SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress >= 1f);

        hasDoneFirstTransition = true;
        // The on-foot flag is the inverse of the saved in-vehicle flag, and the same flag is
        // mirrored into PlayerManager before the positions are applied.
        playerIsOnFoot = !DataManager.CurrentLoad.GameData.IsInVehicle;
        PlayerManager.Instance.IsInVehicle = DataManager.CurrentLoad.GameData.IsInVehicle;

        UpdatePositionsLoadGame(DataManager.CurrentLoad.GameData.IsInVehicle);

        if (DataManager.CurrentLoad.GameData.IsInVehicle)
        {
            LoadGameVehicle();
        }
        else
        {
            LoadGamePlayer(DataManager.CurrentLoad.GameData.WorldTransition);
        }

        // The minimap follows the vehicle when the save was made while driving, and the player
        // otherwise.
        TimeManager.Instance.Minimap.FollowTarget = DataManager.CurrentLoad.GameData.IsInVehicle ? PlayerManager.Instance.Vehicle.transform : PlayerManager.Instance.PlayerController.transform;
    }

    /// <summary>
    /// The entry point after the loading screen hides, or called directly from OnEnable when a load
    /// is pending. It hides the main menu and destroys the menu's root half a second later. It
    /// unsubscribes itself from UILoadingStreamer.onHide so that one subscription triggers it once.
    /// Endless mode takes the StartIntro path even while loading; its placement comes from
    /// MovePlayerEndlessMode, started in Awake.
    /// </summary>
    private void StartGame()
    {
        MainMenuController menu = FindObjectOfType<MainMenuController>();

        if (menu != null)
        {
            menu.gameObject.SetActive(false);
            Destroy(menu.gameObject.transform.root.gameObject, 0.5f);
        }

        UILoadingStreamer.onHide -= this.StartGame;

        // Loading a normal save goes through LoadGame with DataManager.SaveToLoad. Every other
        // case, including a new game, starts the intro.
        if (IsGameLoading && !EndlessMode)
        {
            LoadGame(DataManager.SaveToLoad);
        }
        else
        {
            StartIntro();
        }
    }

    /// <summary>
    /// This method triggers the intro sequence when the game starts.
    /// </summary>
    private void StartIntro()
    {
        // Forces a fully opaque fade and blocks pausing while the scene is reset. Both are undone
        // a few lines later, before LoadGameComplete raises OnGameLoaded.
        Singleton<CameraManager>.Instance.IsFadeActive = true;
        Singleton<CameraManager>.Instance.CameraFade.alpha = 1f;
        IsPauseAllowed = false;

        // Forces a full managed garbage collection while the screen is still black.
        System.GC.Collect();

        Camera.main.nearClipPlane = 0.4f;
        InControl.OneAxisInputControl.AllowInput = true;

        // Skipped when loading an endless-mode save, so the restored vehicle and static truck stay
        // as MovePlayerEndlessMode places them.
        if (VehicleController != null && !IsGameLoadingEndlessMode)
        {
            VehicleController.cachedRigidbody.isKinematic = true;
            VehicleController.enabled = false;
            VehicleController.gameObject.SetActive(false);
        }

        // Disable the player agent in order to be able to move its position at the end of the intro.
        PlayerManager.Instance.PlayerController.Agent.enabled = false;

        if (!IsGameLoadingEndlessMode)
        {
            PlayerManager.Instance.MailTruckStatic.SetActive(false);
        }

        // Pausing and the fade are released here, and OnGameLoaded fires, before the prologue
        // choice below. Listeners to OnGameLoaded therefore run before the prologue starts.
        IsPauseAllowed = true;
        Singleton<CameraManager>.Instance.IsFadeActive = false;
        LoadGameComplete();

        IsIntroActive = true;

        FMODListenerObject.SetActive(true);

        // MainMenuController.SkipIntro jumps straight to day two. Otherwise the campaign decides
        // the prologue. Classic hides the player and plays the prologue timeline, which becomes
        // the active director for sequencer commands. SeasonsGreetings starts its prologue
        // conversation. Endless mode plays neither.
        if (MainMenuController.SkipIntro)
        {
            SkipIntroToDayTwo();
        }
        else
        {
            if (!EndlessMode)
            {
                switch (CurrentCampaign)
                {
                    case Campaign.Classic:
                        PlayerManager.Instance.PlayerController.gameObject.SetActive(false);
                        PrologueDirector.Play();

                        SequencerCommandTimeline.ActivePlayableDirector = PrologueDirector;
                        AudioControllerFMOD.IsInside = true;
                        VCPController.DisableAmbience();
                        VCPController.SetOutsideDisabled();
                        break;

                    case Campaign.SeasonsGreetings:
                        AudioControllerFMOD.IsInside = true;
                        DialogueManager.StartConversation(PrologueConversationSegr);
                        break;
                }
            }
        }

        // Reports day 1 to analytics on every path through StartIntro, including the skip path.
        AnalyticsEventDispatcher.startDayDelegate?.Invoke(1);

        // Resets the streamer range to its normal multiplier; LoadGameEnum raises it to 10 while
        // loading.
        Streamer.RangeMultiplier = 1f;

        MinimapBehaviour.AllowShowMinimap = false;

        PlayerManager.Instance.Initialize();
    }

    /// <summary>
    /// If we are using Articy, we will invoke this function from inside the Dialogue System.
    /// First Auto dialogue during the intro will kick off the transition. After transition ends, this function will be exectued.
    /// </summary>
    public void StartIntroArticy()
    {
        // Classic chains timed steps. It fades to black over 0.6 seconds and removes the phone
        // receiver object from the prologue character. After 1 second it unloads the prologue
        // scene and enables the fade animator. After another second it restores outdoor ambience
        // and starts the intro timeline. SeasonsGreetings does the equivalent immediately, puts
        // the default world transition on the truck doors, and hands control to FlowHandler.
        switch (CurrentCampaign)
        {
            case Campaign.Classic:

                Singleton<CameraManager>.Instance.CameraFadeToBlack(() => {

                    Singleton<CharacterManager>.Instance.ObjectManager.RemoveObjectFromCharacter("Phone Receiver", "Meredith Weiss Prologue");
                    StartCoroutine(Extensions.WaitCallback(1.0f, () => {

                        UnloadPrologueScene();

                        FadeAnimator.transform.parent.gameObject.SetActive(true);
                        FadeAnimator.Animator.enabled = true;

                        StartCoroutine(Extensions.WaitCallback(1.0f, () => {
                            VCPController.EnableAmbience();
                            AudioControllerFMOD.IsInside = false;

                            IntroDirector.gameObject.SetActive(true);
                            IntroDirector.StartIntroSequence();

                            SequencerCommandTimeline.ActivePlayableDirector = IntroDirector.StartIntroDirector;
                        }));
                    }));
                }, 0.6f);
                break;

            case Campaign.SeasonsGreetings:
                FadeAnimator.transform.parent.gameObject.SetActive(true);
                FadeAnimator.Animator.enabled = true;
                hasDoneFirstTransition = true;
                VCPController.EnableAmbience();
                AudioControllerFMOD.IsInside = false;
                ResetIntroSettings();
                UpdateTransitionTriggers(true, DefaultWorldTransition);
                FlowHandler.Continue(FlowHandler.State.Continue);
                // The fade alpha is set to opaque after FlowHandler.Continue, so the screen stays
                // covered until the flow fades it in.
                Singleton<CameraManager>.Instance.CameraFade.alpha = 1f;
                break;
        }
    }

    /// <summary>
    /// Each OnStartSave handler calls this once its part of the data is ready. See
    /// DataSavingCompleted for when the write actually happens.
    /// </summary>
    public void IncrementSaveData()
    {
        DataSavingCompleted++;
    }

    /// <summary>
    /// Raises an event only when it has handlers. A handler that throws stops the remaining
    /// handlers of that multicast delegate.
    /// </summary>
    void Invoke(PauseEvent e, bool param)
    {
        if (e != null)
        {
            e(param);
        }
    }

    void Invoke(GameEvent e)
    {
        if (e != null)
        {
            e();
        }
    }

    /// <summary>
    /// Both overloads do the same work and ignore their argument. They raise OnConversationEnd and
    /// mark HasConversationEnded.
    /// </summary>
    public void ConversationEnd(string i)
    {
        if (OnConversationEnd != null)
        {
            OnConversationEnd.Invoke();
            HasConversationEnded = true;
        }
    }

    public void ConversationEnd(Transform t)
    {
        if (OnConversationEnd != null)
        {
            OnConversationEnd.Invoke();
            HasConversationEnded = true;
        }
    }

    /// <summary>
    /// Set to true only by the ConversationEnd overloads. Update checks it, so its fallback
    /// ConversationEnd call fires at most once per GameManager instance.
    /// </summary>
    bool HasConversationEnded;

    /// <summary>
    /// Destroys each listed object. It returns early on a null or empty array.
    /// </summary>
    public void DisposeIntroDirectors()
    {
        if (DisposableIntroDirectors == null || DisposableIntroDirectors.Length == 0)
            return;

        foreach (GameObject item in DisposableIntroDirectors)
        {
            Destroy(item);
        }
    }

    public EndDayEvent EndDayEventScript;

    /// <summary>
    /// Sets both skip flags, stops any conversation and the end-of-day event, delivers all mail
    /// (passing false), and stops the prologue radio music. On the intro day it advances the flow
    /// to the next day and continues in SkipIntroToDayTwoAfterFade once FlowHandler.OnFaded fires.
    /// On any other day it calls that step directly.
    /// </summary>
    public void SkipIntroToDayTwo()
    {
        SkippedIntro = true;
        DidSkipIntro = true;

        VCPController.EnableAmbience();
        ConversationCameraController.SkipFade = true;
        DialogueManager.instance.StopConversation();
        EndDayEvent.EndDayEventActive = false;

        if (FadeAnimator != null)
        {
            FadeAnimator.Disable();
        }

        //Ensure all mail has been delivered
        PlayerManager.Instance.CheatDeliverAllMail(false);

        //Fade out prologue music
        Singleton<CharacterManager>.Instance.StopAudio("event:/music/intro_track_radio");

        //Register to fade finished event
        FlowHandler.OnFaded.AddListener(SkipIntroToDayTwoAfterFade);

        //Transition to next day scene
        if (Singleton<TimeManager>.Instance.IsIntroDay)
        {
            // The OnFaded listener was added before this call, so a fade that completes during
            // Continue is still observed.
            FlowHandler.Continue(FlowHandler.State.NextDay);
        }
        else
        {
            SkipIntroToDayTwoAfterFade();
        }
    }

    /// <summary>
    /// Removing the listener first keeps later fades from running this step again.
    /// </summary>
    private void SkipIntroToDayTwoAfterFade()
    {
        //Unregister to fade finished event
        FlowHandler.OnFaded.RemoveListener(SkipIntroToDayTwoAfterFade);
        // The static flag is cleared here and again in FinishSkipIntro.
        PlayerManager.TrackIntroPlayer = false;

        // Cache and disable intros
        foreach (IntroSequenceDirector introSequence in IntroDirectors)
        {
            // Playing intro timelines are paused before their objects are deactivated.
            if (introSequence != null)
            {
                if (introSequence.StartIntroDirector != null)
                {
                    if (introSequence.StartIntroDirector.state == PlayState.Playing)
                    {
                        introSequence.StartIntroDirector.Pause();
                    }
                }
                introSequence.gameObject.SetActive(false);
            }
        }

        // Remove disposable intro directos since they are already running and enabled.
        DisposeIntroDirectors();

        // Filters out entries that compare equal to null, which in Unity includes objects that
        // have already been destroyed.
        DisposableIntroDirectors = DisposableIntroDirectors.Where(x => x != null).ToArray();
        IntroDirectors = IntroDirectors.Where(x => x != null).ToArray();

        // Re-enable all intros
        foreach (IntroSequenceDirector introSequence in IntroDirectors)
        {
            // Reactivates the surviving intro directors after the disposable ones have been
            // removed.
            if (introSequence != null)
            {
                introSequence.gameObject.SetActive(true);
            }
        }
        if (AudioController == null)
        {
            Debug.LogError("Failed to find Audio Controller", gameObject);
        }

        if (AudioController.RadioController.debugging)
        {
            Debug.Log("Skip");
        }
        // Restarts music through the FMOD audio controller and resets the intro state in
        // VCPController.
        AudioController.playMusic = true;
        AudioController.PlayMusic();
        VCPController.ResetIntro();

        // FinishSkipIntro runs on the next FlowHandler.OnFadeDone and removes itself there.
        GameManager.Instance.FlowHandler.OnFadeDone.AddListener(FinishSkipIntro);

		Streamer.RangeMultiplier = 1f;
        IsIntroActive = false;
    }

    private AudioControllerFMOD _controller;

    /// <summary>
    /// Fetched from FMODListenerObject and cached. It stays null while that object is unassigned or
    /// carries no AudioControllerFMOD.
    /// </summary>
    public AudioControllerFMOD AudioController
    {
        get
        {
            if (_controller == null && FMODListenerObject != null)
            {
                _controller = FMODListenerObject.GetComponent<AudioControllerFMOD>();
            }

            return _controller;
        }
    }

    public bool DidSkipIntro;

    /// <summary>
    /// Puts the world into the post-intro state after a skip: it enables the player and the static
    /// truck, restores the camera priorities, allows AI cars, activates the truck door triggers,
    /// and unloads the prologue scene if it is still loaded.
    /// </summary>
    public void FinishSkipIntro()
    {
        if (ConversationManager.Instance.IsDepthOfFieldEnabled())
        {
            ConversationManager.Instance.DisableDepthOfField();
        }

        DidSkipIntro = true;

        // Writes three Dialogue System Lua variables to fixed values, so later conversations read
        // the post-skip state.
        DialogueLua.SetVariable("FrankColeman.IntroductionState", 6);
        DialogueLua.SetVariable("FrankColeman.Meeting2Done", true);
        DialogueLua.SetVariable("FrankColeman.AutoPlayDialogue", false);

        if (PlayerManager.Instance.FrankMailTruckStatic != null)
        {
            PlayerManager.Instance.FrankMailTruckStatic.gameObject.SetActive(false);
        }

        EnablePlayerPostIntro();

        FMODListenerObject.gameObject.SetActive(true);

        AICarManager.AllowSpawningCars = true;

        // The truck door triggers are reactivated without changing their assigned transition.
        foreach (VanTransitionTrigger triggerPoint in StaticTruckDoors)
        {
            triggerPoint.gameObject.SetActive(true);
        }

        // Marks Bear Creek as the active world transition. SaveGame stores this object's name.
        ActiveWorldTransition = TransitionList["Bear Creek - WorldTransition"].gameObject;

        PlayerManager.TrackIntroPlayer = false;

        // The intro player reference is retargeted to the real player object only when it
        // currently holds a value.
        if (PlayerManager.Instance.IntroPlayerReference.GetValue() != null)
        {
            PlayerManager.Instance.IntroPlayerReference.SetValue(PlayerManager.Instance.PlayerController.gameObject);
        }


        // The player camera takes priority 19 and becomes PreviousCamera. The end-of-day camera
        // drops to 0 unless it is the player camera itself.
        PlayerCameraController.enabled = true;
        PlayerCamera.Priority = 19;
        PreviousCamera = PlayerCamera;

        if (EndDayEventScript.Camera != PlayerCamera)
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Reset EndDayEventScript Camera: " + EndDayEventScript.Camera.Name, EndDayEventScript.Camera.VirtualCameraGameObject);
            }
           EndDayEventScript.Camera.Priority = 0;
        }

        IsIntroActive = false;

        SkipIntroButton.interactable = false;

        // The prologue scene is looked up by PrologueSceneName. It is unloaded here only if it is
        // still loaded, after the phone receiver object has been removed from the prologue
        // character.
        Scene prologueScene = SceneManager.GetSceneByName(PrologueSceneName);

        if (prologueScene.isLoaded)
        {
            Singleton<CharacterManager>.Instance.ObjectManager.RemoveObjectFromCharacter("Phone Receiver", "Meredith Weiss Prologue");
            UnloadPrologueScene();
        }

        IsMenuOpen = false;
        GameManager.Instance.FlowHandler.OnFadeDone.RemoveListener(FinishSkipIntro);

    }

    /// <summary>
    /// Build indices of scenes reported by the SceneManager callbacks that OnEnable subscribes.
    /// Duplicates are not added, and an unload removes the index.
    /// </summary>
    private List<int> ScenesLoaded = new List<int>();

    /// <summary>
    /// Gives the percentage of tracked scene indices over all open scenes minus one. Example: 3
    /// tracked indices with SceneManager.sceneCount 5 gives 3 / 4 * 100 = 75. Scenes that share a
    /// build index count once, and scenes loaded before OnEnable subscribed are not counted.
    /// </summary>
    public static float LoadingProgress
    {
        get
        {
            return ((float)Singleton<GameManager>.Instance.ScenesLoaded.Count / (float)(SceneManager.sceneCount - 1)) * 100;
        }
    }

    const float LOAD_THRESHOLD = 95.0f;

    /// <summary>
    /// Becomes true once LoadingProgress reaches 95, so the 75 in the example above still reads as
    /// not loaded. With no open scenes it returns false.
    /// </summary>
    public static bool IsLoaded
    {
        get
        {
            if (SceneManager.sceneCount <= 0)
            {
                return false;
            }

            return (LoadingProgress >= LOAD_THRESHOLD);
        }
    }

    public delegate void SkipTutorialEvent();
    public static SkipTutorialEvent OnSkipTutorial;

    /// <summary>
    /// Raises OnSkipTutorial when it has subscribers. Nothing else happens here.
    /// </summary>
    public void InvokeSkipTutorial()
    {
        if (OnSkipTutorial != null)
        {
            OnSkipTutorial();
        }
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if (!ScenesLoaded.Contains(arg0.buildIndex))
        {
            ScenesLoaded.Add(arg0.buildIndex);
        }
    }

    /// <summary>
    /// TrimExcess shrinks the list's capacity after removals; it does not change its contents.
    /// </summary>
    private void SceneManager_sceneUnloaded(Scene arg0)
    {
        if (ScenesLoaded.Contains(arg0.buildIndex))
        {
            ScenesLoaded.Remove(arg0.buildIndex);
        }

        ScenesLoaded.TrimExcess();
    }

    /// <summary>
    /// Switches to the on-foot state: the player and the static truck become active, and the
    /// vehicle flags are cleared.
    /// </summary>
    public void EnablePlayerPostIntro()
    {
        PlayerManager.Instance.PlayerController.gameObject.SetActive(true);

        PlayerManager.Instance.PlayerController.enabled = true;
        PlayerManager.Instance.MailTruckStatic.SetActive(true);
        hasDoneFirstTransition = true;
        playerIsOnFoot = true;
        PlayerManager.Instance.IsInVehicle = false;
    }

    /// <summary>
    /// The FMOD event path that PlayCameraAudio plays after a manual save.
    /// </summary>
    const string AUDIO_SAVE_GAME = "event:/days/day5_take_photo_2D";
    const string PROLOGUE_MUSIC_EVENT = "event:/music/intro_track_radio";

    /// <summary>
    /// Marks the day as ending, starts the reset conversation and the end-of-day event, and clears
    /// the minimap's mailbox waypoints. Only after a one-second wait does it set
    /// TimeManager.ForcedPause.
    /// </summary>
    IEnumerator TriggerNextDay()
    {
        TimeManager.EndingDay = true;

        GameManager.Instance.hasDoneFirstTransition = true;

        DialogueManager.StartConversation("End of Workday Resets");

        EndDayEventScript.StartEndDayEvent();

        SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Clear();

        yield return Yielders.Get(1f);

        TimeManager.Instance.ForcedPause = true;
    }

    #region Save & Load

    /// <summary>
    /// Raises OnNewGame first, then clears the quitting and main-menu flags.
    /// </summary>
    public void NewGame()
    {
        Invoke(OnNewGame);
        IsQuittingToMenu = false;
        IsMainMenuActive = false;
    }

    /// <summary>
    /// The first half of the save handshake. It records the active world transition name (empty
    /// when none is active), the campaign, the autosave flag, the indoor state and, when
    /// PlayerManager exists, the last street into DataManager.CurrentSave. It then raises
    /// OnStartSave. The file is written only after every handler has called IncrementSaveData.
    /// </summary>
    public void SaveGame()
    {
        DataManager.CurrentSave.GameData.SetData(ActiveWorldTransition != null ? ActiveWorldTransition.name : string.Empty);
        DataManager.CurrentSave.SaveData.Campaign = CurrentCampaign;
        DataManager.CurrentSave.SaveData.IsAutosave = DataManager.saveIsAutosave;
        DataManager.CurrentSave.GameData.IsIndoors = AudioControllerFMOD.IsInside;

        if (PlayerManager.HasInstance)
        {
            DataManager.CurrentSave.SaveData.SaveLocation = PlayerManager.Instance.LastStreet.Description();
        }
        

        Invoke(OnStartSave);
    }

    /// <summary>
    /// Resets the autosave flag after notifying listeners. Manual saves show the notification and
    /// play the camera sound, and autosaves do not. The buttons are refreshed so that a first save
    /// makes Load visible.
    /// </summary>
    public void SaveGameComplete()
    {
        Invoke(OnGameSaved);

        DataManager.saveIsAutosave = false;

        if (!DataManager.CurrentSave.SaveData.IsAutosave)
        {
            NotificationText.text = GameManager.SAVED_SUCCESFULLY;
            NotificationText.gameObject.SetActive(true);
            NotificationAnimator.gameObject.SetActive(true);

            // Update(0f) followed by Play at normalized time 0 restarts the notification from its
            // first frame, even if it was still animating.
            NotificationAnimator.Update(0f);
            NotificationAnimator.Play("Base Layer.Notification", -1, 0f);

            PlayCameraAudio();
        }

        UpdateLoadButton();
    }

    /// <summary>
    /// Plays only when the foley bank is loaded. The one-shot instance is attached to the listener,
    /// set to the saved master volume (1 by default), started and released at once, so FMOD frees
    /// it after it stops.
    /// </summary>
    public void PlayCameraAudio()
    {
        if (FMODExtensions.HasFoleyBankLoaded())
        {
            EventInstance editorEvent = RuntimeManager.CreateInstance(AUDIO_SAVE_GAME);
            RuntimeManager.AttachInstanceToGameObject(editorEvent, FMODListenerObject.transform, (Rigidbody)null);
            editorEvent.setVolume(PlayerPrefsWrapping.PlayerPrefsWrapper.GetFloat("MasterVolume", 1f));
            editorEvent.start();
            editorEvent.release();
        }
    }

    const string areYouSureText = "Are you sure? ";
    const string progressSavedText = "Your progress will be saved automatically.";
    const string progressNotSavedText = "Progress won't be saved in conversations.";

    /// <summary>
    /// Unlike SaveGameComplete, this only activates the objects and does not restart the animation.
    /// </summary>
    public void ShowDeleteNotification(string id)
    {
        NotificationText.text = DELETED + id + SUCCESFULLY;
        NotificationText.gameObject.SetActive(true);
        NotificationAnimator.gameObject.SetActive(true);
    }

    #endregion

    #region Lua Functions

    /// <summary>
    /// Exposes methods to Dialogue System Lua under the given names. Type.GetMethod(string) finds
    /// only public methods, so the private targets are resolved through SymbolExtensions lambdas.
    /// The PreloadTeleport("") lambda picks the one-argument overload, which fades.
    /// UnregisterLuaFunctions removes the same names.
    /// </summary>
    void RegisterLuaFunctions()
    {
        Lua.RegisterFunction("EndPrologue", this, typeof(GameManager).GetMethod("StartIntroArticy"));
		Lua.RegisterFunction("EndGame", this, typeof(GameManager).GetMethod("EndGame"));
        Lua.RegisterFunction("EndGameWithCredits", this, typeof(GameManager).GetMethod("EndGameWithCredits"));
		Lua.RegisterFunction("EndGameWithoutCredits", this, typeof(GameManager).GetMethod("EndGameWithoutCredits"));
		Lua.RegisterFunction("ShowCreditsDuringConversation", this, SymbolExtensions.GetMethodInfo(() => ShowCreditsDuringConversation()));
		Lua.RegisterFunction("HideCreditsDuringConversation", this, SymbolExtensions.GetMethodInfo(() => HideCreditsDuringConversation()));
        Lua.RegisterFunction("ShowCreditsTVFrame", this, SymbolExtensions.GetMethodInfo(() => ShowCreditsTVFrame()));
        Lua.RegisterFunction("HideCreditsTVFrame", this, SymbolExtensions.GetMethodInfo(() => HideCreditsTVFrame()));
        Lua.RegisterFunction("TriggerTvOffEffect", this, SymbolExtensions.GetMethodInfo(() => TriggerTvOffEffect()));
        Lua.RegisterFunction("DeliverAllMail", this, typeof(GameManager).GetMethod("DeliverAllMail"));
		Lua.RegisterFunction("DeliverMail", this, SymbolExtensions.GetMethodInfo(() => DeliverMail(string.Empty, 0)));
		Lua.RegisterFunction("PreloadTeleport", this, SymbolExtensions.GetMethodInfo(() => PreloadTeleport("")));
        Lua.RegisterFunction("PreloadTeleportWithoutFade", this, SymbolExtensions.GetMethodInfo(() => PreloadTeleportWithoutFade("")));
        Lua.RegisterFunction("SetTeleportStreamerTarget", this, SymbolExtensions.GetMethodInfo(() => SetTeleportStreamerTarget("")));
		Lua.RegisterFunction("ResetTeleportStreamerTarget", this, SymbolExtensions.GetMethodInfo(() => ResetTeleportStreamerTarget()));
		Lua.RegisterFunction("ShowCreditsTVFrame", this, SymbolExtensions.GetMethodInfo(() => ShowCreditsTVFrame()));
		Lua.RegisterFunction("HideCreditsTVFrame", this, SymbolExtensions.GetMethodInfo(() => HideCreditsTVFrame()));
		Lua.RegisterFunction("StartTutorial", this, typeof(GameManager).GetMethod("StartTutorial"));
		Lua.RegisterFunction("StartOfDayComplete", this, typeof(GameManager).GetMethod("StartOfDayComplete"));
        Lua.RegisterFunction("SetAmbientCharacterZone", this, SymbolExtensions.GetMethodInfo(() => SetAmbientCharacterZone(string.Empty, false)));
    }

    /// <summary>
    /// Applies the zone change at once when AICharacterManager exists. Otherwise it defers the
    /// change through DelayCall, which keeps the zone name and flag in the closure.
    /// </summary>
    public void SetAmbientCharacterZone(string zoneName, bool enabled)
    {
        if (Singleton<AICharacterManager>.HasInstance)
        {
            Singleton<AICharacterManager>.Instance.SetAmbientCharacterZone(zoneName, enabled);
        }
        else
        {
            StartCoroutine(DelayCall(1, () => Singleton<AICharacterManager>.Instance.SetAmbientCharacterZone(zoneName, enabled)));
        }
    }

    /// <summary>
    /// Waits for the delay first, then polls every frame until AICharacterManager exists. There is
    /// no time limit, so the callback waits for as long as the manager is missing.
    /// </summary>
    private IEnumerator DelayCall(float delay, System.Action callback)
    {
        yield return Yielders.Get(delay);

        while (!Singleton<AICharacterManager>.HasInstance)
        {
            yield return null;
        }

        callback?.Invoke();
    }

    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("EndPrologue");
        Lua.UnregisterFunction("EndGame");
        Lua.UnregisterFunction("EndGameWithCredits");
		Lua.UnregisterFunction("EndGameWithoutCredits");
		Lua.UnregisterFunction("ShowCreditsDuringConversation");
		Lua.UnregisterFunction("HideCreditsDuringConversation");
        Lua.UnregisterFunction("ShowCreditsTVFrame");
        Lua.UnregisterFunction("HideCreditsTVFrame");
        Lua.UnregisterFunction("TriggerTvOffEffect");
        Lua.UnregisterFunction("DeliverAllMail");
		Lua.UnregisterFunction("DeliverMail");
		Lua.UnregisterFunction("PreloadTeleport");
        Lua.UnregisterFunction("PreloadTeleportWithoutFade");
        Lua.UnregisterFunction("SetTeleportStreamerTarget");
		Lua.UnregisterFunction("ResetTeleportStreamerTarget");
		Lua.UnregisterFunction("ShowCreditsTVFrame");
		Lua.UnregisterFunction("HideCreditsTVFrame");
		Lua.UnregisterFunction("StartTutorial");
		Lua.UnregisterFunction("StartOfDayComplete");
        Lua.UnregisterFunction("SetAmbientCharacterZone");
    }

	/// <summary>
	/// Lua passes numbers as doubles. Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5
	/// becomes 4. The street is parsed by enum name, and Enum.Parse throws ArgumentException for an
	/// unknown name.
	/// </summary>
	public void DeliverMail(string address, double number)
    {
		Street street = (Street)System.Enum.Parse(typeof(Street), address);
		int intNumber = System.Convert.ToInt32(number);
		Debug.Log(street.Description().ToString() + " " + intNumber.ToString());
        Mail mailItem = PlayerManager.Instance.GetMail(new Address(intNumber, street));
		PlayerManager.Instance.DeliverMail(mailItem, false);
	}

	/// <summary>
	/// Passes true, whereas SkipIntroToDayTwo calls the same method with false.
	/// </summary>
	public void DeliverAllMail()
    {
		Debug.Log("DeliverAllMail");
		PlayerManager.Instance.CheatDeliverAllMail(true);
	}

    /// <summary>
    /// The Lua-facing variant, which preloads behind a fade to black.
    /// </summary>
    void PreloadTeleport(string teleportName)
    {
        PreloadTeleport(teleportName, true);
    }

    /// <summary>
    /// Queues a named teleport from CharacterManager for preloading. Requests made in the same
    /// frame form one batch, because the coroutine waits for the end of the frame before reading
    /// the queues. Names that are not found only log an error.
    /// </summary>
    void PreloadTeleport(string teleportName, bool useFade)
    {
        CharacterManager manager = CharacterManager.Instance;

        if (manager.Teleports == null || manager.Teleports.Count == 0)
        {
            Debug.LogError("Missing Teleports, unable to proceed", gameObject);
            return;
        }

        if (manager.Teleports.ContainsKey(teleportName))
        {
            ArticyTeleport teleport = manager.Teleports[teleportName];
            // Disables the InControl cancel input for the Dialogue System until the batch
            // finishes; it is restored from player prefs afterwards.
            DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = false;

            if (useFade)
            {
                teleportsToPreload.Add(teleport);
            }
            else
            {
                teleportsToPreloadNoFade.Add(teleport);
            }

            // Only one batch coroutine is started from here at a time. Later requests join the
            // queues and are picked up by the running batch's re-check.
            if (preloadTeleportRoutine == null)
            {
                preloadTeleportRoutine = StartCoroutine(DelayedPreloadTeleport());
            }
        }
        else if (!manager.Teleports.ContainsKey(teleportName))
        {
            Debug.LogError("Unable to find teleport with name: " + teleportName, gameObject);
        }
    }

    private void PreloadTeleportWithoutFade(string teleportName)
    {
        PreloadTeleport(teleportName, false);
    }

    /// <summary>
    /// The two pending queues; a teleport's list decides whether its batch fades to black.
    /// </summary>
    List<ArticyTeleport> teleportsToPreload = new List<ArticyTeleport>();
    List<ArticyTeleport> teleportsToPreloadNoFade = new List<ArticyTeleport>();

    /// <summary>
    /// Holds the running batch coroutine, or null when a new request may start one.
    /// </summary>
    Coroutine preloadTeleportRoutine;

    IEnumerator DelayedPreloadTeleport()
    {
        yield return new WaitForEndOfFrame();

        // Checking before modifying list
        bool useFade = teleportsToPreload.Count > 0;

        // Snapshot the queues and then clear them, so requests that arrive during this batch land
        // in the emptied lists and are handled by the re-check below.
        List<ArticyTeleport> teleports = new List<ArticyTeleport>(teleportsToPreload);
        teleports.AddRange(teleportsToPreloadNoFade);

        teleportsToPreload.Clear();
        teleportsToPreloadNoFade.Clear();

        // The batch fades only when at least one queued request asked for a fade. A batch holding
        // only no-fade requests skips the fade entirely.
        if (useFade)
        {
            // Any running camera fade is stopped first, so the FadeRoutine being waited on belongs
            // to this fade to black.
            if (Singleton<CameraManager>.Instance.FadeRoutine != null)
            {
                StopCoroutine(Singleton<CameraManager>.Instance.FadeRoutine);
                Singleton<CameraManager>.Instance.FadeRoutine = null;
            }

            Singleton<CameraManager>.Instance.CameraFadeToBlack(null, 0.6f);
            yield return new WaitUntil(() => Singleton<CameraManager>.Instance.FadeRoutine == null);
        }

        // Teleports are preloaded one at a time. The extra frame after PreloadTeleport comes
        // before wasPreloaded is polled. Null entries and entries that are already preloaded are
        // skipped.
        foreach (ArticyTeleport teleport in teleports)
        {
            if (teleport != null && !teleport.wasPreloaded)
            {
                teleport.PreloadTeleport();

                yield return null;

                yield return new WaitUntil(() => teleport.wasPreloaded);
            }
        }

        // We need a delay else the game will cause softlocks if this event previously fired for the same teleport we are loading here (which is done on conversation end (auto teleport)
        yield return new WaitForSecondsRealtime(UILoadingStreamer.WaitTime);

        // Requests that arrived while this batch ran start another pass. After a faded pass,
        // no-fade requests are moved into the fade list, so the next pass also fades. For example,
        // a faded batch followed by one no-fade request gives a second pass that fades too, and
        // the screen fades back in only when a pass ends with empty queues.
        if (teleportsToPreload.Count > 0 || teleportsToPreloadNoFade.Count > 0)
        {
            if (useFade)
            {
                teleportsToPreload.AddRange(teleportsToPreloadNoFade);
                teleportsToPreloadNoFade.Clear();
            }

            preloadTeleportRoutine = StartCoroutine(DelayedPreloadTeleport());
        }
        else if (useFade)
        {
            // The skip-dialogue setting is read again from player prefs, where 1 means enabled,
            // and the current subtitle is cancelled once the screen has faded back in.
            Singleton<CameraManager>.Instance.CameraFadeFromBlack(0.6f, () =>
            {
                DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = PlayerPrefsWrapping.PlayerPrefsWrapper.GetInt("SkipDialogueButton", 0) == 1;
                DialogueManager.instance.conversationView.OnCancelSubtitle();
                preloadTeleportRoutine = null;
            });
        }
        else
        {
            // The no-fade finish does the same restore immediately, without waiting for a fade.
            DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = PlayerPrefsWrapping.PlayerPrefsWrapper.GetInt("SkipDialogueButton", 0) == 1;
            DialogueManager.instance.conversationView.OnCancelSubtitle();
            preloadTeleportRoutine = null;
        }
    }

    /// <summary>
    /// Points the world streamer at a teleport's location while the conversation is still running,
    /// and forces a cell update. The target is cleared by ResetTeleportStreamerTarget at the next
    /// OnConversationEnd.
    /// </summary>
    void SetTeleportStreamerTarget(string teleportName)
    {
        CharacterManager manager = CharacterManager.Instance;

        if (manager.Teleports == null || manager.Teleports.Count == 0)
        {
            Debug.LogError("Missing Teleports, unable to proceed");
            return;
        }

        if (manager.Teleports.ContainsKey(teleportName))
        {
            ArticyTeleport teleport = manager.Teleports[teleportName];

            // Instead of loading immediately, we start preloading at conversation end & force the teleport to be executed when the preload has been loaded.
            PlayerManager.Instance.TeleportStreamerTarget = teleport.gameObject;
            // Each call adds another listener. Every one of them removes itself once
            // OnConversationEnd fires.
            OnConversationEnd.AddListener(ResetTeleportStreamerTarget);
            Streamer.ForceUpdatePlayerCellPosition();
        }
        else if (!manager.Teleports.ContainsKey(teleportName))
        {
            Debug.LogError("Unable to find teleport with name: " + teleportName);
        }
    }

    /// <summary>
    /// Removes itself after running, so it acts once for each SetTeleportStreamerTarget call.
    /// </summary>
    void ResetTeleportStreamerTarget()
    {
        PlayerManager.Instance.TeleportStreamerTarget = null;
        OnConversationEnd.RemoveListener(ResetTeleportStreamerTarget);
    }

    /// <summary>
    /// Sets MainMenuController.ShowCredits and quits to the menu at once, with no fade. The demo
    /// day limit in LoadGameEnum also ends through here.
    /// </summary>
    public void EndGame()
    {
		Debug.Log("EndGame");

		MainMenuController.ShowCredits = true;

        QuitToMenu();
	}

	/// <summary>
	/// Clears the credits flag and fades to black over returnToMenuFadeDuration before quitting.
	/// </summary>
	public void EndGameWithoutCredits()
    {
		Debug.Log("EndGameWithoutCredits");
		MainMenuController.ShowCredits = false;

        QuitToMenuCredits();
    }

    /// <summary>
    /// Only shows the credits object; the game keeps running.
    /// </summary>
    public void EndGameWithCredits()
    {
        Debug.Log("EndGameWithCredits");
        ShowCredits();
    }

    /// <summary>
    /// Moves the subtitles aside, shows the TV frame, and adds or reuses an ApplyCRTEffect on the
    /// main camera that uses the frame's post-processing material.
    /// </summary>
    public void ShowCreditsTVFrame()
    {
        RealignSubtitlesForCredits();

        CreditsSegrTVFrame.SetActive(true);
        CRTEffectComponent = Singleton<CameraManager>.Instance.MainCamera.GetOrAddComponent<ApplyCRTEffect>();
        CRTEffectComponent.BlitMaterial = CreditsSegrTVFramePostProcessingMaterial;
        CRTEffectComponent.SetupMaterial();
    }

    /// <summary>
    /// Reverses ShowCreditsTVFrame and destroys the effect component instead of leaving it
    /// disabled.
    /// </summary>
    public void HideCreditsTVFrame()
    {
        ResetSubtitleAlignment();
        CreditsSegrTVFrame.SetActive(false);

        Destroy(CRTEffectComponent);
        CRTEffectComponent = null;
    }

    /// <summary>
    /// Plays the turn-off effect over 0.5 on the component created by ShowCreditsTVFrame.
    /// </summary>
    public void TriggerTvOffEffect()
    {
        if (CRTEffectComponent == null)
        {
            Debug.LogError("Missing CRTEffect component on camera");
            return;
        }

        CRTEffectComponent.TriggerTvTurnOff(0.5f);
    }

    public void ShowCreditsDuringConversation()
    {
        RealignSubtitlesForCredits();
        ShowCredits();
    }

    public void HideCreditsDuringConversation()
    {
        ResetSubtitleAlignment();
        HideCredits();
    }

    /// <summary>
    /// Resets first, so the subtitle panels start from the default width of 1280 before being
    /// capped. The dialogue UI is shifted left by a sixth of the canvas width, capped at 1920, and
    /// its width delta is set to minus a third of that width.
    /// </summary>
    private void RealignSubtitlesForCredits()
    {
        ResetSubtitleAlignment();

        // Example: a canvas 2560 wide is capped to 1920. The offset is 1920 × −0.3333333 / 2 ≈
        // −320, and the width delta is ≈ −640.
        float offsetPercentageX = 0.3333333f;

        RectTransform rectTransformConversation = DialogueManager.Instance.displaySettings.dialogueUI.transform as RectTransform;
        RectTransform conversationCanvasTransform = rectTransformConversation.GetComponentInParent<Canvas>().transform as RectTransform;

        Vector2 localPosition = rectTransformConversation.localPosition;
        localPosition.x = Mathf.Min(conversationCanvasTransform.sizeDelta.x, 1920.0f) * -offsetPercentageX / 2;
        rectTransformConversation.localPosition = localPosition;

        Vector2 anchoredPosition = rectTransformConversation.anchoredPosition;
        anchoredPosition.x = Mathf.Min(conversationCanvasTransform.sizeDelta.x, 1920.0f) * -offsetPercentageX / 2;
        rectTransformConversation.anchoredPosition = anchoredPosition;

        Vector2 sizeDelta = rectTransformConversation.sizeDelta;
        sizeDelta.x = Mathf.Min(conversationCanvasTransform.sizeDelta.x, 1920.0f) * -offsetPercentageX;
        rectTransformConversation.sizeDelta = sizeDelta;

        StandardUISubtitlePanel[] panels = DialogueManager.Instance.standardDialogueUI.conversationUIElements.subtitlePanels;

        for (int i = 0; i < panels.Length; i++)
        {
            StandardUISubtitlePanel itemContainer = panels[i];

            RectTransform itemRectTransform = itemContainer.transform as RectTransform;

            Vector2 itemSizeDelta = itemRectTransform.sizeDelta;
            // Each subtitle panel is limited to half the canvas width. A 2560-wide canvas allows
            // 1280, so the default 1280 width stays unchanged.
            itemSizeDelta.x = Mathf.Min(itemSizeDelta.x, conversationCanvasTransform.sizeDelta.x / 2);
            itemRectTransform.sizeDelta = itemSizeDelta;
        }
    }

    /// <summary>
    /// Undoes RealignSubtitlesForCredits: the x offset and width delta return to zero, and every
    /// subtitle panel is set to 1280 wide, whatever its earlier width was.
    /// </summary>
    private void ResetSubtitleAlignment()
    {
        RectTransform rectTransformConversation = DialogueManager.Instance.displaySettings.dialogueUI.transform as RectTransform;
        RectTransform conversationCanvasTransform = rectTransformConversation.GetComponentInParent<Canvas>().transform as RectTransform;

        Vector2 localPosition = rectTransformConversation.localPosition;
        localPosition.x = 0;
        rectTransformConversation.localPosition = localPosition;

        Vector2 anchoredPosition = rectTransformConversation.anchoredPosition;
        anchoredPosition.x = 0;
        rectTransformConversation.anchoredPosition = anchoredPosition;

        Vector2 sizeDelta = rectTransformConversation.sizeDelta;
        sizeDelta.x = 0;
        rectTransformConversation.sizeDelta = sizeDelta;

        StandardUISubtitlePanel[] panels = DialogueManager.Instance.standardDialogueUI.conversationUIElements.subtitlePanels;

        for (int i = 0; i < panels.Length; i++)
        {
            StandardUISubtitlePanel itemContainer = panels[i];

            RectTransform itemRectTransform = itemContainer.transform as RectTransform;

            Vector2 itemSizeDelta = itemRectTransform.sizeDelta;
            itemSizeDelta.x = 1280; // Use default width
            itemRectTransform.sizeDelta = itemSizeDelta;
        }
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Lua-called. It activates the tutorial, marks the player as on foot and out of the vehicle,
    /// fades the minimap in, and enables music. The Bear Creek entry must exist in TransitionList,
    /// otherwise the indexer throws.
    /// </summary>
    public void StartTutorial()
    {
        Tutorial.gameObject.SetActive(true);
        hasDoneFirstTransition = true;
        playerIsOnFoot = true;
        PlayerManager.Instance.IsInVehicle = false;

        PlayerManager.TrackIntroPlayer = false;

        PreviousCamera = PlayerCamera;

        // The player camera is raised to priority 19 one second later through DelayedCall, while
        // PreviousCamera is set at once.
        StartCoroutine(DelayedCall(1, () => { PlayerCamera.Priority = 19; }));

        MinimapBehaviour.AllowShowMinimap = true;
        TimeManager.Instance.FadeMinimap(TimeManager.Instance.DefaultFadeOutDuration, 0f, 1f);

        if (AudioController != null)
        {
            AudioController.playMusic = true;
        }

        if (PlayerManager.Instance.FrankMailTruckStatic != null)
        {
            PlayerManager.Instance.FrankMailTruckStatic.gameObject.SetActive(false);
        }

        ActiveWorldTransition = TransitionList["Bear Creek - WorldTransition"].gameObject;
    }

    /// <summary>
    /// Waits for the delay, then runs the action when it is not null.
    /// </summary>
    IEnumerator DelayedCall(float delay, System.Action action)
    {
        yield return Yielders.Get(delay);

        if (action != null)
        {
            action();
        }
    }

    #endregion

    #region Loading / Saving / Quitting

    /// <summary>
    /// Wires up scene tracking, the conversation-end and save-button listeners, and the Lua
    /// functions, then picks the start path. With a pending load, StartGame runs immediately.
    /// Otherwise, for Classic outside endless mode, the prologue scene starts loading now or when
    /// the Dialogue Manager finishes initializing. StartGame then waits for
    /// UILoadingStreamer.onHide.
    /// </summary>
    void OnEnable()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;

        if (OnConversationEnd != null)
        {
            OnConversationEnd.AddListener(ResetActivePlayableDirector);
        }

        if (SaveGameButton != null)
        {
            SaveGameButton.onClick.AddListener(InvokeAnalyticsSaveGame);
        }

        RegisterLuaFunctions();

        IsQuittingToMenu = false;
        IsMainMenuActive = false;

        // The saved in-vehicle flag is copied into PlayerManager only when load data is present,
        // before StartGame begins the load.
        if (IsGameLoading)
        {
            if (DataManager.CurrentLoad != null && DataManager.CurrentLoad.GameData != null)
            {
                PlayerManager.Instance.IsInVehicle = DataManager.CurrentLoad.GameData.IsInVehicle;
            }

            StartGame();
        }
        else
        {
            // Only the Classic campaign outside endless mode preloads the prologue scene; the
            // other cases go straight to waiting for the loading screen.
            if (CurrentCampaign == Campaign.Classic && !EndlessMode)
            {
                if (DialogueManager.Instance.isInitialized)
                {
                    // Begin loading Prologue scene
                    LoadApartmentScene();
                }
                else
                {
                    DialogueManager.Instance.initializationComplete += LoadApartmentScene;
                }
            }

            // StartGame removes this subscription when it runs.
            UILoadingStreamer.onHide += this.StartGame;
        }

        Singleton<GameManager>.Instance.name = Singleton<GameManager>.Instance.name;
        if (initializationComplete != null)
        {
            initializationComplete();
        }

        // DataManager is marked dirty on every enable, after initializationComplete subscribers
        // have been notified.
        DataManager.Dirty = true;
    }

    /// <summary>
    /// Raises the background loading priority, then either reuses an existing Addressables handle
    /// for the prologue scene or loads the scene additively with activation deferred at priority
    /// 100. After a successful load it activates the scene. Only that load path sets
    /// didLoadApartment, which UnloadPrologueScene requires.
    /// </summary>
    void LoadApartmentScene()
    {
        Application.backgroundLoadingPriority = ThreadPriority.High;
        if (PrologueSceneAsset == null)
        {
            Debug.LogError("Prologue Scene missing sceneAsset.", gameObject);
        }

        // The reuse path stores the handle but leaves didLoadApartment unchanged.
        if (PrologueSceneAsset.OperationHandle.IsValid())
        {
            apartmentSceneHandle = PrologueSceneAsset.OperationHandle.Convert<SceneInstance>();
        }
        else
        {
            PrologueSceneAsset.LoadSceneAsync(LoadSceneMode.Additive, false, 100).Completed += (obj) =>
            {
                if (obj.Status == AsyncOperationStatus.Succeeded)
                {
                    if (obj.IsDone)
                    {
                        obj.Result.ActivateAsync().allowSceneActivation = true;
                        apartmentSceneHandle = obj;
                        didLoadApartment = true;
                    }
                }
            };
        }
    }

    /// <summary>
    /// Stops every FMOD event on the master bus immediately when the master bank is loaded. It then
    /// releases the Addressables player asset that Awake loaded, unloads the prologue scene, and
    /// destroys the cached screenshot texture.
    /// </summary>
    void OnDestroy()
    {
        if (FMODExtensions.HasMasterBankLoaded())
        {
            FMOD.Studio.Bus masterBus = RuntimeManager.GetBus("Bus:/");

            if (masterBus.isValid())
            {
                masterBus.stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }

        // The release must match the reference Awake loaded, including the fallback to the classic
        // player for an unknown campaign.
        switch (CurrentCampaign)
        {
            case Campaign.Classic:
                classicPlayer.ReleaseAsset();
                break;
            case Campaign.SeasonsGreetings:
                segrPlayer.ReleaseAsset();
                break;
            default:
                classicPlayer.ReleaseAsset();
                break;
        }

        UnloadPrologueScene();

        if (screenShotTexture != null)
        {
            Destroy(screenShotTexture);
        }
    }

    /// <summary>
    /// The Addressables scene loaded by LoadApartmentScene and unloaded by UnloadPrologueScene.
    /// </summary>
    public AssetReference PrologueSceneAsset;
    /// <summary>
    /// Set when the prologue scene finishes loading or an existing handle is reused; it is released
    /// through Addressables.UnloadSceneAsync.
    /// </summary>
    AsyncOperationHandle<SceneInstance> apartmentSceneHandle;
    /// <summary>
    /// True only between a successful LoadApartmentScene load and the start or success of an
    /// unload.
    /// </summary>
    bool didLoadApartment = false;
    /// <summary>
    /// Must match the loaded prologue scene's name, because FinishSkipIntro looks the scene up by
    /// this name.
    /// </summary>
    public string PrologueSceneName = "CityApartment";

    /// <summary>
    /// Acts only for the Classic campaign and only after LoadApartmentScene has succeeded;
    /// otherwise it returns silently. It is reached from StartIntroArticy, FinishSkipIntro and
    /// OnDestroy. Clearing didLoadApartment when an unload starts or succeeds makes later calls
    /// return early.
    /// </summary>
    public void UnloadPrologueScene()
    {
        if (!didLoadApartment || CurrentCampaign != Campaign.Classic)
        {
            return;
        }

        if (apartmentSceneHandle.IsValid())
        {
            Scene scene = SceneManager.GetSceneByName(PrologueSceneName);

            // Two unload paths are checked here: one after the location lookup, when the scene at
            // that path is still loaded, and one straight away when the handle's scene is loaded.
            // Only the first of them to run starts the unload.
            bool unloadStarted = false;
            Addressables.LoadResourceLocationsAsync(PrologueSceneAsset).Completed += (loc) =>
            {
                // The first resource location's InternalId is used as the scene path for the
                // loaded check.
                Scene prologueScene = SceneManager.GetSceneByPath(loc.Result[0].InternalId);

                if (prologueScene.isLoaded && !unloadStarted)
                {
                    unloadStarted = true;
                    Addressables.UnloadSceneAsync(apartmentSceneHandle, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects, true);
                    didLoadApartment = false;
                }
            };

            // The handle's own scene is checked directly. If it is not loaded, only an error is
            // logged here, while the location callback may still unload it.
            if (apartmentSceneHandle.Result.Scene.isLoaded)
            {
                if (!unloadStarted)
                {
                    unloadStarted = true;
                    Addressables.UnloadSceneAsync(apartmentSceneHandle).Completed += (op) =>
                    {
                        if (op.Status == AsyncOperationStatus.Succeeded)
                        {
                            didLoadApartment = false;
                        }
                    };
                }
            }
            else
            {
                Debug.LogError("Attempting to unload ApartmentScene while scene is not loaded.", gameObject);
            }
        }
        else
        {
            Debug.LogError("Apartment Scene has an invalid handle, unable to unload.", gameObject);
        }
    }

    /// <summary>
    /// Mirrors OnEnable: it unsubscribes the scene callbacks and listeners, unregisters the Lua
    /// functions and releases all FMOD audio.
    /// </summary>
    void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;

        SaveGameButton.onClick.RemoveListener(InvokeAnalyticsSaveGame);

        OnConversationEnd.RemoveListener(ResetActivePlayableDirector);

        if (DialogueManager.HasInstance)
        {
            if (CurrentCampaign == Campaign.Classic)
            {
                DialogueManager.Instance.initializationComplete -= LoadApartmentScene;
            }
        }

        UnregisterLuaFunctions();

        FMODExtensions.ReleaseAllAudio();
    }

    /// <summary>
    /// LoadGameEnum restores from DataManager.CurrentLoad, which must already hold the save to
    /// load. The name is only passed along.
    /// </summary>
    public void LoadGame(string name)
    {
        StartCoroutine(LoadGameEnum(name));

        IsQuittingToMenu = false;
        IsMainMenuActive = false;
    }

    /// <summary>
    /// Freezes the player's physics and nav agent, then shows either the on-foot player with the
    /// static truck or the drivable vehicle, each at its saved transform. The static truck is
    /// placed at the saved vehicle transform in both cases.
    /// </summary>
    private void UpdatePositionsLoadGame(bool vehicle)
    {
        GameObject truck = PlayerManager.Instance.MailTruckStatic;
        GameObject player = PlayerManager.Instance.PlayerController.gameObject;
        EVP.VehicleController minicooper = PlayerManager.Instance.Vehicle;

        // Making the player kinematic with interpolation off lets the transform be set directly
        // without physics pulling it back. SetAllowInput turns physics back on after the load
        // fade.
        if (PlayerManager.Instance.PlayerController != null)
        {
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
            PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
            PlayerManager.Instance.PlayerController.Agent.enabled = false;
        }

        if (!vehicle)
        {
            player.transform.position = DataManager.CurrentLoad.GameData.PlayerTransform.Position.ToVector3();
            player.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.PlayerTransform.Rotation.ToVector3());
            minicooper.gameObject.SetActive(false);
            player.gameObject.SetActive(true);
            truck.gameObject.SetActive(true);
        }
        else
        {
            minicooper.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
            minicooper.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3());
            minicooper.gameObject.SetActive(true);
            player.gameObject.SetActive(false);
            truck.gameObject.SetActive(false);
        }

        // The static truck stays at the saved vehicle transform whichever branch ran above.
        truck.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
        truck.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3());

    }

    /// <summary>
    /// The full load sequence. It disposes the intro and enables the truck door triggers, then
    /// waits for the initial scenes, moves the flow to Workday and clears the intro state. It waits
    /// for mail generation, hides all three actors, and restores the date, then the positions,
    /// cameras and deliveries. Finally it unpauses, waits for scene streaming and raises
    /// OnGameLoaded, and FinishLoadFade completes the process after the date fade.
    /// </summary>
    public IEnumerator LoadGameEnum(string name)
    {
        DisposeIntroDirectors();

        hasDoneFirstTransition = true;
        UpdateTransitionTriggers(true, null);

        string transitionName = DataManager.CurrentLoad.GameData.WorldTransition;

        PlayerManager.TrackIntroPlayer = false;
        TimeManager.EndingDay = false;
        EveningMenu.EveningEventActive = false;
        EndDayEvent.EndDayEventActive = false;

        // The streamer range is widened to 10 during the load and returns to 1 once
        // PersistentLoadingManager reports progress 1.
        Streamer.RangeMultiplier = 10f;

        // Waits for UILoadingStreamer to report that the initial scenes are loaded before any flow
        // state changes.
        yield return new WaitUntil(() => UILoadingStreamer.LoadedInitialScenes);

        // The flow is moved to Workday before ResetIntroSettings hides the intro objects and
        // covers the screen.
        FlowHandler.Continue(FlowHandler.State.Workday);

        ResetIntroSettings();

        // Waits until PlayerManager reports mail generated; UpdateDeliveries later reads the
        // delivery data.
        yield return new WaitUntil(() => PlayerManager.Instance.mailGenerated);

        FMODListenerObject.SetActive(true);

        Camera.main.nearClipPlane = 0.4f;
        // All three actors are hidden while the date is restored. UpdatePositionsLoadGame then
        // shows the right ones.
        PlayerManager.Instance.Vehicle.gameObject.SetActive(false);
        PlayerManager.Instance.PlayerController.gameObject.gameObject.SetActive(false);
        PlayerManager.Instance.MailTruckStatic.gameObject.SetActive(false);

        // Runs UpdateDateTime as a nested coroutine, so this routine continues only after its
        // one-frame wait and day retrigger.
        yield return UpdateDateTime();

        PlayerManager.Instance.IsInVehicle = DataManager.CurrentLoad.GameData.IsInVehicle;

        bool vehicle = DataManager.CurrentLoad.GameData.IsInVehicle;
        PlayerManager.Instance.IsInVehicle = vehicle;

        UpdatePositionsLoadGame(DataManager.CurrentLoad.GameData.IsInVehicle);

        if (vehicle)
        {
            LoadGameVehicle();
        }
        else
        {
            LoadGamePlayer(transitionName);
        }

        UpdateDeliveries();

        // Restores the time scale saved by the last PauseGame, or 1 if the game has never been
        // paused.
        UnpauseGame(true);

        // Streaming must report progress 1 before OnGameLoaded fires and IsGameLoading is cleared.
        yield return new WaitUntil(() => SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress >= 1f);

        Streamer.RangeMultiplier = 1f;

        LoadGameComplete();

        IsGameLoading = false;

        // SaveData.Time.Day is treated as zero-based here. A save made on day index 4 gives 5 > 4,
        // so the game returns to the menu through EndGame before DayLoadedSave is set.
        if (BuildManager.DEMO_BUILD)
        {
            var saveDayOneBased = DataManager.CurrentLoad.SaveData.Time.Day + 1;
            if (saveDayOneBased > 4f)
            {
                Debug.LogError($"Attempted to load save file saved on day {saveDayOneBased} after demo has finished, returning to menu");
                EndGame();

                yield break;
            }
        }

        // Stores the day as one-based; a saved day index of 2 is stored as 3.
        DayLoadedSave = DataManager.CurrentLoad.SaveData.Time.Day + 1;

        // FinishLoadFade is a one-shot listener on OnFadeDone. The flow state shows TimeManager's
        // date text.
        FlowHandler.OnFadeDone.AddListener(this.FinishLoadFade);
        GameManager.Instance.FlowHandler.StateFinishedLoading(TimeManager.Instance.GetDateText());
    }

    /// <summary>
    /// Runs once the load fade finishes. It removes itself, re-enables the camera fade object, and
    /// restores player physics and input.
    /// </summary>
    void FinishLoadFade()
    {
        FlowHandler.OnFadeDone.RemoveListener(this.FinishLoadFade);

        // Re-enables the camera fade object; FlowHandler's fade has already finished at this
        // point.
        Singleton<CameraManager>.Instance.CameraFade.gameObject.SetActive(true);
        SetAllowInput(true);

        // When the player is on foot, the static truck's rigidbody is non-kinematic for one
        // second, and DelayedKinematic then makes it kinematic again.
        if (!PlayerManager.Instance.IsInVehicle)
        {
            Rigidbody body = PlayerManager.Instance.MailTruckStatic.GetComponent<Rigidbody>();

            if (body != null)
            {
                body.isKinematic = false;
                StartCoroutine(DelayedKinematic(body, true));
            }
        }

        if (AudioController != null)
        {
            AudioController.playMusic = true;

            if (AudioController.RadioController.debugging)
            {
                Debug.Log("Finish load fade");
            }
        }

        TimeManager.LoadingOnDateScreen = false;

        if (cinemachineBrain != null)
        {
            // The Cinemachine brain switches to LateUpdate, the same mode UnpauseGame sets outside
            // the intro.
            cinemachineBrain.m_UpdateMethod = CinemachineBrain.UpdateMethod.LateUpdate;
        }

        // Pausing is allowed only from here on; it is not enabled earlier in the load.
        IsPauseAllowed = true;
        VehicleCameraController.enabled = true;
    }

    /// <summary>
    /// Waits one second, then sets the body's kinematic flag to the given value.
    /// </summary>
    IEnumerator DelayedKinematic(Rigidbody body, bool enable)
    {
        yield return Yielders.Get(1f);
        body.isKinematic = enable;
    }

    /// <summary>
    /// Restores the on-foot state only when the saved transition name is in TransitionList.
    /// Otherwise nothing happens, including positioning.
    /// </summary>
    void LoadGamePlayer(string transitionName)
    {
        WorldTransition transition = null;

        // With a known transition the player is placed on foot. The camera, truck and door
        // triggers are set up only when a vehicle is available, while the package visuals and the
        // UI hide always run.
        if (TransitionList.ContainsKey(transitionName))
        {
            transition = TransitionList[transitionName];

            if (transition != null)
            {
                playerIsOnFoot = true;

                // Falls back to this component's VehicleController when PlayerManager has no
                // vehicle assigned.
                if (PlayerManager.Instance.Vehicle == null)
                {
                    PlayerManager.Instance.Vehicle = VehicleController;
                }

                if (PlayerManager.Instance.Vehicle)
                {
                    ActiveWorldTransition = transition.gameObject;

                    UpdateCargoDoor();
                    EnableStaticMailtruck();

                    // The same collider is passed to both camera steps; UpdatePlayerCamera looks
                    // it up again if it is null.
                    CinemachineCollider cinemachineCollider = PlayerCamera.GetComponent<CinemachineCollider>();
                    EnablePlayerCamera(cinemachineCollider);

                    UpdateTransitionTriggers(true, transition);

                    PlayerManager.Instance.PlayerController.gameObject.SetActive(true);

                    PlayerManager.Instance.PlayerController.Reset();
                    UpdateInteractables();
                    UpdatePlayerLookAt();
                    UpdatePlayerCamera(cinemachineCollider);
                }

                PlayerManager.Instance.UpdatePackageVisuals();
                Singleton<UserInterfaceManager>.Instance.Hide();
            }

            // The teleport starts at the vehicle position. UpdatePlayerPositionLoadData then moves
            // it to the player's saved position before teleporting.
            ReusableTeleport.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
            UpdatePlayerPositionLoadData();
            UpdatePlayerCameraLoadData();
        }
    }

    /// <summary>
    /// Restores the driving state. It switches to the vehicle camera, clears ActiveWorldTransition
    /// so SaveGame stores an empty name, registers the player character with CharacterManager, and
    /// teleports to the saved vehicle pose.
    /// </summary>
    void LoadGameVehicle()
    {
        playerIsOnFoot = false;
        EnableVehicleCamera();
        ActiveWorldTransition = null;
        Singleton<UserInterfaceManager>.Instance.Hide();

        // The player's character monitor and Character are registered even though the player
        // object is hidden while driving.
        CharacterMonitor characterMonitor = PlayerManager.Instance.PlayerController.GetComponent<CharacterMonitor>();

        if (characterMonitor != null)
        {
            CharacterManager.Instance.RegisterCharacter(characterMonitor);
        }

        Character character = PlayerManager.Instance.PlayerController.transform.GetComponent<Character>();

        if (character != null)
        {
            CharacterManager.Instance.ObjectManager.AddCharacter(character);
        }

		if (ReusableTeleport != null)
        {
			ReusableTeleport.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
			ReusableTeleport.transform.eulerAngles = DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3();
			ReusableTeleport.Teleport(false, false, false, false);
		}

        // The vehicle is positioned before its camera, and the camera position comes from the
        // saved camera transform rather than from the vehicle.
        UpdateVehicle();
        UpdateVehicleCamera();
    }

    /// <summary>
    /// Enables the vehicle camera in mouse-orbit mode and restores the saved camera transform and
    /// orbit angles.
    /// </summary>
    private void UpdateVehicleCamera()
    {
        VehicleCamera.enabled = true;
        VehicleCameraController.enabled = true;
        VehicleCameraController.mode = CustomCameraController.Mode.MouseOrbit;
        // The camera manager's rigidbody is made kinematic before its transform is set directly.
        Rigidbody body = Singleton<CameraManager>.Instance.GetComponent<Rigidbody>();
        if (body)
        {
            body.isKinematic = true;
        }

        Singleton<CameraManager>.Instance.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
        Singleton<CameraManager>.Instance.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());

        VehicleCameraController.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
        VehicleCameraController.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());

        VehicleCameraController.mouseOrbit.OrbitX = DataManager.CurrentLoad.GameData.VehicleOrbitX;
        VehicleCameraController.mouseOrbit.OrbitY = DataManager.CurrentLoad.GameData.VehicleOrbitY;

        // Priority 20 combined with MoveToTopOfPrioritySubqueue makes this camera win over other
        // virtual cameras that share priority 20.
        CinemachineVirtualCamera currentCamera = VehicleCameraController.GetComponentInChildren<CinemachineVirtualCamera>();
        if (currentCamera)
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("UpdateVehicleCamera: " + currentCamera.Name + " set to priority: 20", currentCamera.VirtualCameraGameObject);
            }
            currentCamera.Priority = 20;
            currentCamera.MoveToTopOfPrioritySubqueue();
        }
    }

    /// <summary>
    /// Places the static truck at the saved vehicle transform and copies that pose to the drivable
    /// vehicle. It then hides the truck and the player and shows the vehicle.
    /// </summary>
    void UpdateVehicle()
    {
        EVP.VehicleController miniCooper = PlayerManager.Instance.Vehicle;
        GameObject truck = PlayerManager.Instance.MailTruckStatic;
        GameObject player = PlayerManager.Instance.PlayerController.gameObject;

        if (player == null || truck == null)
        {
            Debug.LogError("Unable to find player/vehicle. Transition failed.");
        }

        // The vehicle's pose is copied from the truck's after the truck has been positioned, so
        // both end up at the saved transform.
        truck.transform.position = (DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3());
        truck.transform.rotation = (Quaternion.Euler(DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3()));

        miniCooper.enabled = true;
        miniCooper.gameObject.transform.position = (truck.transform.position);
        miniCooper.gameObject.transform.rotation = (truck.transform.rotation);
        truck.gameObject.SetActive(false);
        miniCooper.gameObject.SetActive(true);

        player.SetActive(false);

        // Note: Updating cold breath status
        if (CurrentCampaign == Campaign.SeasonsGreetings)
        {
            // For SeasonsGreetings, cold breath for the truck character is switched off through a
            // delayed call.
            CharacterManager.Instance.SetColdBreathDelayed("Thomas Weiss - Truck", false);
        }
    }

    /// <summary>
    /// Restores the camera for an on-foot load. Outdoors it applies the saved camera transform,
    /// orbit angles and priority. Indoors with a known door it uses that door's camera priorities.
    /// Indoors with an unknown door it applies the saved transform instead.
    /// </summary>
    void UpdatePlayerCameraLoadData()
    {
        // The vehicle camera is disabled and the camera manager body made kinematic for the
        // duration; both are switched back at the end.
        VehicleCamera.enabled = false;
        Rigidbody body = Singleton<CameraManager>.Instance.GetComponent<Rigidbody>();
        if (body)
        {
            body.isKinematic = true;
        }

        AudioControllerFMOD.IsInside = DataManager.CurrentLoad.GameData.IsIndoors;

        // Treated as outdoors when no interior name was saved or the saved indoor flag is false.
        if (string.IsNullOrEmpty(DataManager.CurrentLoad.GameData.InteriorName) || !DataManager.CurrentLoad.GameData.IsIndoors)
        {
            Singleton<GameManager>.Instance.InteriorAmbienceController.SetInterior(false);
            PlayerCamera.Priority = DataManager.CurrentLoad.GameData.CameraPriority;
            Singleton<CameraManager>.Instance.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
            Singleton<CameraManager>.Instance.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());
            PlayerCamera.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
            PlayerCamera.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());
            PlayerCameraController.mouseOrbit.OrbitX = DataManager.CurrentLoad.GameData.PlayerOrbitX;
            PlayerCameraController.mouseOrbit.OrbitY = DataManager.CurrentLoad.GameData.PlayerOrbitY;
        }
        else
        {
            VCPController.SetOutsideEnabled();

            Singleton<GameManager>.Instance.InteriorAmbienceController.SetInterior(true);

            // The saved priority is applied to the door's scene camera, not to the player camera.
            int cameraPriority = DataManager.CurrentLoad.GameData.CameraPriority;

            if (Singleton<DoorManager>.Instance.Doors.ContainsKey(DataManager.CurrentLoad.GameData.InteriorName))
            {
                DoorContent doorContent = Singleton<DoorManager>.Instance.Doors[DataManager.CurrentLoad.GameData.InteriorName];

                if (doorContent != null)
                {
                    TimeManager.Instance.FadeMinimap(1.0f, 1.0f, 0.0f);

                    InteractableDoor.IsInsideInterior = true;

                    if (doorContent.insideDoor.sceneCamera != null)
                    {
                        // Swaps priorities: the player camera takes the door camera's current
                        // priority, and the door camera takes the saved priority. For example, a
                        // door camera at 5 with a saved value of 30 gives the player camera 5 and
                        // the door camera 30.
                        PlayerCamera.Priority = doorContent.insideDoor.sceneCamera.Priority;
                        doorContent.insideDoor.sceneCamera.Priority = cameraPriority;
                    }
                    else
                    {
                        doorContent.insideDoor.RefreshCameraDistance();
                    }

					// The restored interior and the player camera's resulting priority are written
					// into the current save, so a save made right after loading keeps them.
					DataManager.CurrentSave.GameData.SetActiveInterior(DataManager.CurrentLoad.GameData.InteriorName, Singleton<GameManager>.Instance.PlayerCamera.Priority);
				}
            }
            else
            {
                Singleton<CameraManager>.Instance.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
                Singleton<CameraManager>.Instance.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());
                PlayerCamera.transform.position = DataManager.CurrentLoad.GameData.CameraTransform.Position.ToVector3();
                PlayerCamera.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.CameraTransform.Rotation.ToVector3());
                PlayerCameraController.mouseOrbit.OrbitX = DataManager.CurrentLoad.GameData.PlayerOrbitX;
                PlayerCameraController.mouseOrbit.OrbitY = DataManager.CurrentLoad.GameData.PlayerOrbitY;
                PlayerCameraController.enabled = true;
                PlayerCamera.enabled = true;
            }
        }

        // Physics on the camera manager and the vehicle camera return here on every branch.
        if (body)
        {
            body.isKinematic = false;
        }

        VehicleCamera.enabled = true;
    }

    /// <summary>
    /// Freezes the player, teleports the reusable teleport to the saved player pose lifted to
    /// ground level, then places the player and the static truck at their saved transforms.
    /// </summary>
    void UpdatePlayerPositionLoadData()
    {
        GameObject truck = PlayerManager.Instance.MailTruckStatic;
        GameObject player = PlayerManager.Instance.PlayerController.gameObject;

        if (PlayerManager.Instance.PlayerController != null)
        {
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
            PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
            PlayerManager.Instance.PlayerController.Agent.enabled = false;
        }

        ReusableTeleport.transform.position = DataManager.CurrentLoad.GameData.PlayerTransform.Position.ToVector3();
        ReusableTeleport.transform.rotation = Quaternion.Euler(DataManager.CurrentLoad.GameData.PlayerTransform.Rotation.ToVector3());


        RaycastHit hit;
        // Casts up to 100 units straight down and sets the height to the hit point plus half the
        // static truck's box collider height. Example: a hit at y 10 with a collider 3 high gives
        // y 11.5. With no hit, the saved height is kept.
        if (Physics.Raycast(ReusableTeleport.transform.position, -Vector3.up, out hit, 100))
        {
            float colliderOffset = PlayerManager.Instance.MailTruckStatic.GetComponent<BoxCollider>().bounds.size.y;
            ReusableTeleport.transform.position = new Vector3(ReusableTeleport.transform.position.x, hit.point.y + colliderOffset / 2, ReusableTeleport.transform.position.z);
        }

        if (ReusableTeleport != null)
        {
            ReusableTeleport.Teleport(false, false, false, false);
        }

        // After the teleport, the player is set directly to the saved pose, so the raycast height
        // adjustment applies only to the teleport object.
        player.transform.position = DataManager.CurrentLoad.GameData.PlayerTransform.Position.ToVector3();
        player.transform.rotation = (Quaternion.Euler(DataManager.CurrentLoad.GameData.PlayerTransform.Rotation.ToVector3()));

        truck.transform.position = DataManager.CurrentLoad.GameData.VehicleTransform.Position.ToVector3();
        truck.transform.rotation = (Quaternion.Euler(DataManager.CurrentLoad.GameData.VehicleTransform.Rotation.ToVector3()));

        // The truck is left kinematic here; FinishLoadFade releases it for one second.
        Rigidbody body = PlayerManager.Instance.MailTruckStatic.GetComponent<Rigidbody>();

        if (body != null)
        {
            body.isKinematic = true;
        }
    }

    /// <summary>
    /// Positions the player camera twice, and the second placement is the one that stays. It puts
    /// the camera behind the player along the vehicle's backward direction at
    /// CameraDistanceTransition, at the vehicle camera's height, looking at the player. Example:
    /// vehicle facing +Z with distance 4 places the camera 4 units behind the player on −Z.
    /// </summary>
    void UpdatePlayerCamera(CinemachineCollider cinemachineCollider)
    {
        Vector3 dir = PlayerManager.Instance.PlayerController.LookAt.position - PlayerManager.Instance.PlayerController.gameObject.transform.position;
        PlayerCamera.transform.position = PlayerManager.Instance.PlayerController.gameObject.transform.position - dir * PlayerCameraController.mouseOrbit.Distance;
        PlayerCamera.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
        VehicleCameraController.enabled = false;

        // This uses the drivable vehicle's forward direction even though the player is on foot.
        Vector3 newPosition = PlayerManager.Instance.PlayerController.transform.position + -Singleton<GameManager>.Instance.VehicleController.transform.forward.normalized * PlayerManager.Instance.CameraDistanceTransition;
        newPosition.y = Singleton<GameManager>.Instance.VehicleCameraController.transform.position.y;

        PlayerCamera.transform.position = newPosition;
        PlayerCamera.transform.LookAt(PlayerManager.Instance.PlayerController.transform.position);

        PlayerCameraController.enabled = true;
        PlayerCamera.enabled = true;

        // Falls back to looking up the collider on PlayerCamera when the caller passed null.
        if (cinemachineCollider == null)
        {
            cinemachineCollider = PlayerCamera.GetComponent<CinemachineCollider>();
        }

        if (cinemachineCollider != null)
        {
            cinemachineCollider.enabled = true;
        }
    }

    /// <summary>
    /// Clears the look-at destination. If LookAt is then null, it logs and falls back to the
    /// current interactable, or else to this GameManager's transform.
    /// </summary>
    void UpdatePlayerLookAt()
    {
        PlayerManager.Instance.PlayerController.LookAtDestination(null);

        if (PlayerManager.Instance.PlayerController.LookAt == null)
        {
            Debug.LogError("PlayerManager.Instance.PlayerController.LookAt is null");

            if (PlayerManager.Instance.PlayerController.CurrentInteractable != null)
            {
                PlayerManager.Instance.PlayerController.LookAt = PlayerManager.Instance.PlayerController.CurrentInteractable.transform;
            }
            else
            {
                PlayerManager.Instance.PlayerController.LookAt = transform;
            }
        }
    }

    /// <summary>
    /// Walks every PlayerInteractable in the scene. The first one with a ConversationHandler, or,
    /// while this component is enabled, a MailboxHandler, becomes the player's LookAt and ends the
    /// search. Handlers seen before it are enabled or disabled to match this component, in whatever
    /// order FindObjectsOfType returns them.
    /// </summary>
    void UpdateInteractables()
    {
        foreach (PlayerInteractable interactable in FindObjectsOfType<PlayerInteractable>())
        {
            ConversationHandler conversation;
            if ((conversation = interactable.GetComponent<ConversationHandler>()) != null)
            {
                conversation.enabled = this.enabled;
                PlayerManager.Instance.PlayerController.LookAt = conversation.transform;

                return;
            }

            MailboxHandler mailbox;
            if ((mailbox = interactable.GetComponent<MailboxHandler>()) != null)
            {
                mailbox.enabled = this.enabled;

                // A mailbox also sets PlayerManager.LastStreet, which SaveGame writes as the save
                // location.
                if (this.enabled)
                {
                    PlayerManager.Instance.LastStreet = mailbox.MailBox.Address.Street;

                    PlayerManager.Instance.PlayerController.LookAt = mailbox.transform;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Shows the static truck in place of the drivable vehicle. The vehicle component is enabled
    /// while its object is deactivated, and the truck's body is made kinematic.
    /// </summary>
    void EnableStaticMailtruck()
    {
        PlayerManager.Instance.DisableMailbagVisuals();

        PlayerManager.Instance.Vehicle.enabled = true;
        PlayerManager.Instance.Vehicle.gameObject.SetActive(false);
        PlayerManager.Instance.MailTruckStatic.gameObject.SetActive(true);
        Rigidbody body = PlayerManager.Instance.MailTruckStatic.GetComponent<Rigidbody>();

        if (body != null)
        {
            body.isKinematic = true;
        }
    }

    /// <summary>
    /// Finds the cargo door in the scene if none is assigned and closes it when found.
    /// </summary>
    void UpdateCargoDoor()
    {
        if (CargoDoor == null)
        {
            CargoDoor = FindObjectOfType<CargoDoor>();
        }

        if (CargoDoor)
        {
            CargoDoor.Close();
        }
    }

    /// <summary>
    /// Does nothing unless both virtual cameras are assigned. It gives the vehicle camera priority
    /// 20 and the player camera 0, swaps the controllers and the colliders, recentres the FMOD
    /// listener on its parent, and drops every conversation camera to 0.
    /// </summary>
    void EnableVehicleCamera()
    {
        if (VehicleCamera && PlayerCamera)
        {
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Enable vehicle camera");
            }

            VehicleCamera.enabled = true;
            VehicleCamera.Priority = 20;
            PlayerCamera.Priority = 0;
            PlayerCameraController.enabled = false;
            VehicleCameraController.enabled = true;
            // Recentres the FMOD listener's local position on its parent.
            FMODListenerObject.transform.localPosition = Vector3.zero;
            EnableCameraCollider(true);

            // Resetting conversation cameras for all interactables
            foreach (CinemachineVirtualCamera camera in PlayerManager.Instance.PlayerController.ConversationCameras)
            {
                camera.Priority = 0;
            }
        }
    }

	/// <summary>
	/// Exactly one of the two camera colliders is enabled: the vehicle's when isVehicle is true,
	/// the player's otherwise. Either side is skipped if it is missing.
	/// </summary>
	public void EnableCameraCollider(bool isVehicle)
    {
		if (PlayerCameraController != null && PlayerCameraController.CinemachineCollider != null)
		{
			PlayerCameraController.CinemachineCollider.enabled = !isVehicle;
		}

		if (VehicleCameraController != null && VehicleCameraController.CinemachineCollider != null)
		{
			VehicleCameraController.CinemachineCollider.enabled = isVehicle;
		}
	}

    /// <summary>
    /// Mirrors EnableVehicleCamera, but leaves the player camera and its controller disabled. In
    /// LoadGamePlayer they are re-enabled by UpdatePlayerCamera.
    /// </summary>
    void EnablePlayerCamera(CinemachineCollider cinemachineCollider)
    {
        if (VehicleCamera && PlayerCamera)
        {
            PlayerCameraController.enabled = false;
            PlayerCamera.enabled = false;

            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Enable player camera");
            }

            VehicleCamera.Priority = 0;
            PlayerCamera.Priority = 20;
            EnableCameraCollider(false);

            // Resetting conversation cameras for all interactables
            if (PlayerManager.Instance.PlayerController != null)
            {
                foreach (CinemachineVirtualCamera camera in PlayerManager.Instance.PlayerController.ConversationCameras)
                {
                    if (PlayerManager.Instance.Debugging)
                    {
                        Debug.Log("Reset conversation camera: " + camera.Name, camera.VirtualCameraGameObject);
                    }
                    camera.Priority = 0;
                }
            }

            VehicleCamera.enabled = false;
        }
    }

    /// <summary>
    /// Shows or hides each truck door trigger. A transition is assigned only when one is given, so
    /// passing null keeps the existing targets.
    /// </summary>
    void UpdateTransitionTriggers(bool enable, WorldTransition transition = null)
    {
        // Lazily collects the triggers from the static truck's children, inactive ones included,
        // when the array is empty.
        if (StaticTruckDoors == null || StaticTruckDoors.Length == 0)
        {
            StaticTruckDoors = PlayerManager.Instance.MailTruckStatic.GetComponentsInChildren<VanTransitionTrigger>(true);
        }


        if (StaticTruckDoors != null)
        {
            foreach (VanTransitionTrigger doors in StaticTruckDoors)
            {
                doors.gameObject.SetActive(enable);
                if (transition != null)
                {
                    doors.TransitionTrigger = transition;
                }
            }
        }
    }

    /// <summary>
    /// Clears intro-only state. It hides the intro truck, allows AI cars, stops tracking the intro
    /// player, blocks player movement input, disables the fade animator, covers the screen with
    /// opaque black, allows the minimap and disables the skip button.
    /// </summary>
    public void ResetIntroSettings()
    {
        if (PlayerManager.Instance.FrankMailTruckStatic != null)
        {
            PlayerManager.Instance.FrankMailTruckStatic.gameObject.SetActive(false);
        }

        AICarManager.AllowSpawningCars = true;

        PlayerManager.TrackIntroPlayer = false;
        PlayerMovementController.AllowInput = false;

        if (AnimatorDisable == null)
        {
            AnimatorDisable = FindObjectOfType<DisableAnimator>();
        }

        if (AnimatorDisable)
        {
            AnimatorDisable.Disable();

        }

        // The fade image is made active and fully black; the flow fade is what reveals the scene.
        FadeImage.enabled = true;
        FadeImage.gameObject.SetActive(true);
        FadeImage.color = Color.black;

        MinimapBehaviour.AllowShowMinimap = true;
        SkipIntroButton.interactable = false;

        IsIntroActive = false;
    }

    /// <summary>
    /// Sets the timer to the saved date and time, then retriggers the new-day logic for that same
    /// day.
    /// </summary>
    IEnumerator UpdateDateTime()
    {
        GameTime time = DataManager.CurrentLoad.SaveData.Time;
        TimeManager.Instance.Timer.SetCurrentTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, null);

        // The minimap is allowed only for saved days above 1.
        if (time.Day > 1)
        {
            MinimapBehaviour.AllowShowMinimap = true;
        }

        // Wait one frame to ensure day-end function finishes executing (TimeManager) before subtracting day and re-triggering.
        yield return null;

        // Decrementing and then setting time.Day + 1 ends on the saved day. For example, saved day
        // 5 becomes 4, TestNewDay runs, and the timer is set back to 5. Year and month are not
        // passed to this second call.
        time.Day--;
        TimeManager.Instance.Timer.TestNewDay();
        TimeManager.Instance.Timer.SetCurrentTime(time.Day + 1, time.Hour, time.Minute, null);

        hasDoneFirstTransition = true;
    }

    /// <summary>
    /// Loads delivery data, removes minimap waypoints for mail that has already been delivered, and
    /// collapses duplicate quests. Then it either completes the day's deliveries or deactivates the
    /// post office.
    /// </summary>
    public void UpdateDeliveries()
    {
        if (PlayerManager.Instance != null)
        {
            PlayerManager.Instance.Load();

            foreach (Mail mail in PlayerManager.Instance.DeliveryData.MailDelivered)
            {
                SimpleSingleton<MinimapWaypoint>.Instance.RemoveMailbox(mail);
            }

			// Groups quests by name and keeps the one with the highest State. Example: two quests
			// named A with States 1 and 3 leave the State 3 one. On equal States the strict
			// comparison keeps the earlier quest.
			IEnumerable<Quest> duplicateQuests = PlayerManager.Instance.DeliveryData.ActiveQuests.GroupBy(x => x.Name)
	                                      .Select(g => g.Aggregate((a, x) => x.State > a.State ? x : a));

			PlayerManager.Instance.DeliveryData.ActiveQuests = duplicateQuests.ToList();
        }
        else
        {
            Debug.LogError("PlayerManager not initialized");
        }

        // When all daily deliveries are done, completion runs if the day is past INTRO_DAY + 1 or
        // a load is in progress. Every other case ends by deactivating the post office.
        if (PlayerManager.Instance.HasCompletedDailyDeliveries())
        {
            if (TimeManager.Instance.Timer.GameTime.Day > TimeManager.INTRO_DAY + 1 || IsGameLoading)
            {
                PlayerManager.Instance.OnCompleteDailyDeliveries();
                return;
            }
        }

        PlayerManager.Instance.postoffice.Deactivate();
    }

    /// <summary>
    /// Toggles player physics against input. Allowing input makes the player non-kinematic with
    /// interpolation on, and the vehicle follows when driving. The InControl and movement input
    /// gates are set in both cases.
    /// </summary>
    void SetAllowInput(bool allowed)
    {
        if (PlayerManager.Instance.PlayerController != null)
        {
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = !allowed;
            PlayerManager.Instance.PlayerController.Rigidbody.interpolation = allowed ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;

            if (PlayerManager.Instance.IsInVehicle)
            {
                GameManager.Instance.VehicleController.cachedRigidbody.isKinematic = !allowed;
            }
        }

        InControl.OneAxisInputControl.AllowInput = allowed;
        PlayerMovementController.AllowInput = allowed;
    }

    public void LoadGameComplete()
    {
        Invoke(OnGameLoaded);
    }

    /// <summary>
    /// Returns without pausing when there is no camera manager, the application or the game is
    /// quitting to the menu, a fade is active, or pausing is not allowed. Otherwise it stores the
    /// current time scale and fixed step for UnpauseGame and sets both to zero.
    /// </summary>
    public void PauseGame(bool requestedByUser = false)
    {
        if (!Singleton<CameraManager>.HasInstance ||
            Singleton<CameraManager>.applicationIsQuitting ||
            IsQuittingToMenu)
        {
            return;
        }

        // This uses the camera manager's IsFadeActive flag rather than the ActualFadeActive value
        // that IsPauseAllowed reads.
        if (Singleton<CameraManager>.Instance.IsFadeActive || !IsPauseAllowed)
        {
            return;
        }

        DialogueManager.Instance.Pause();

        // Puts the dialogue canvas one sorting step below the pause menu, so the menu draws on top
        // while paused.
        dialogueCanvas.sortingOrder = pauseMenuCanvas.sortingOrder - 1;
        originalTimescale = Time.timeScale;
        Time.timeScale = 0f;
        originalFixedStep = Time.fixedDeltaTime;
        Time.fixedDeltaTime = 0f;

        IsGamePausedByPlayer = requestedByUser;

        Invoke(OnPaused, requestedByUser);

        UpdateLoadButton();

        ConversationView.isGamePaused = true;

        IsMenuOpen = true;
    }

    /// <summary>
    /// Shows Load only outside endless mode and only when at least one save file exists for the
    /// current campaign. Shows Save only when TimeManager exists and it is not the intro day.
    /// </summary>
    public void UpdateLoadButton()
    {
        if (LoadGameButton != null)
        {
            string[] fileNames = DataManager.GetFileNamesFiltered(CurrentCampaign);
            if (!EndlessMode)
            {
                LoadGameButton.gameObject.SetActive(fileNames != null && fileNames.Length > 0);
            }
            else
            {
                LoadGameButton.gameObject.SetActive(false);
            }
        }

        if (SaveGameButton != null)
        {
            SaveGameButton.gameObject.SetActive(Singleton<TimeManager>.HasInstance && !TimeManager.Instance.IsIntroDay);
        }
    }

    /// <summary>
    /// Reports the current game day to analytics; it runs on each Save button click.
    /// </summary>
    void InvokeAnalyticsSaveGame()
    {
        AnalyticsEventDispatcher.InvokeSaveGame(TimeManager.Instance.Timer.GameTime.Day);
    }

    /// <summary>
    /// Has no guard of its own. It restores the stored time scale and fixed step, which are 1 and
    /// 0.02 before any pause, resumes dialogue and raises OnResume.
    /// </summary>
    public void UnpauseGame(bool requestedByUser = false)
    {
        DialogueManager.Instance.Unpause();

        Time.timeScale = originalTimescale;
        Time.fixedDeltaTime = originalFixedStep;

        ConversationView.isGamePaused = false;
        // 32767 equals short.MaxValue, the highest canvas sorting order, so the dialogue draws
        // above everything again.
        dialogueCanvas.sortingOrder = DIALOGUE_CANVAS_SORT_ORDER;

        // Restarts the current subtitle's timer from real time, so the paused span is not counted
        // against it.
        if (DialogueManager.instance.IsConversationActive)
        {
            ConversationView.SetSubtitleTimeStarted(Time.realtimeSinceStartup);
        }


        // Records the resume moment; readers elsewhere can compare it with Time.time.
        TimeResumePause = Time.time;

        IsGamePausedByPlayer = false;

        Invoke(OnResume, requestedByUser);

        VehicleCameraController.mode = CustomCameraController.Mode.SmoothFollow;

        // The Cinemachine brain moves to LateUpdate only outside the intro and the intro day.
        if (!IsIntroActive && !TimeManager.Instance.IsIntroDay)
        {
            cinemachineBrain.m_UpdateMethod = CinemachineBrain.UpdateMethod.LateUpdate;
        }
    }

    /// <summary>
    /// Picks the newest save of the current campaign. IsGameLoading is set first, so after the
    /// world scene loads in Single mode, the new GameManager's OnEnable goes straight to StartGame.
    /// An empty file name logs and stops with IsGameLoading left set.
    /// </summary>
    void QuickLoad()
    {
        IsGameLoading = true;

        string fileName = DataManager.GetLastModifiedFileName(CurrentCampaign);

        if (string.IsNullOrEmpty(fileName))
        {
            Debug.LogError("Unable to find last save file.", gameObject);
            return;
        }

        // The first character of the file name is parsed as the save slot. A name starting with
        // "2" selects slot 2, and a non-digit first character throws FormatException.
        DataManager.SaveSlot[(int)CurrentCampaign] = int.Parse(fileName.Substring(0, 1));
        DataManager.SaveToLoad = fileName;
        PlayerManager.TrackIntroPlayer = false;
        DataManager.Dirty = true;
        UILoadingStreamer.LoadedInitialScenes = false;

        // The scene load runs inside the read callback, once DataManager.CurrentLoad holds the
        // file.
        DataManager.RequestSaveFile(fileName, delegate (SaveFile SaveFile)
        {
            DataManager.CurrentLoad = SaveFile;

            // WaitForCompletion blocks until the single-mode scene load finishes, which replaces
            // the open scenes.
            SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene
                .LoadSceneAsync(LoadSceneMode.Single, true, 100).WaitForCompletion();

        }, true);
    }
    #endregion

    #region Unity Functions

    /// <summary>
    /// Watches for the case where both the vehicle and the player are inactive outside a load and
    /// no conversation is running; it then raises the conversation end once. It also handles the
    /// pause toggle from the start button, and from the back button while paused.
    /// </summary>
    void Update()
    {
        // The fallback applies only outside loading and only while the vehicle reference is set.
        if (VehicleController != null && !IsGameLoading)
        {
            if (!VehicleController.gameObject.activeInHierarchy && !PlayerManager.Instance.PlayerController.gameObject.activeInHierarchy)
            {
                if (!CustomDialogueManager.IsConversationActive && !HasConversationEnded)
                {
                    ConversationEnd(string.Empty);
                }
            }
        }

        // The start button always counts, while the back button counts only when the game is
        // already paused.
        if (InputManager.Instance.PlayerInput.UIPlayerActions.StartMenu.WasPressed ||
            (IsGamePaused && InputManager.Instance.PlayerInput.UIPlayerActions.Back.WasPressed))
        {
            if (IsGameStarted &&
                IsPauseAllowed &&
                !CargoDoorHandler.InventoryOpen &&
                !GameManager.Instance.FlowHandler.TransitionShown)
            {
                // Ignored during a fade, except while the intro is active.
                if (!IsIntroActive && IsFadeActive)
                {
                    return;
                }


                // Clears a stale open-menu flag when none of the menu objects is actually showing.
                if (IsMenuOpen && AreMenusClosed)
                {
                    IsMenuOpen = false;
                }

                // With the pause menu open, the button closes it and resumes. OnRequestPause
                // receives the paused state from before the unpause.
                if (IsMenuOpen && PauseMenu.activeInHierarchy)
                {
                    if (OnRequestPause != null)
                    {
                        OnRequestPause(IsGamePaused);
                    }

                    IsMenuOpen = false;
                    VCPController.SetMenuDisabled();

                    if (IsGamePaused)
                    {
                        UnpauseGame(true);
                    }

                }
                else if (!IsMenuOpen && !Singleton<PlayerAgenda>.Instance.IsOpen && !MapBehaviour.IsOpen)
                {
                    // With no menu, agenda or map open, the button toggles pause. OnRequestPause
                    // then receives the new state.
                    if (IsGamePaused)
                    {
                        UnpauseGame(true);
                    }
                    else
                    {
                        PauseGame(true);
                    }

                    if (OnRequestPause != null)
                    {
                        OnRequestPause(IsGamePaused);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the sequencer's active timeline when a conversation ends, unless the intro is
    /// running; StartIntro and StartIntroArticy set it for the prologue and the intro.
    /// </summary>
    private void ResetActivePlayableDirector()
    {
        if (!IsIntroActive)
        {
            SequencerCommandTimeline.ActivePlayableDirector = null;
        }
    }

    #endregion

    #region Menu Functions

    /// <summary>
    /// True only when the pause menu, the quit and load popups, the load menu and the settings menu
    /// are all inactive in the hierarchy.
    /// </summary>
    public bool AreMenusClosed
    {
        get
        {
            return !PauseMenu.activeInHierarchy && !PopupConfirmQuit.activeInHierarchy &&
                   !PopupLoadGame.activeInHierarchy && !LoadGameMenu.activeInHierarchy && !SettingsMenu.activeInHierarchy;
        }
    }

    public delegate void RequestPauseEvent(bool pause);
    public static event RequestPauseEvent OnRequestPause;

    /// <summary>
    /// Clears only the flag and leaves every menu object as it is.
    /// </summary>
    public void SetMenuClosed()
    {
        IsMenuOpen = false;
    }

    public void QuitToDesktop()
    {
        Application.Quit();
    }

    public delegate void QuitEvent();
    public static event QuitEvent OnQuitToMenu;

    public GameObject PauseMenu;
    public GameObject PopupLoadGame;

    /// <summary>
    /// Builds the prompt from the fixed texts, depending on whether TimeManager allows saving on
    /// quit.
    /// </summary>
    public void OpenConfirmQuitPopup()
    {
        ConfirmQuitText.text = areYouSureText;

        if (TimeManager.Instance.AllowedSaveQuitGame)
        {
            ConfirmQuitText.text += progressSavedText;
        }
        else
        {
            ConfirmQuitText.text += progressNotSavedText;
        }

        // The composed English text becomes the LocalizeUI field name, so the localization data
        // needs an entry keyed by each full combination.
        PixelCrushers.LocalizeUI localizeUI = ConfirmQuitText.GetComponent<PixelCrushers.LocalizeUI>();

        if (localizeUI != null)
        {
            localizeUI.fieldName = ConfirmQuitText.text;
            localizeUI.UpdateText();
        }

        PopupConfirmQuit.SetActive(true);
    }

    public GameObject PopupConfirmQuit;
    public TextMeshProUGUI ConfirmQuitText;

    public GameObject LoadGameMenu;
    public GameObject SettingsMenu;

    /// <summary>
    /// Leaves for the main menu. It sets the quitting flag and then autosaves through TimeManager.
    /// Next it unpauses, so the time scale is restored before the scene changes, and raises
    /// OnQuitToMenu and clears the endless and initial-scene flags. Finally it reports analytics
    /// and loads the menu.
    /// </summary>
    public void QuitToMenu()
    {
        IsQuittingToMenu = true;

        IsMenuOpen = false;

        // The autosave runs before UnpauseGame and before OnQuitToMenu handlers.
        TimeManager.Instance.UpdateAutoSaveQuit();

        // Since IsQuittingToMenu is already set, PauseGame refuses any pause requested from here
        // on.
        UnpauseGame(true);

        if (OnQuitToMenu != null)
        {
            OnQuitToMenu();
        }

        if (EndlessMode)
        {
            EndlessMode = false;
            IsGameLoadingEndlessMode = false;
        }

        UILoadingStreamer.LoadedInitialScenes = false;

        AnalyticsEventDispatcher.InvokeEndGame(TimeManager.Instance.Timer.GameTime.Day);

        // Blocks until the main menu scene has loaded in Single mode, which replaces the game
        // scenes.
        SimpleSingleton<PersistentLoadingManager>.Instance.MainMenuScene.LoadSceneAsync(LoadSceneMode.Single, true, 100).WaitForCompletion();
    }

    /// <summary>
    /// Cancels any running fade first, so the new fade to black and its quit callback are the ones
    /// that run.
    /// </summary>
    public void QuitToMenuCredits()
    {
        Singleton<CameraManager>.Instance.CancelFade();

        Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
        {
            QuitToMenu();
        }, returnToMenuFadeDuration);
    }

    /// <summary>
    /// Sets IsShowingCredits and activates the CreditsManager object that Credits returns for the
    /// current campaign.
    /// </summary>
    public void ShowCredits()
    {
        IsShowingCredits = true;
        Credits.GetValue().gameObject.SetActive(true);
    }

    public void HideCredits()
    {
        IsShowingCredits = false;
        Credits.GetValue().gameObject.SetActive(false);
    }

    public Button LoadGameButton;
    public Button SaveGameButton;

    /// <summary>
    /// The skip button is visible only on the intro day of the Classic campaign.
    /// </summary>
    public void RefreshSkipIntroButton()
    {
        SkipIntroButton.gameObject.SetActive(TimeManager.Instance.IsIntroDay && CurrentCampaign == Campaign.Classic);
    }

    [HideInInspector]
    public bool IsShowingCredits;

    #endregion

    #region Screenshot Functions

    private const int resWidth = 800;
    private const int resHeight = 450;

    private const int renderDepth = 16;

    public Canvas pauseMenuCanvas;
    public Canvas dialogueCanvas;

    /// <summary>
    /// Restored by UnpauseGame after PauseGame lowers the canvas below the pause menu.
    /// </summary>
    private const int DIALOGUE_CANVAS_SORT_ORDER = 32767;

    private UnityAction FadeAction;

    public GameObject[] screenshotHiddenObjects;

    /// <summary>
    /// Defaults used by UnpauseGame when no pause has stored real values.
    /// </summary>
    private float originalTimescale = 1f;
    private float originalFixedStep = 0.02f;

    /// <summary>
    /// Set after a capture or by SkipScreenshot, and cleared by ClearScreenshot. Screenshot also
    /// clears it when the game is not paused, so a cached texture is reused only while paused.
    /// </summary>
    private bool ReadyForSave = false;

    /// <summary>
    /// Reused across captures of the same size and destroyed in OnDestroy.
    /// </summary>
    private Texture2D screenShotTexture;

    /// <summary>
    /// With shouldSave false, this only captures and caches the texture.
    /// </summary>
    public void TakeScreenshot(bool shouldSave)
    {
        // When ReadyForSave is set and a texture was captured earlier, that texture is written
        // instead of a new capture.
        if (!ReadyForSave || screenShotTexture == null)
        {
            StartCoroutine(Screenshot(shouldSave));
        }
        else
        {
            if (shouldSave)
            {
                DataManager.WriteSaveToDisk(screenShotTexture.EncodeToPNG());
            }
        }
    }

    /// <summary>
    /// Marks the state as ready without capturing. TakeScreenshot then writes the cached texture if
    /// one exists, or captures a new one if none does.
    /// </summary>
    public void SkipScreenshot()
    {
        ReadyForSave = true;
    }

    /// <summary>
    /// Makes the next TakeScreenshot capture a new image.
    /// </summary>
    public void ClearScreenshot()
    {
        ReadyForSave = false;
    }

    /// <summary>
    /// Hides the pause canvas and the listed objects, then waits for the end of the frame. It
    /// renders the main camera into a temporary render texture scaled to 512 pixels high and reads
    /// it into an RGB24 texture, writing it as PNG with the save when asked. Finally it restores
    /// the hidden UI.
    /// </summary>
    private IEnumerator Screenshot(bool shouldSave)
    {
        pauseMenuCanvas.enabled = false;

        if (screenshotHiddenObjects != null && screenshotHiddenObjects.Length > 0)
        {
            for (int i = 0; i < screenshotHiddenObjects.Length; i++)
            {
                screenshotHiddenObjects[i].gameObject.SetActive(false);
            }
        }

        yield return new WaitForEndOfFrame();
        // The scale maps the screen height to 512. A 1280×1024 screen gives 0.5 and a 640×512
        // capture, and the int casts truncate.
        float aspectRatio = 512f / Screen.height;
        int resWidth = (int)(Screen.width * aspectRatio);
        int resHeight = (int)(Screen.height * aspectRatio);

        // The cached texture is kept when its size matches and is replaced when the screen size
        // has changed.
        if (screenShotTexture != null)
        {
            if (screenShotTexture.width != resWidth ||
                screenShotTexture.height != resHeight)
            {
                Destroy(screenShotTexture);
                screenShotTexture = null;
            }
        }

        if (screenShotTexture == null)
        {
            screenShotTexture = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        }

        // Renders into a temporary render texture with a 24-bit depth buffer and makes it active,
        // so ReadPixels copies from it.
        Camera.main.targetTexture = RenderTexture.GetTemporary(resWidth, resHeight, 24);
        RenderTexture.active = Camera.main.targetTexture;

        Camera.main.Render();

        screenShotTexture.ReadPixels(new Rect(0f, 0f, resWidth, resHeight), 0, 0, false);
        screenShotTexture.Apply();

        // The temporary texture is released and the camera's target cleared, so the camera renders
        // to the screen again.
        RenderTexture.ReleaseTemporary(Camera.main.targetTexture);
        RenderTexture.active = null;
        Camera.main.targetTexture = null;
        // The capture is marked ready before the optional write; it stays ready afterwards only if
        // the game is paused.
        ReadyForSave = true;

        if (shouldSave)
        {
            DataManager.WriteSaveToDisk(screenShotTexture.EncodeToPNG());
        }

        pauseMenuCanvas.enabled = true;

        if (screenshotHiddenObjects != null && screenshotHiddenObjects.Length > 0)
        {
            for (int i = 0; i < screenshotHiddenObjects.Length; i++)
            {
                screenshotHiddenObjects[i].gameObject.SetActive(true);
            }
        }

        // Outside a pause, the ready flag is dropped, so the next TakeScreenshot captures again.
        if (!IsGamePaused)
        {
            ReadyForSave = false;
        }
    }
    #endregion
}

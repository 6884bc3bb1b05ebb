/*
 * Drives an arcade cabinet the player can walk up to and play, which loads the GhostBlasters
 * mini-game scene and shows its 2D camera on a cabinet material through a render texture. Player
 * input reaches OnInput, which passes it to ExecuteFunction; a Lua function registered in OnEnable
 * calls ExecuteFunction too, so dialogue can start the game. ExecuteFunction moves through the
 * static Idle/Menu/Game state and the IsPlayerPlaying flag, and wraps its camera swaps in fades.
 * UpdateState then rewrites the prompt labels from those same flags. Entering the arcade must
 * capture the current event system before the game's own one is switched on, and leaving restores
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FMODUnity;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class ArcadeInteractable : MonoBehaviour
{
    /// <summary>
    /// Passed as the key argument of Interactable.UpdateUI with the positive prompt text.
    /// </summary>
    private const int INTERACTION_KEY = 1;
    private const string INTERIOR_NAME = "Post Office";

    public GhostBlasterSceneLoader SceneLoader;

    public GameObject PlaceholderUI;
    public List<GhostBlasters.GhostBlasterGame.UIKeyValuePair> PlaceholderUIHighscores = new List<GhostBlasters.GhostBlasterGame.UIKeyValuePair>();

    public EventSystem EventSystem;
    public PlayerInteractable Interactable;
    public Transform PlayerLookAtPoint;
    public CinemachineVirtualCamera Camera;

    public Material RenderTextureMaterial;
    public RenderTexture RenderTexture;

    private EventSystem originalEventSystem;

    /// <summary>
    /// Label for the positive input, switched by SetStatePlaying and SetStateDefault: "Play Game"
    /// while not playing, "Insert Coin" in the arcade menu.
    /// </summary>
    [HideInInspector]
    public string InteractionTextPositive = INTERACTION_TEXT;
    [HideInInspector]
    public string InteractionTextNegative = INTERACTION_TEXT_PLAYING;

    public const string INTERACTION_TEXT = "Play Game";
    public const string INTERACTION_TEXT_PLAYING = "Stop Playing";
    public const string INTERACTION_TEXT_START_PLAYING = "Insert Coin";

    /// <summary>
    /// When true, UpdateState returns at once and prompts are left unchanged.
    /// </summary>
    public static bool IsDebugMode = false;
    /// <summary>
    /// Static, so it is shared by every instance; set true as soon as loading starts in
    /// ExecuteFunction, before the camera has switched.
    /// </summary>
    public static bool IsPlayerPlaying = false;
    private Coroutine waitRoutine;
    private const int CAMERA_PRIORITY_ENABLED = 20;
    private const int CAMERA_PRIORITY_DISABLED = 0;

    private static readonly int PlayGameAnimatorHash = Animator.StringToHash("PlayGame");
    private static readonly int TriggerExitAnimatorHash = Animator.StringToHash("Trigger_Exit");

    /// <summary>
    /// Set only by the Lua PlayGhostblasters function; while true, the negative input does nothing
    /// and the stop prompt is hidden. Nothing in this class clears it.
    /// </summary>
    [HideInInspector]
    public bool IsPlayingForConversation;

    private Animator playerAnimator;

    public enum GameState { Idle, Menu, Game }
    /// <summary>
    /// Static and public, set both here and through the static SetState methods, so game code
    /// outside this class can move the cabinet between Idle, Menu and Game.
    /// </summary>
    public static GameState state = GameState.Idle;

    /// <summary>
    /// Stays -1 until the player first leaves the arcade, when it takes the current game day; any
    /// value of 0 or more makes UpdateHighscorePlaceholder destroy the placeholder.
    /// </summary>
    private int lastDayPlayed = -1;

    private HeadLookControllerExtension _headlook;
    /// <summary>
    /// Looked up once on the player model and cached; the lookup repeats while the cached value is
    /// null.
    /// </summary>
    private HeadLookControllerExtension HeadLook
    {
        get
        {
            if (_headlook == null)
            {
                _headlook = Singleton<PlayerManager>.Instance.PlayerController.PlayerModel.GetComponent<HeadLookControllerExtension>();
            }

            return _headlook;
        }
    }

    private void OnEnable()
    {
        if (Interactable == null)
        {
            Interactable = GetComponent<PlayerInteractable>();
        }

        playerAnimator = Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator;
        AddListeners();
        RegisterLuaFunctions();
        // The game's event system stays off until TransitionToArcadeCamera swaps it in.
        EventSystem?.gameObject.SetActive(false);

        // With alternate input, Interact serves as the positive action and the UI Back action as
        // the negative one; ExecuteFunction tells them apart by comparing the action name with
        // InputNegative.Name.
        Interactable.UseAlternateInput = true;
        Interactable.InputPositive = Singleton<InputManager>.Instance.PlayerInput.Interact;
        Interactable.InputNegative = Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back;

        RenderTextureMaterial.mainTexture = RenderTexture;

        // Load Highscores
        GhostBlasters.GhostBlasterGame.LoadHighscores();

        UpdateHighscorePlaceholder();
    }

    public static void SetStateIdle() 
    {
        state = GameState.Idle;
    }

    public static void SetStateMenu()
    {
        state = GameState.Menu;
    }

    public static void SetStateGame()
    {
        state = GameState.Game;
    }

    /// <summary>
    /// Pause and resume swap event systems only while a game instance exists and the state is not
    /// Idle; SetEventSystem logs an error and does nothing if no original event system has been
    /// captured yet.
    /// </summary>
    private void OnPause(bool userRequested)
    {
        if (Singleton<GhostBlasters.GhostBlasterGame>.HasInstance && state != GameState.Idle) 
        {
            RestoreOriginalEventSystem();
        }
    }

    private void OnResume(bool userRequested)
    {
        if (Singleton<GhostBlasters.GhostBlasterGame>.HasInstance && state != GameState.Idle)
        {
            EnableGhostBlasterEventSystem();
        }
    }

    private void Save()
    {
        // When the current save has no arcade highscore, the value from the loaded save is copied
        // over so it is not lost when the save is written.
        if (string.IsNullOrEmpty(DataManager.CurrentSave.GameData.ArcadeHighscore))
        {
            DataManager.CurrentSave.GameData.ArcadeHighscore = DataManager.CurrentLoad.GameData.ArcadeHighscore;
        }

        Singleton<GameManager>.Instance.IncrementSaveData();
    }

    /// <summary>
    /// Each subscription here has a matching removal in OnDisable; adding one without the other
    /// leaves static events holding this component.
    /// </summary>
    public void AddListeners()
    {
        Interactable.OnEnterTrigger.AddListener(UpdateState);
        Interactable.OnExitTrigger.AddListener(UpdateState);
        Interactable.OnInput.AddListener(OnInput);
        Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
        Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.Interact;
        GameManager.OnPaused += OnPause;
        GameManager.OnResume += OnResume;
        GameTimer.OnNextDay += OnNextDay;
        GameManager.OnStartSave += Save;
    }

    private void OnDisable()
    {
        UnregisterLuaFunctions();
        Interactable.OnEnterTrigger.RemoveListener(UpdateState);
        Interactable.OnExitTrigger.RemoveListener(UpdateState);
        Interactable.OnInput.RemoveListener(OnInput);
        Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
        GameManager.OnPaused -= OnPause;
        GameManager.OnResume -= OnResume;
        GameTimer.OnNextDay -= OnNextDay;
        GameManager.OnStartSave -= Save;

        // UnloadScene runs as a coroutine on the game manager, because this component is being
        // disabled. It is skipped when the game manager is gone (quit, or quit to menu), because
        // the scene is then already being torn down.
        if (Singleton<GameManager>.HasInstance)
        {
            Singleton<GameManager>.Instance.StartCoroutine(SceneLoader.UnloadScene());
        }

        // While quitting, the render texture is not put back on the material.
        if (!GameManager.IsQuittingToMenu && !Singleton<GameManager>.applicationIsQuitting)
        {
            RenderTextureMaterial.mainTexture = RenderTexture;
        }
    }

    private void OnNextDay(int day, bool isNormalDay)
    {
        UpdateHighscorePlaceholder();
    }

    // Update the arcade's placeholder UI highscores
    private void UpdateHighscorePlaceholder()
    {
        // Destroy the placeholder UI if we've played once in this save file or none exists
        if (lastDayPlayed >= 0 || PlaceholderUI == null)
        {
            if (PlaceholderUI != null)
            {
                Destroy(PlaceholderUI);
                PlaceholderUIHighscores.Clear();
            }

            return;
        }

        // Turn on placeholder UI highscores
        PlaceholderUI.SetActive(true);
        // Reads Highscores[i] for each placeholder row, so Highscores must hold at least as many
        // entries as PlaceholderUIHighscores.
        for (int i = 0; i < PlaceholderUIHighscores.Count; i++)
        {
            // Update Name
            string chosenName = GhostBlasters.GhostBlasterGame.Highscores[i].name;
            // Every "highscore-" occurrence is stripped; for example "highscore-highscore-7-ABC"
            // becomes "7-ABC", which contains "-", so the split gives "ABC" as names[1].
            while (chosenName.Contains("highscore-"))
            {
                chosenName = chosenName.Replace("highscore-", "");
            }
            TextMeshProUGUI nameTextUI = PlaceholderUIHighscores[i].NameField;
            if (chosenName.Contains("-"))
            {
                string[] names = chosenName.Split('-', System.StringSplitOptions.None);
                nameTextUI.text = names[1];
            }
            else
            {
                nameTextUI.text = chosenName;
            }

            // Update Score
            int score = GhostBlasters.GhostBlasterGame.Highscores[i].score;

            string scoreText = string.Empty;
            // Left-pads with zeros up to SCORE_DISPLAY_LENGTH; with a length of 6, score 420 gives
            // "000420". A score with as many digits as the length or more gets no zeros.
            for (int j = 0; j < GhostBlasters.GhostBlasterGame.SCORE_DISPLAY_LENGTH - GhostBlasters.GhostBlasterGame.Highscores[i].score.ToString().Length; j++)
            {
                scoreText += "0";
            }

            scoreText += score.ToString();

            // Update score text UI.
            TextMeshProUGUI scoreTextUI = PlaceholderUIHighscores[i].ScoreField;
            scoreTextUI.text = scoreText;
        }
    }

    private void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("PlayGhostblasters");
    }

    private void RegisterLuaFunctions()
    {
        // Lets dialogue Lua call PlayGhostblasters; OnDisable unregisters it under the same name.
        Lua.RegisterFunction("PlayGhostblasters", this, SymbolExtensions.GetMethodInfo(() => PlayGhostblasters()));
    }

    private void PlayGhostblasters()
    {
        IsPlayingForConversation = true;
        // Passes "Action1_A" with forced execution, which skips the interaction checks and the day
        // block in ExecuteFunction; any name other than the negative input's is handled as the
        // positive action.
        ExecuteFunction("Action1_A", true);
    }

    public void OnInputTypeChanged(BindingSourceType type)
    {
        UpdateState();
    }

    /// <summary>
    /// Runs inside the fade-to-black callback. It routes the game camera into the render texture,
    /// raises the arcade virtual camera over the active one so the Cinemachine brain cuts to it,
    /// and points the player's head at PlayerLookAtPoint.
    /// </summary>
    private void TransitionToArcadeCamera()
    {
        if (PlaceholderUI != null)
        {
            Destroy(PlaceholderUI);
            PlaceholderUIHighscores.Clear();
        }

        RenderTextureMaterial.mainTexture = RenderTexture;
        Singleton<GhostBlasters.GhostBlasterGame>.Instance.Camera2DGameObject.GetComponent<Camera>().targetTexture = RenderTexture;

        var activeCamera = Singleton<GameManager>.Instance.cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCameraBase;
        if (activeCamera == null)
        {
            Debug.LogError("Failed to get current active camera. Unable to swap cameras.", gameObject);
        }

        activeCamera.Priority = 0;
        Camera.Priority = CAMERA_PRIORITY_ENABLED;

        HeadLook.SetLookAtTarget(PlayerLookAtPoint);

        IsPlayerPlaying = true;

        Singleton<GhostBlasters.GhostBlasterGame>.Instance.Camera2DGameObject.SetActive(true);

        // Get original event system
        originalEventSystem = EventSystem.current;

        // Enable GhostBlaster event system
        EnableGhostBlasterEventSystem();
    }

    /// <summary>
    /// Gives control back to the player camera, stops the game and returns it to its menu, records
    /// the day in lastDayPlayed, and puts the original event system back.
    /// </summary>
    private void TransitionFromArcadeCamera()
    {
        var prevCamera = Singleton<GameManager>.Instance.cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
        Singleton<GameManager>.Instance.PlayerCamera.Priority = CAMERA_PRIORITY_ENABLED;
        prevCamera.Priority = 0;

        HeadLook.SetLookAtTarget(null);

        Singleton<GhostBlasters.GhostBlasterGame>.Instance.StopGame(false);
        Singleton<GhostBlasters.GhostBlasterGame>.Instance.OpenMenu();

        IsPlayerPlaying = false;

        // Snapshots the screen on a later frame so the cabinet keeps a still image after the game
        // camera is turned off.
        StartCoroutine(DelayedGhostBlasterRender());

        lastDayPlayed = Singleton<TimeManager>.Instance.Timer.GameTime.Day;

        // Restore original event system
        RestoreOriginalEventSystem();
    }

/// <summary>
/// Waits one frame, renders the game camera once, copies its target texture into a Texture2D for
/// the material, then deactivates the camera; it does nothing if the game instance or its camera is
/// gone.
/// </summary>
private IEnumerator DelayedGhostBlasterRender()
    {
        yield return null; // wait until next frame

        if (Singleton<GhostBlasters.GhostBlasterGame>.HasInstance && Singleton<GhostBlasters.GhostBlasterGame>.Instance.Camera2DGameObject != null)
        {
            Camera cam = Singleton<GhostBlasters.GhostBlasterGame>.Instance.Camera2DGameObject.GetComponent<Camera>();
            cam.Render();

            Texture2D tex = cam.targetTexture.ToTexture2D();
            RenderTextureMaterial.mainTexture = tex;

            Singleton<GhostBlasters.GhostBlasterGame>.Instance.Camera2DGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True only on day 9 of the Classic campaign or on day 28 of the SeasonsGreetings campaign.
    /// </summary>
    private bool IsLoriPlaying
    {
        get
        {
            return (IsCampaignClassic && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 9) || 
                (IsCampaignSegr && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 28);
        }
    }

    /// <summary>
    /// Handles both inputs. Negative: from Game it stops and returns to the menu; from any other
    /// state it fades out, leaves the arcade, unloads the scene and goes Idle, unless
    /// IsPlayingForConversation is set. Positive: when the game is not loaded or the player is not
    /// playing, it loads the scene and, on completion, fades in to the arcade camera; from Idle it
    /// opens the menu; from Menu it starts the game.
    /// </summary>
    public void ExecuteFunction(string action, bool forcedExecution = false)
    {
        // If LORI is on the screen, block attempts to play/stop playing the Ghosblasters game
        if (IsLoriPlaying && !forcedExecution && !IsPlayerPlaying)
        {
            return;
        }

        // Without forcedExecution, the action also needs interaction to be allowed, no camera fade
        // running and no package in the player's hands.
        if ((forcedExecution || (Interactable.IsInteractionAllowed && !Singleton<CameraManager>.Instance.IsFadeActive && !Singleton<PlayerManager>.Instance.IsHoldingPackage)))
        {
            Singleton<GameManager>.Instance.LastInteracted = Interactable;
            Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.NegativeInfinity);
            PlayerInteractable.ActionOnArrival = null;

            if (action == Interactable.InputNegative.Name)
            {
                if (!IsPlayingForConversation)
                {
                    if (state == GameState.Game)
                    {
                        Singleton<GhostBlasters.GhostBlasterGame>.Instance.StopGame(false);
                        Singleton<GhostBlasters.GhostBlasterGame>.Instance.OpenMenu();
                        UpdateState();
                    }
                    else
                    {
                        Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
                            {
                                TransitionFromArcadeCamera();
                                // Only doors keyed by INTERIOR_NAME get their inside-door camera
                                // distance refreshed, after the view has returned to the player.
                                foreach (var doorKeyValuePair in Singleton<DoorManager>.Instance.Doors)
                                {
                                    if (doorKeyValuePair.Key == INTERIOR_NAME)
                                    {
                                        doorKeyValuePair.Value.insideDoor.RefreshCameraDistance();
                                    }
                                }
                                Singleton<CameraManager>.Instance.CameraFadeFromBlack(0.5f, () =>
                                {
                                    StartCoroutine(SceneLoader.UnloadScene());

                                    //fade minimap back in
                                    Singleton<TimeManager>.Instance.FadeMinimap(1f, 0f, 1f);

                                    UpdateState();
                                    state = GameState.Idle;
                                    Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.PositiveInfinity);
                                });
                            }, .6f);
                    }
                }
            }
            else
            {
                if (!Singleton<GhostBlasters.GhostBlasterGame>.HasInstance || !IsPlayerPlaying)
                {
                    // When returning to arcade, fade minimap out: 
                    Singleton<TimeManager>.Instance.FadeMinimap(0.5f,1f,0f);

                    // Set before the scene load finishes, so a second positive input during
                    // loading goes to the Idle or Menu branches instead of loading again.
                    IsPlayerPlaying = true;
                    Action loadGame = () =>
                    {
                        Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
                        {
                            TransitionToArcadeCamera();
                            // A game that is already running keeps its state; otherwise a fresh
                            // entry starts in Menu.
                            if (state == GameState.Idle && !Singleton<GhostBlasters.GhostBlasterGame>.Instance.IsGameRunning)
                            {
                                state = GameState.Menu;
                            }

                            StartCoroutine(FadeFromBlackNextFrame());
                        }, .6f);
                    };
                    StartCoroutine(SceneLoader.LoadScene(loadGame));
                }
                else if (state == GameState.Idle)
                {
                    Singleton<GhostBlasters.GhostBlasterGame>.Instance.OpenMenu();
                    Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.PositiveInfinity);
                }
                else if (state == GameState.Menu)
                {
                    Singleton<GhostBlasters.GhostBlasterGame>.Instance.StartGame();
                    Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.PositiveInfinity);
                }
            }

            Singleton<PlayerManager>.Instance.ResetInteractionDelay();
            UpdateState();
        }
    }

    /// <summary>
    /// The fade-in is held back one frame so it begins after the camera switch made in the same
    /// fade callback.
    /// </summary>
    private static IEnumerator FadeFromBlackNextFrame()
    {
        yield return null;
        Singleton<CameraManager>.Instance.CameraFadeFromBlack(0.5f, () =>
        {
            Singleton<PlayerManager>.Instance.ResetInteractionDelay(float.PositiveInfinity);
        });
    }

    private IEnumerator Wait(Action callback)
    {
        yield return Yielders.Get(0.5f);
        callback?.Invoke();
    }

    private bool IsCampaignClassic
    {
        get
        {
            return GameManager.CurrentCampaign == Campaign.Classic;
        }
    }

    private bool IsCampaignSegr
    {
        get
        {
            return GameManager.CurrentCampaign == Campaign.SeasonsGreetings;
        }
    }

    /// <summary>
    /// Rewrites the prompt labels and the UI icons from IsPlayerPlaying, state and
    /// IsPlayingForConversation; it is called after every action and on trigger enter or exit and
    /// input-type changes.
    /// </summary>
    public void UpdateState()
    {
        // Also returns while the player is not on foot, and on day 9 of the Classic campaign while
        // not playing.
        if (IsDebugMode || 
            (Singleton<GameManager>.HasInstance && !Singleton<GameManager>.Instance.playerIsOnFoot) || 
            (IsCampaignClassic && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 9 && !IsPlayerPlaying))
        {
            return;
        }

        // If this triggers during lori, something weird happened, don't allow changing the UI. 
        if (IsLoriPlaying && !IsPlayerPlaying)
        {
            return;
        }

        // Update interactables
        if (IsPlayerPlaying && state == GameState.Menu)
        {
            SetStatePlaying();
        }
        else if (IsPlayerPlaying == false)
        {
            SetStateDefault();
        }

        Interactable.UpdateUI(InteractionTextPositive, INTERACTION_KEY);

        // Show UI icons
        if (IsPlayerPlaying)
        {
            if (state == GameState.Menu)
            {
                Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(InteractionTextPositive, Interactable.GetInputImageKey(Interactable.InputPositive));
            }
            else
            {
                Singleton<UserInterfaceManager>.Instance.Hide(Singleton<UserInterfaceManager>.Instance.OptionPositive);
            }

            if (!IsPlayingForConversation)
            {
                Singleton<UserInterfaceManager>.Instance.ShowUIElementNegative(InteractionTextNegative, Interactable.GetInputImageKey(Interactable.InputNegative));
            }
        }
    }

    private void SetStatePlaying()
    {
        InteractionTextPositive = INTERACTION_TEXT_START_PLAYING;
    }

    public void SetAnimationPlaying()
    {
        playerAnimator.ResetTrigger(TriggerExitAnimatorHash);
        playerAnimator.SetTrigger(PlayGameAnimatorHash);
    }

    private void SetStateDefault()
    {
        InteractionTextPositive = INTERACTION_TEXT;
    }

    public void StopAnimationPlaying()
    {
        playerAnimator.SetTrigger(TriggerExitAnimatorHash);
    }

    public void OnInput(string action, GameObject obj)
    {
        if (CustomDialogueManager.IsConversationActive)
        {
            return;
        }

        // Only input aimed at this cabinet's own GameObject while the player is interacting is
        // handled.
        if (PlayerManager.IsInteracting && Equals(obj, gameObject))
        {
            // Allow player to stop playing anywhere, but only start when near arcade.
            if ((Interactable.IsInteractionAllowed || (Singleton<GhostBlasters.GhostBlasterGame>.HasInstance && IsPlayerPlaying)))
            {
                ExecuteFunction(action);
            }
        }
    }

    /// <summary>
    /// Passing true turns the game's event system on and the original one off; false does the
    /// reverse.
    /// </summary>
    private void SetEventSystem(bool enableCurrent)
    {
        // Error Checking
        if (EventSystem == null || originalEventSystem == null)
        {
            Debug.LogError("Ghostblaster event system(s) not assigned in inspector. Unable to enable event system(s).", gameObject);
            return;
        }

        // Set new event system to curent
        EventSystem.gameObject.SetActive(enableCurrent);

        // Set original event system to inactive
        originalEventSystem.gameObject.SetActive(!enableCurrent);
    }

    private void EnableGhostBlasterEventSystem()
    {
        SetEventSystem(true);
    }

    private void RestoreOriginalEventSystem()
    {
        SetEventSystem(false);
    }
}

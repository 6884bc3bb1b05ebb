/*
 * Runs the main menu. Awake checks whether the "segr" DLC is installed and picks the active
 * campaign from a stored preference or from existing saves. It then sets the campaign button, logo
 * and ad popups and loads that campaign's FMOD banks. OnEnable resets the endless-mode flags,
 * writes first-run player prefs and, once saves are preloaded, decides whether Continue and Load
 * are visible. Starting a game either opens the save slot picker or takes slot 1, then loads the
 * world scene through Addressables after a short delay. Continuing requests a save file and loads
 * the same scene in its callback. All of this shares static state in GameManager, DataManager and
 * PlayerPrefs keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using InControl;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using PlatformFunc;
using PlayerPrefsWrapping;
using Prime31.TransitionKit;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class MainMenuController : MonoBehaviour
{
    public Button CampaignButton;
    public TMP_Text CampaignButtonText;
    public LocalizeTextMeshPro CampaignButtonTextLocalizer;
    public GameObject CampaignButtonClassicIcon;
    public GameObject CampaignButtonSegrIcon;
    public GameObject SegrPostcardAd;
    public GameObject SegrAdPopup;
    public GameObject SegrWelcomePopup;

    public Button LoadGameButton;
    public Button ContinueGameButton;
    public Button NewGameButton;

    public GameObject Menu;
    public CreditsManager CreditsClassic;
    public CreditsManager CreditsSegr;

    public GameObject FakeLoadingScreen;
    /// <summary>
    /// Evaluated on every read, so OpenCredits and CloseCredits act on the same panel only if
    /// GameManager.CurrentCampaign has not changed between the two calls.
    /// </summary>
    private CreditsManager Credits => (GameManager.CurrentCampaign == Campaign.SeasonsGreetings) ? CreditsSegr : CreditsClassic;
    /// <summary>
    /// In Awake each slider's CheckPlayerPref is called with its own DefaultValue before any
    /// campaign logic runs.
    /// </summary>
    [SerializeField] private OptionSlider[] slidersToReset;
    public UILoadingManager LoadingManager;

    [SerializeField] private GameObject classicLogo;
    [SerializeField] private GameObject segrLogo;

    public TextMeshProUGUI PopupTitleTextEndlessMode;
    /// <summary>
    /// Assigned to PopupTitleTextEndlessMode by UpdateEndlessModePopupText; any campaign other than
    /// Classic gets the second title.
    /// </summary>
    private const string POPUP_ENDLESS_TITLE_CLASSIC = "Endless Mode: Classic";
    private const string POPUP_ENDLESS_TITLE_SEGR = "Endless Mode: Season\'s Greetings";

    /// <summary>
    /// Static, so it survives scene reloads; Start opens the credits at once when it is set, and
    /// both OpenCredits and CloseCredits clear it.
    /// </summary>
    public static bool ShowCredits = false;

    /// <summary>
    /// Set only in Awake from the DLC check; StoredSelectedCampaign and SelectLastPlayedCampaign
    /// read it to fall back to Classic.
    /// </summary>
    private bool segrInstalled = false;

    /// <summary>
    /// Held so StartNewGame can stop a pending delayed scene load before starting another, keeping
    /// two loads from queuing on repeated presses.
    /// </summary>
    private Coroutine OpenNextSceneRoutine;

    public GameObject PopupEndlessMode;
    public GameObject ButtonEndlessContinue;
    public GameObject ButtonEndlessNewGame;

    public GameObject SaveslotPopup;
    public GameObject SaveslotRaycastBlocker;
    public GameObject ButtonConfirm;
    public GameObject ButtonSelect;

    public const string TEXT_CONFIRM = "CONFIRM";
    public const string TEXT_SELECT = "SELECT SAVE SLOT";

    private const string fileExtensionText = ".txt";
    private const string fileExtensionCompressed = ".lake";
    private const string fileExtensionImage = ".png";
    private const string filePostfixMeta = "-meta";
    private const string filePostfixData = "-data";

    public const float FADE_DURATION = 2.5f;

    /// <summary>
    /// Static; OnEnable resets it to false and StartNewGameSkipIntro sets it, and while it is true
    /// InitNewGame leaves PlayerManager.TrackIntroPlayer untouched.
    /// </summary>
    public static bool SkipIntro;

    private Campaign StoredSelectedCampaign
    {
        get
        {
            // Without the DLC the getter always returns Classic and the setter writes nothing, so
            // the "SelectedCampaign" key is only ever written while the DLC is installed.
            if (!segrInstalled)
            {
                return Campaign.Classic;
            }
            
            // With no stored choice, any Classic save file picks SeasonsGreetings and none picks
            // Classic; for example, a first launch with the DLC and three Classic saves yields
            // SeasonsGreetings.
            if (!PlayerPrefsWrapper.HasKey("SelectedCampaign"))
            {
                string[] lastCampaignFiles = DataManager.GetFileNamesFiltered(Campaign.Classic);
                if (lastCampaignFiles == null || lastCampaignFiles.Length == 0)
                {
                    return Campaign.Classic;
                }
                else
                {
                    return Campaign.SeasonsGreetings;
                }
            }
            // The stored value is the campaign enum's int, written by the setter below.
            return (Campaign)PlayerPrefsWrapper.GetInt("SelectedCampaign");
        }
        set
        {
            if (!segrInstalled)
            {
                return;
            }
            PlayerPrefsWrapper.SetInt("SelectedCampaign", (int)value);
        }
    }

    private void Awake()
    {
        // Cleared again in OnDestroy, so the flag is true only while this menu object exists.
        GameManager.IsMainMenuActive = true;

        Resources.UnloadUnusedAssets();
        Debug.unityLogger.logEnabled = true;
        Application.backgroundLoadingPriority = ThreadPriority.High;

        // Slider defaults are applied before the DLC check, so they do not depend on which
        // campaign is chosen.
        SetSettingsDefaults();

        // Without the DLC the campaign button is hidden and Classic is forced. The hidden button
        // also makes SwitchSelectedCampaign a no-op later.
        if (!PlatformFunctionality.Instance.ActivePlatform.Apps.DLCInstalled(0, Addressables.RuntimePath, "segr"))
        {
            segrInstalled = false;
            CampaignButton.gameObject.SetActive(false);
            GameManager.CurrentCampaign = Campaign.Classic;
            CrashReportHandler.SetUserMetadata("SegrInstalled", "false");
            CrashReportHandler.SetUserMetadata("CurrentCampaign", "Classic");
        }
        else
        {
            segrInstalled = true;
            CrashReportHandler.SetUserMetadata("SegrInstalled", "true");
            // Reads StoredSelectedCampaign, which may consult save files; OnEnable repeats this
            // call once saves are preloaded.
            SelectLastPlayedCampaign();
            UpdateCampaignButtonText();
            // Removed again in OnDestroy.
            CampaignButton.onClick.AddListener(OnChangeCampaign);
        }

        // Runs after the campaign is chosen because the first launch with the DLC may switch the
        // campaign and show a welcome popup.
        UpdateDLCAd();
        UpdateLogo();

        // Loads the banks for whichever campaign Awake and UpdateDLCAd left in
        // GameManager.CurrentCampaign.
        FMODAddressableBankLoader.LoadCurrentCampaignBanks();
    }

    /// <summary>
    /// Shows the campaign the button would switch to, not the current one: in Classic it reads
    /// "Seasons Greetings" with the segr icon, otherwise "Lake Classic" with the classic icon.
    /// </summary>
    private void UpdateCampaignButtonText()
    {
        // Removes itself when run as a TransitionKit handler, so a handler added by
        // OnChangeCampaign fires only once; removing an unsubscribed delegate does nothing.
        TransitionKit.onScreenObscured -= UpdateCampaignButtonText;
        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                CampaignButtonText.text = "Seasons Greetings";
                CampaignButtonClassicIcon.SetActive(false);
                CampaignButtonSegrIcon.SetActive(true);
                break;
            case Campaign.SeasonsGreetings:
                CampaignButtonText.text = "Lake Classic";
                CampaignButtonClassicIcon.SetActive(true);
                CampaignButtonSegrIcon.SetActive(false);
                break;
            default:
                CampaignButtonText.text = "Lake Classic";
                CampaignButtonClassicIcon.SetActive(true);
                CampaignButtonSegrIcon.SetActive(false);
                break;
        }
        // The English label doubles as the localization field name, and UpdateText then replaces
        // it with the localized string.
        CampaignButtonTextLocalizer.fieldName = CampaignButtonText.text;
        CampaignButtonTextLocalizer.UpdateText();
    }

    private void SetSettingsDefaults()
    {
        foreach (OptionSlider optionSlider in slidersToReset)
        {
            optionSlider.CheckPlayerPref(optionSlider.DefaultValue);
        }
    }

    private IEnumerator Start()
    {
        if (ShowCredits)
            OpenCredits();

        // Button listeners are attached only after two frames, so clicks on New, Load or Continue
        // during the first frames do nothing.
        yield return null;
        yield return null;

        NewGameButton.onClick.AddListener(InitNewGame);
        LoadGameButton.onClick.AddListener(OpenLoadGame);
        ContinueGameButton.onClick.AddListener(OpenNextSceneContinue);
    }

    private void OnDisable()
    {
        // Pairs with the subscription made in OnEnable.
        EndlessModeToggle.onEndlessModeToggleChange -= OnEndlessModeChanged;
    }

    private void OnDestroy()
    {
        GameManager.IsMainMenuActive = false;

        // Drops any handlers that OnChangeCampaign added but no transition has fired yet.
        TransitionKit.onScreenObscured -= UpdateCampaignButtonText;
        TransitionKit.onScreenObscured -= ShowContinueIfAvailable;
        TransitionKit.onScreenObscured -= UpdateLogo;
        CampaignButton.onClick.RemoveListener(OnChangeCampaign);

        // Any exception from unloading the menu scene is swallowed so that UnloadUnusedAssets
        // below still runs.
        try
        {
            SimpleSingleton<PersistentLoadingManager>.Instance.MainMenuScene.UnLoadScene();
        }
        catch (Exception)
        {
        }

        Resources.UnloadUnusedAssets();
    }

    public void OpenLoadGame()
    {
        LoadingManager.gameObject.SetActive(true);
        // PrevShowSlots records the ShowAllSlots value current at the moment the panel is opened.
        LoadingManager.RefreshContent(null, true);
        LoadingManager.PrevShowSlots = LoadingManager.ShowAllSlots;
        LoadingManager.SkipUpdate = true;
    }

    private IEnumerator DelayRefreshContent()
    {
        // Waits one frame before refreshing the loading panel's content.
        yield return null;
        LoadingManager.RefreshContent(null, true);
    }

    private void InitPlayerPrefs()
    {
        // Runs while "First" reads 0 and then sets it to 1, so these defaults are written once
        // rather than on every menu visit.
        if (PlayerPrefsWrapper.GetInt("First") == 0)
        {
            PlayerPrefsWrapper.SetInt("First", 1);
            PlayerPrefsWrapper.SetInt("ShowTutorial", 1);
            PlayerPrefsWrapper.SetInt("ShowIntro", 1);

            PlayerPrefsWrapper.SetInt("MapRotation", 1);
            PlayerPrefsWrapper.SetInt("VehicleFollowCamera", 1);
            PlayerPrefsWrapper.SetInt("PlayerFollowCamera", 0);

            // The editor gets TimeDisplay 1 and player builds get 0.
            if (Application.isEditor)
                PlayerPrefsWrapper.SetInt("TimeDisplay", 1);
            else
                PlayerPrefsWrapper.SetInt("TimeDisplay", 0);
        }
    }

    private void SelectLastPlayedCampaign()
    {
        // Without the DLC, Awake has already forced Classic and hidden the button, so there is
        // nothing to restore.
        if (!segrInstalled)
        {
            return;
        }
        GameManager.CurrentCampaign = StoredSelectedCampaign;
        if (GameManager.CurrentCampaign == Campaign.Classic)
        {
            CrashReportHandler.SetUserMetadata("CurrentCampaign", "Classic");
        }
        else
        {
            CrashReportHandler.SetUserMetadata("CurrentCampaign", "Segr");
        }
        UpdateCampaignButtonText();
    }

    private void ShowContinueIfAvailable()
    {
        // Removes itself for the same one-shot reason as UpdateCampaignButtonText.
        TransitionKit.onScreenObscured -= ShowContinueIfAvailable;

        // No save of the current campaign that Continue can load (endless saves do not count) hides
        // both Continue and Load even when other campaigns have saves.
        if (string.IsNullOrEmpty(DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign)))
        {
            ContinueGameButton.gameObject.SetActive(false);
            LoadGameButton.gameObject.SetActive(false);
            return;
        }

        // Both buttons show when either PersistentLoadingManager.SaveFiles or
        // DataManager.cachedSaves holds at least one save; they are always toggled together.
        if ((SimpleSingleton<PersistentLoadingManager>.Instance.SaveFiles != null && SimpleSingleton<PersistentLoadingManager>.Instance.SaveFiles.Count> 0) || (DataManager.cachedSaves != null && DataManager.cachedSaves.Count > 0))
        {
            ContinueGameButton.gameObject.SetActive(true);
            LoadGameButton.gameObject.SetActive(true);
        }
        else
        {
            ContinueGameButton.gameObject.SetActive(false);
            LoadGameButton.gameObject.SetActive(false);
        }
    }

    public void DisableEndlessMode()
    {
        // Called from OnEnable, so every menu visit starts outside endless mode until
        // InitEndlessMode sets it again.
        GameManager.EndlessMode = false;
        GameManager.IsGameLoadingEndlessMode = false;
    }

    private void OnEnable()
    {
        SkipIntro = false;
        DisableEndlessMode();
        InitPlayerPrefs();

        EndlessModeToggle.onEndlessModeToggleChange += OnEndlessModeChanged;

        // If saves are already preloaded, campaign selection and button visibility run now;
        // otherwise they run when DataManager raises OnPreloadedSaves.
        if (DataManager.savesReady)
        {
            SelectLastPlayedCampaign();
            ShowContinueIfAvailable();
        }
        else
        {
            DataManager.OnPreloadedSaves += SelectLastPlayedCampaign;
            DataManager.OnPreloadedSaves += ShowContinueIfAvailable;
        }

        // Keeps IntroTutorialStep.LastInputType current while the menu is enabled.
        Lanmevia.Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged += OnLastInputTypeChange;
        UpdateVCAS();
    }

    private void OnEndlessModeChanged()
    {
        ShowContinueIfAvailable();
    }

    private void UpdateVCAS()
    {
        // Each FMOD VCA path is paired with the PlayerPrefs key that holds its volume, and lookups
        // happen only after the master bank reports loaded.
        Action action = () =>
        {
            Debug.Log("Masterbank has loaded");
            UpdateVCA("vca:/SFX", "SoundEffectsVolume");
            UpdateVCA("vca:/VO", "DialogueVolume");
            UpdateVCA("vca:/MUSIC", "MusicVolume");
            UpdateVCA("vca:/MASTER", "MasterVolume");
        };
        StartCoroutine(WaitForBanksLoading(action));
    }

    private IEnumerator WaitForBanksLoading(Action action)
    {
        // WaitUntil re-checks the condition once per frame.
        yield return new WaitUntil(() => FMODExtensions.HasMasterBankLoaded());
        action?.Invoke();
    }
    
    private void UpdateVCA(string vca, string key)
    {
        VCA vcaInstance = RuntimeManager.GetVCA(vca);
        // A missing key gives volume 0. While UILoadingStreamer is showing, the volume is forced
        // to 0, so a stored MusicVolume of 0.8 is applied as 0.
        float value11 = PlayerPrefsWrapper.GetFloat(key, 0f);
        if (UILoadingStreamer.Instance != null && UILoadingStreamer.Instance.IsShowing)
        {
            value11 = 0f;
        }
        vcaInstance.setVolume(value11);
    }

    public void OpenScene(string scene)
    {
        // Loads the scene by name with Unity's default single mode, replacing the menu.
        SceneManager.LoadScene(scene);
    }

    private void StartNewGameSkipIntro()
    {
        // With the flag set, InitNewGame skips setting PlayerManager.TrackIntroPlayer.
        SkipIntro = true;
        InitNewGame();
    }

    public void InitEndlessMode()
    {
        UpdateEndlessModePopupText();
        PopupEndlessMode.SetActive(true);
        ButtonEndlessNewGame.SetActive(true);
        // The endless Continue button shows only if a save name starting with "0-" exists for the
        // current campaign.
        UpdateEndlessModeContinueButton();
        // Stays set until DisableEndlessMode runs on the next OnEnable.
        GameManager.EndlessMode = true;
    }

    public void StartEndlessLoadGame()
    {
        Debug.Log("Load Game Endless Mode");
        // Because this flag is true, the StartNewGame call in the callback keeps the loaded save
        // instead of replacing CurrentLoad with a new SaveFile.
        GameManager.IsGameLoadingEndlessMode = true;
        string nameOfSlotZero = String.Empty;
        string[] filesCampaign = DataManager.GetFileNamesFiltered(GameManager.CurrentCampaign);
        if (filesCampaign != null && filesCampaign.Length > 0)
        {
            // Endless saves are the file names beginning with "0-"; the first such name is the one
            // loaded.
            nameOfSlotZero = filesCampaign.First(str => str.StartsWith("0-"));
        }
        
        // With no files for the campaign, the name stays empty and nothing is loaded or started.
        if (!string.IsNullOrEmpty(nameOfSlotZero))
        {
            Debug.Log($"Loading save: {nameOfSlotZero}");
            DataManager.SaveToLoad = nameOfSlotZero;
            // Slot 1 is assigned and the game started only after the save arrives in this
            // callback.
            DataManager.RequestSaveFile(nameOfSlotZero, delegate(SaveFile SaveFile)
            {
                DataManager.CurrentLoad = SaveFile;
                SetSaveslot(GameManager.CurrentCampaign, 1);
                StartNewGame();
            });
        }
    }

    public void StartEndlessNewGame()
    {
        // Unless an earlier StartEndlessLoadGame set IsGameLoadingEndlessMode, StartNewGame gives
        // this game a fresh SaveFile.
        SetSaveslot(GameManager.CurrentCampaign, 1);
        StartNewGame();
    }

    private void InitNewGame()
    {
        // The Streamer range multiplier is set before either path below.
        Streamer.RangeMultiplier = 10f;
        if (!SkipIntro)
        {
            PlayerManager.TrackIntroPlayer = true;
        }
        
        // With existing slots, the player picks one in the popup, where Select is shown and
        // Confirm hidden. With none, as on a fresh install, slot 1 is used and the game starts at
        // once.
        if (DataManager.GetAmountOfSlots(GameManager.CurrentCampaign) > 0)
        {
            SaveslotPopup.SetActive(true);
            LoadingManager.UpdateSlotsNewGame();
            SaveslotRaycastBlocker.SetActive(true);
            ButtonConfirm.gameObject.SetActive(false);
            ButtonSelect.gameObject.SetActive(true);
        }
        else
        {
            SetSaveslot(GameManager.CurrentCampaign, 1);
            StartNewGame();
        }
    }
    
    private void UpdateEndlessModePopupText()
    {
        PopupTitleTextEndlessMode.text = GameManager.CurrentCampaign == Campaign.Classic ? POPUP_ENDLESS_TITLE_CLASSIC : POPUP_ENDLESS_TITLE_SEGR;
    }

    private void UpdateEndlessModeContinueButton()
    {
        bool continueAvailable = false;
        string[] campaignFiles = DataManager.GetFileNamesFiltered(GameManager.CurrentCampaign);
        if (campaignFiles != null && campaignFiles.Length > 0)
        {
            continueAvailable = campaignFiles.Any(str => str.StartsWith("0-"));
        }
        
        ButtonEndlessContinue.SetActive(continueAvailable);
    }

    public void SetSaveslot(int slot)
    {
        // DataManager.SaveSlot is indexed by the campaign's int value; both overloads also tell
        // LoadingManager which slot was played last.
        DataManager.SaveSlot[(int)GameManager.CurrentCampaign] = slot;
        LoadingManager.UpdateLastPlayedSlot(GameManager.CurrentCampaign, slot);
    }

    public void SetSaveslot(Campaign campaign, int slot)
    {
        DataManager.SaveSlot[(int)campaign] = slot;
        LoadingManager.UpdateLastPlayedSlot(campaign, slot);
    }

    public void OverwriteSlot()
    {
        Debug.Log("Should overwrite saveslot: " + DataManager.SaveSlot[(int) GameManager.CurrentCampaign]);

        // Returns the files of the chosen slot; only Classic also has its photos for that slot
        // deleted.
        string[] paths = DataManager.GetSortedFilesFiltered(GameManager.CurrentCampaign, DataManager.SaveSlot[(int)GameManager.CurrentCampaign]);
        if (GameManager.CurrentCampaign == Campaign.Classic)
        {
            DataManager.DeletePhotosForSlot(DataManager.SaveSlot[(int)GameManager.CurrentCampaign]);
        }
        
        foreach (string path in paths.ToList())
        {
            // Paths start with the slot number. Meta and data files take ".lake" when
            // DeveloperMenuTools.IsEnabled and ".txt" otherwise, and every other file is removed
            // as ".png". For example, slot 2's "2-data" becomes saveFilePath + "2-data.txt".
            if (path.StartsWith(DataManager.SaveSlot[(int)GameManager.CurrentCampaign].ToString()))
            {
                if (path.Contains("-meta") || path.Contains("-data"))
                {
                    DataManager.RemoveFile(DataManager.saveFilePath + path + (DeveloperMenuTools.IsEnabled ? ".lake" : ".txt"));
                }
                else
                {
                    DataManager.RemoveFile(DataManager.saveFilePath + path + ".png");
                }
            }
            // After each path the campaign's last-played slot is reset to -1 and the save cache is
            // refreshed.
            DataManager.UpdateLastPlayedSlot(GameManager.CurrentCampaign, -1);
            DataManager.RefreshCachedSaves();
        }
        StartNewGame();
    }

    public void StartNewGame()
    {
        // A scene load still waiting in OpenNextSceneDelayed is cancelled so that only the newest
        // start proceeds.
        if (this.OpenNextSceneRoutine != null)
        {
            StopCoroutine(this.OpenNextSceneRoutine);
            this.OpenNextSceneRoutine = null;
        }

        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            AnalyticsManager.OnGameStart();
        }
        // Startup time is recorded for both new and endless-loaded games.
        DataManager.timeStartup = Time.time;
        if (!GameManager.IsGameLoadingEndlessMode)
        {
            // A blank save is used unless StartEndlessLoadGame has already put the loaded endless
            // save in CurrentLoad.
            DataManager.CurrentLoad = new SaveFile();
        }
        this.OpenNextSceneRoutine = StartCoroutine(OpenNextSceneDelayed());
    }
    
    private IEnumerator OpenNextSceneDelayed(float delay = 0.5f)
    {
        // Waits a frame, shows the fake loading screen, waits delay seconds (0.5 by default), then
        // starts the scene load.
        yield return null;

        FakeLoadingScreen.gameObject.SetActive(true);

        yield return Lanmevia.Yielders.Get(delay);
        
        OpenNextScene();
    }

    private void OpenNextScene()
    {
        StartCoroutine(OpenNextSceneFade());
    }

    /// <summary>
    /// This parameterless overload is the one attached to ContinueGameButton in Start and continues
    /// the campaign's last modified save.
    /// </summary>
    public void OpenNextSceneContinue()
    {
        OpenNextSceneContinue("");
    }

    public void OpenNextSceneContinue(string saveName = "") 
    {
        // Keeps this object through the single-mode scene load started in the callback, so the
        // lines after that load still run.
        DontDestroyOnLoad(this);
        GameManager.IsGameLoading = true;
        string nameOfSlotZero;
        if (string.IsNullOrEmpty(saveName))
        {
            nameOfSlotZero = DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign);
        }
        else
        {
            nameOfSlotZero = saveName;
        }
        
        PlayerManager.TrackIntroPlayer = false;
        string saveslot = "0";
        if (!string.IsNullOrEmpty(nameOfSlotZero) && nameOfSlotZero.Length > 0)
        {
            // Only the first character is taken as the slot, so "3-meta" gives slot 3. An empty
            // name logs an error, uses slot 0 and is still passed to RequestSaveFile.
            saveslot = nameOfSlotZero.Substring(0, 1);
        }
        else
        {
            Debug.LogError("Attempted to call OpenNextSceneContinue with parameter " + saveName);
        }

        DataManager.SaveSlot[(int)GameManager.CurrentCampaign] = int.Parse(saveslot);
        DataManager.SaveToLoad = nameOfSlotZero;
        DataManager.RequestSaveFile(nameOfSlotZero, OnOpenNextSceneContinue);
        UpdateCampaignButtonText();
    }

    private void OnOpenNextSceneContinue(SaveFile data)
    {
        // A failed request leaves the menu as it is and only logs the last modified save's name.
        if (data == null)
        {
            Debug.LogError("Save data is null, can't continue save '" + DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign) + "'.", this);
            return;
        }
        DataManager.CurrentLoad = data;
        Debug.Log("CurrentLoad is + " + data.SaveData.Name);
        
        // WaitForCompletion blocks until the Addressables scene load finishes; Single mode
        // replaces the menu and the scene activates on load.
        Addressables.LoadSceneAsync(SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene,
            LoadSceneMode.Single, true, 100).WaitForCompletion();

        DataManager.Dirty = true;
        // The loaded save is marked dirty and the game is flagged as not yet started, then the
        // current campaign's banks are loaded again.
        GameManager.IsGameStarted = false;
        UpdateCampaignButtonText();
        FMODAddressableBankLoader.LoadCurrentCampaignBanks();
    }

    private IEnumerator OpenNextSceneFade()
    {
        // The menu is hidden and OneAxisInputControl input is blocked from the next frame, before
        // the world scene loads synchronously.
        DontDestroyOnLoad(this);
        Menu.gameObject.SetActive(false);
        
        yield return null;
        OneAxisInputControl.AllowInput = false;
        Addressables.LoadSceneAsync(SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene,
            LoadSceneMode.Single, true, 100).WaitForCompletion();
        yield return null;
        DataManager.Dirty = true;
        // New games always start from day 1; the flags set here run one frame after the scene
        // load.
        GameManager.DayLoadedSave = 1;
        UpdateCampaignButtonText();
        FMODAddressableBankLoader.LoadCurrentCampaignBanks();
    }

    public void OnLastInputTypeChange(BindingSourceType type)
    {
        IntroTutorialStep.LastInputType = type;
    }

    public bool AllowShowIntro()
    {
        // Any nonzero "ShowIntro" value counts as true; InitPlayerPrefs sets it to 1 on first run.
        return Convert.ToBoolean(PlayerPrefsWrapper.GetInt("ShowIntro"));
    }

    public void OpenCredits()
    {
        // Credits and Menu visibility are swapped, and ShowCredits is cleared so the credits do
        // not reopen on the next Start.
        Credits.gameObject.SetActive(true);
        Menu.gameObject.SetActive(false);
        ShowCredits = false;
    }

    public void CloseCredits()
    {
        Credits.gameObject.SetActive(false);
        Menu.gameObject.SetActive(true);
        ShowCredits = false;
    }

    private void TransitionToMainStreet()
    {
        // Does nothing unless GameManager lists a transition named "Main Street -
        // WorldTransition".
        if (Lanmevia.Singleton<GameManager>.Instance.TransitionList.ContainsKey("Main Street - WorldTransition"))
        {
            WorldTransition worldTransition =
                Lanmevia.Singleton<GameManager>.Instance.TransitionList["Main Street - WorldTransition"];
            if (worldTransition != null)
            {
                worldTransition.TransitionToPlayer(true, true, false, false, false);
            }

            // Deactivating the static mail truck first means the downward ray (up to 1000 units)
            // cannot hit the truck's own collider.
            Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.SetActive(false);

            if (Physics.Raycast(
                    Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position,
                    -Vector3.up, out RaycastHit raycastHit, 1000f))
            {
                float yScale = Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.GetComponent<BoxCollider>()
                    .bounds.size.y;
                // The truck's new y is the hit point's y plus half its BoxCollider bounds height,
                // and the vehicle is then moved to the same position.
                Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position = new Vector3(
                    Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position.x,
                    raycastHit.point.y + yScale / 2,
                    Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position.z);

                Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject.transform.position =
                    Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position;
            }

            // The vehicle stays hidden and the static truck is shown again whether or not the ray
            // hit anything.
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject.SetActive(false);
            Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.SetActive(true);
        }
    }

    private Coroutine quitGameRoutine;
    public void Quit()
    {
        // Does nothing in the editor; the stored coroutine keeps repeated Quit calls from starting
        // a second sequence.
        if (Application.isEditor) return;

        if (quitGameRoutine == null)
            quitGameRoutine = StartCoroutine(QuitGameSequence());
    }


    private IEnumerator QuitGameSequence()
    {
        if (!Application.isEditor)
        {
            // Playtest and demo builds report the end to analytics and wait two seconds; playtest
            // builds first call URLHandler.OpenURLStatic.
            if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
            {
                if (BuildManager.PLAYTEST_BUILD)
                {
                    URLHandler.OpenURLStatic();
                }
                AnalyticsManager.OnEndApplication();
                yield return new WaitForSeconds(2);
            }

            // Ends the game by killing its own process.
            Process.GetCurrentProcess().Kill();
            yield break;
        }
    }

    public static bool quitConfirmation = false;
    public GameObject PopupConfirmLoad;
    public Button PopupConfirmLoadConfirm;

    [Tooltip("Buttons on the bottom of the screen showing player which buttons do what.")]
    public GameObject LoadGameButtonsButtom;

    public EventReference EventReferenceConfirmLoad;

    public void OpenPopupConfirmLoad()
    {
        PopupConfirmLoad.SetActive(true);
        // The bottom button hints are hidden while the confirm popup is open and shown again when
        // it closes.
        LoadGameButtonsButtom.SetActive(false);
    }

    public void ClosePopupConfirmLoad()
    {
        PopupConfirmLoad.SetActive(false);
        LoadGameButtonsButtom.SetActive(true);
    }

    public void ConfirmLoadGame()
    {
        ClosePopupConfirmLoad();
        
        // Plays the confirm sound at the stored master volume, which defaults to 1 when the key is
        // missing.
        FMODExtensions.PlayOneShot(EventReferenceConfirmLoad, PlayerPrefsWrapper.GetFloat("MasterVolume", 1f), new Vector3());
        DataManager.timeStartup = Time.time;
        // Continues with the save chosen in the loading panel; an empty name falls back to the
        // campaign's last modified save.
        OpenNextSceneContinue(LoadingManager.SaveToLoad);
    }

    private void OnChangeCampaign()
    {
        // The campaign and its audio banks switch at once. The button text, Continue visibility
        // and logo wait for the next onScreenObscured, and each of those handlers removes itself
        // after running.
        SwitchSelectedCampaign();
        TransitionKit.onScreenObscured += UpdateCampaignButtonText;
        TransitionKit.onScreenObscured += ShowContinueIfAvailable;
        TransitionKit.onScreenObscured += UpdateLogo;
    }

    /// <summary>
    /// These keys act as one-time flags; only their presence is checked.
    /// </summary>
    private const string hasOpenedGameWithSegrInstalledKey = "hasOpenedGameWithSegrInstalled";

    private const string hasOpenedGameWithoutSegrInstalledKey = "hasOpenedGameWithoutSegrInstalled";
    
    private void UpdateDLCAd()
    {
        if (segrInstalled)
        {
            SegrPostcardAd.SetActive(false);
            // On the first launch with the DLC, a Classic selection is switched to
            // SeasonsGreetings, and the welcome popup shows only if the switch took effect.
            if (!PlayerPrefsWrapper.HasKey(hasOpenedGameWithSegrInstalledKey))
            {
                if (GameManager.CurrentCampaign == Campaign.Classic)
                {
                    SwitchSelectedCampaign();
                }

                // The flag is written before the check, so if the switch did nothing because the
                // campaign button is inactive, the welcome popup never appears later.
                PlayerPrefsWrapper.SetInt(hasOpenedGameWithSegrInstalledKey, 1);
                if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
                {
                    SegrWelcomePopup.SetActive(true);
                }
            }
        }
        else
        {
            SegrPostcardAd.SetActive(true);
            // Without the DLC the postcard ad always shows. The popup ad shows only on the first
            // such launch and only before a fixed UTC cutoff, and the flag is set either way.
            if (!PlayerPrefsWrapper.HasKey(hasOpenedGameWithoutSegrInstalledKey))
            {
                PlayerPrefsWrapper.SetInt(hasOpenedGameWithoutSegrInstalledKey, 1);
                if (DateTime.UtcNow < new DateTime(2024, 2, 15, 0, 0, 0, DateTimeKind.Utc))
                {
                    SegrAdPopup.SetActive(true);
                }
            }
        }
    }

    private void SwitchSelectedCampaign()
    {
        // Does nothing while the campaign button is inactive in the hierarchy, which Awake ensures
        // when the DLC is missing.
        if (!CampaignButton.gameObject.activeInHierarchy)
        {
            return;
        }
        
        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                GameManager.CurrentCampaign = Campaign.SeasonsGreetings;
                CrashReportHandler.SetUserMetadata("CurrentCampaign", "Segr");
                // The banks of the campaign being left are unloaded before the new campaign is
                // stored and its banks loaded; the default case unloads nothing.
                FMODAddressableBankLoader.UnloadClassicBanks();
                break;
            case Campaign.SeasonsGreetings:
                GameManager.CurrentCampaign = Campaign.Classic;
                CrashReportHandler.SetUserMetadata("CurrentCampaign", "Classic");
                FMODAddressableBankLoader.UnloadSegrBanks();
                break;
            default:
                GameManager.CurrentCampaign = Campaign.Classic;
                CrashReportHandler.SetUserMetadata("CurrentCampaign", "Classic");
                break;
        }

        StoredSelectedCampaign = GameManager.CurrentCampaign;
        FMODAddressableBankLoader.LoadCurrentCampaignBanks();
    }

    private void UpdateLogo()
    {
        // Removes itself like the other onScreenObscured handlers. Any campaign other than
        // SeasonsGreetings shows the classic logo, and unused assets are unloaded afterwards.
        TransitionKit.onScreenObscured -= UpdateLogo;
        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                classicLogo.SetActive(true);
                segrLogo.SetActive(false);
                break;
            case Campaign.SeasonsGreetings:
                classicLogo.SetActive(false);
                segrLogo.SetActive(true);
                break;
            default:
                classicLogo.SetActive(true);
                segrLogo.SetActive(false);
                break;
        }
        Resources.UnloadUnusedAssets();
    }

    public void Unload()
    {
        // Unloads unused assets and then forces a full garbage collection.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}

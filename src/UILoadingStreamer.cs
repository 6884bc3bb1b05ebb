/*
 * Runs the loading screen. Each enable starts a coroutine that additively loads the current
 * campaign's additional addressable scenes, tells every streamer to show the loading screen, and
 * then initializes the streamers in turn, keeping those that still have scenes to load. Each
 * frame, Update spins the wheel, eases the progress bar toward the PersistentLoadingManager
 * progress and checks whether every kept streamer reports initialized. Once they all do and the
 * bar is full, a single hide routine fires onDone, waits WaitTime, fires onHide and deactivates
 * the object. The static Instance points at the live component, and OnDestroy releases the scene
 * handles it stored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UILoadingStreamer : MonoBehaviour
{
    #region "Events"
    [HideInInspector]
    public delegate void OnLoadingDelegate();
    /// <summary>
    /// Static, so handlers are shared by every instance; InvokeOnDone calls them once and then
    /// clears the field, so handlers must subscribe again for the next load.
    /// </summary>
    [HideInInspector]
    public static OnLoadingDelegate onDone;
    /// <summary>
    /// Called by TurnOff every time the screen hides; unlike onDone, nothing here clears it.
    /// </summary>
    [HideInInspector]
    public static OnLoadingDelegate onHide;
    #endregion
    
    #region Static vars
    /// <summary>
    /// Set in both Awake and OnEnable and cleared in OnDestroy.
    /// </summary>
    public static UILoadingStreamer Instance;
    public AddressableSceneList AddressableSceneList;
    /// <summary>
    /// Counts finished additional scenes for AdditionalLoadProgress; it is reset to 0 when
    /// LoadAdditionalScenes starts and set to the full count when it ends, so skipped scenes don't
    /// keep progress below 1.
    /// </summary>
    public int AdditionalScenesLoaded = 0;
    /// <summary>
    /// Set true once GetLoadingStreamers has initialized every streamer; nothing here sets it back
    /// to false.
    /// </summary>
    public static bool LoadedInitialScenes = false;
    #endregion
    
    [Tooltip("Time in seconds that you give your loading screen to get data from whole streamers about scene that they must load before loading screen will be switched off.")] [Space]
    public static float WaitTime = 2f;

    [Header("Quick loading is enabled, some streamers will not contribute to the loading progress")]
    [Tooltip("List of streamers objects that should affect loading screen. Automatically populated by streamers when enabled")]
    public List<Streamer> Streamers = new List<Streamer>();
    
    /// <summary>
    /// The part of Streamers that reported scenes to load; GetLoadingStreamers fills it and Update
    /// polls it to decide when loading is done.
    /// </summary>
    public List<Streamer> LoadingStreamers = new List<Streamer>();
    
    /// <summary>
    /// Rebuilt every frame in Update as the AND of the loading streamers' initialized flags; with
    /// no loading streamers it stays true.
    /// </summary>
    public bool Initialized = true;
    public float maxWait = 5f;
    public float minSceneLoad = .75f;
    
    [SerializeField]
    public List<AddressableSceneIdentifier> AdditionalScenes => AddressableSceneList.AdditionalScenesCollection.Find(x=>x.campaign == GameManager.CurrentCampaign).AdditionalScenes;
    
    /// <summary>
    /// Handles of scenes this component loaded or reused, released in OnDestroy; scenes that were
    /// already loaded when found are not added.
    /// </summary>
    List<AsyncOperationHandle<SceneInstance>> sceneHandles = new List<AsyncOperationHandle<SceneInstance>>();

    [Header("UI Elements")]
    public Image progressImg;
    public TextMeshProUGUI loadingText;
    public Image loadingImage;
    public Image loadingWheel;
    Vector3 wheelEuler;
    
    const float FILL_SPEED = 1.5f;

    const float WHEEL_ROTATION_DEGREES = 45f;
    
    const float LOADING_DONE_RATIO = 1f;
    
    Coroutine loadingRoutine;
    Coroutine disableRoutine;
    /// <summary>
    /// Lerp factor that only grows while the bar catches up; once it passes 1, the bar jumps
    /// straight to the reported progress.
    /// </summary>
    float fillRatio;
    
    [Header("Loading Screen Feel")]
    [Tooltip("Loading image is randomly selected from these sprites")][FormerlySerializedAs("loadingImages")][SerializeField]
    Sprite[] loadingImagesClassic;
    
    [Tooltip("Loading image is randomly selected from these sprites")][SerializeField]
    Sprite[] loadingImagesSegr;

    Sprite[] loadingImages
    {
        get
        {
            switch (GameManager.CurrentCampaign)
            {
                // A campaign without its own array falls back to the classic sprites.
                default:
                case Campaign.Classic:
                    return loadingImagesClassic;
                case Campaign.SeasonsGreetings:
                    return loadingImagesSegr;
            }
        }
    }
    
    [Tooltip("A text is randomly selected when loading")]
    public string[] loadingTexts;

    public bool IsShowing => gameObject != null && gameObject.activeSelf;

    public bool Showing => gameObject != null && gameObject.activeSelf;

    /// <summary>
    /// Example: 3 of 4 scenes loaded gives 0.75; a null or empty list gives 0 instead of dividing
    /// by zero.
    /// </summary>
    public float AdditionalLoadProgress => AdditionalScenes == null || AdditionalScenes.Count == 0 ? 0f : (float)AdditionalScenesLoaded / AdditionalScenes.Count;
    
    float timeSpentWaiting;

    void Awake()
    {
        Instance = this;
        wheelEuler = Vector3.zero;
        progressImg.fillAmount = 0f;
        Sprite chosenImage = FakeLoadingImage.ChosenBackgroundImage;
        // A preselected background is used when set; otherwise Random.Range with int bounds
        // excludes the upper bound and picks index 0 to Length-1, so both this array and
        // loadingTexts must be non-empty.
        loadingImage.sprite = chosenImage ? chosenImage : loadingImages[Random.Range(0, loadingImages.Length)];
        loadingText.text = loadingTexts[Random.Range(0, loadingTexts.Length)];
    }

    void OnEnable()
    {
        Instance = this;
        // Runs on every enable, so each Show starts a new pass over the additional scenes.
        StartCoroutine(LoadAdditionalScenes());
    }
    
    void Update()
    {
        RotateLoadingGraphic();
        // Reset to true so the loop below can AND in each streamer's flag for this frame.
        Initialized = true;

        float newRatio = SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress;
        // The bar only moves forward; a lower reported progress leaves it where it is. Example:
        // with deltaTime 0.02, fillRatio grows by 0.03 per frame, so the first step from 0 toward
        // 0.5 gives 0.015.
        if (newRatio >= progressImg.fillAmount)
        {
            fillRatio += Time.deltaTime * FILL_SPEED;
            progressImg.fillAmount = Mathf.Lerp(progressImg.fillAmount, newRatio, fillRatio);
        }
        foreach (Streamer streamer in LoadingStreamers)
        {
            // Streamers that GetLoadingStreamers switched off are switched back on here.
            if (!streamer.streamerActive)
            {
                streamer.streamerActive = true;
            }
            Initialized &= streamer.initialized;
        }

        // While the bar sits full, time is counted toward maxWait and hiding starts once it is
        // exceeded.
        if (Initialized)
            if (progressImg.fillAmount >= LOADING_DONE_RATIO && progressImg.gameObject.activeInHierarchy)
            {
                if (timeSpentWaiting < maxWait)
                    timeSpentWaiting += Time.deltaTime;
                else
                    StartDisableRoutine();
            }
        // Starts hiding as soon as every loading streamer is initialized and the bar is full;
        // StartDisableRoutine ignores repeat calls while a hide is running.
        if (Initialized)
            if (progressImg.fillAmount >= LOADING_DONE_RATIO)
            {
                StartDisableRoutine();
            }
    }

    void StartDisableRoutine()
    {
        timeSpentWaiting = 0;
        if (disableRoutine == null)
        {
            // onDone fires before the hide delay, and only when a new hide actually begins.
            InvokeOnDone();
            disableRoutine = StartCoroutine(TurnOff());
        }
    }

    void InvokeOnDone()
    {
        if (onDone != null)
        {
            onDone();
            onDone = null;
        }
    }

    void RotateLoadingGraphic()
    {
        // Lowers the z angle by 45 degrees per second, scaled by frame time.
        wheelEuler -= Vector3.forward * WHEEL_ROTATION_DEGREES * Time.deltaTime;
        loadingWheel.rectTransform.rotation = Quaternion.Euler(wheelEuler);
    }

    public IEnumerator TurnOff()
    {
        // An infinite WaitTime is replaced with 2 seconds before waiting.
        if (WaitTime == float.PositiveInfinity)
        {
            WaitTime = 2f;
        }

        yield return Yielders.Get(WaitTime);
        GameManager.IsGameStarted = true;
        if (onHide != null)
        {
            onHide();
        }

        // In endless mode the object stays active for one more frame before it hides.
        if (GameManager.EndlessMode)
        {
            yield return null;
        }

        gameObject.SetActive(false);
        // Clearing the handle lets a later load start a new hide.
        disableRoutine = null;
        
        // Vehicle camera control is turned back on only if the player is in a vehicle when the
        // screen hides.
        if (PlayerManager.Instance.IsInVehicle)
        {
            GameManager.Instance.VehicleCameraController.enabled = true;
        }
    }

    IEnumerator GetLoadingStreamers()
    {
        // Rebuilt from scratch on each pass; each streamer's Initialize finishes before the next
        // one starts.
        LoadingStreamers.Clear();
        foreach (Streamer streamer in Streamers)
        {
            yield return streamer.Initialize();
            if (streamer.scenesToLoad.Count > 0)
            {
                // Streamers with pending scenes are switched off here and back on by Update; each
                // is listed only once.
                if (streamer.streamerActive)
                    streamer.streamerActive = false;
                if (!LoadingStreamers.Contains(streamer))
                    LoadingStreamers.Add(streamer);
            }
        }

        LoadedInitialScenes = true;
    }

    IEnumerator LoadAdditionalScenes()
    {
        AdditionalScenesLoaded = 0;
        string campaignLabel = GameManager.GetCampaignLabel();
        
        // Waits one frame before reading AdditionalScenes.
        yield return null;

        for (int i = 0; i < AdditionalScenes.Count; i++)
        {
            string nameWithoutSuffix = AdditionalScenes[i].sceneName;
            // Example: a name with no underscore is always loaded, while "Town_A" is loaded only
            // when the campaign label is "A"; a skipped scene does not raise the counter.
            string[] arr = nameWithoutSuffix.Split(new char[] { '_' });
            if (arr.Length > 1 && arr.Last() != campaignLabel)
            {
                continue;
            }
            // Scenes that are already open count as loaded but are not stored in sceneHandles, so
            // OnDestroy does not release them.
            if (SceneManager.GetSceneByName(AdditionalScenes[i].sceneName).isLoaded)
            {
                AdditionalScenesLoaded++;
                yield return null;
                continue;
            }
            Application.backgroundLoadingPriority = ThreadPriority.High;
            AsyncOperationHandle<SceneInstance> op;
            
            // A missing asset is logged and skipped, and it does not count toward progress until
            // the final count.
            if (AdditionalScenes[i].sceneAsset == null)
            {
                Debug.LogError("Scene missing sceneAsset.", this.gameObject);
                continue;
            }
            
            // Reuses an existing valid handle, converted to a typed scene handle, instead of
            // loading the same asset a second time.
            if (AdditionalScenes[i].sceneAsset.OperationHandle.IsValid())
            {
                op = AdditionalScenes[i].sceneAsset.OperationHandle.Convert<SceneInstance>();
            }
            else
            {
                // Loads additively with activation on load turned off and a priority of 100;
                // activation happens below.
                op = AdditionalScenes[i].sceneAsset.LoadSceneAsync(LoadSceneMode.Additive, false, 100);
            }
            yield return new WaitUntil(() => op.IsDone);
            var operation = op.Result.ActivateAsync();
            // A null activation operation is treated as finished.
            yield return new WaitUntil(() => operation == null ||operation.isDone);
            if (operation != null)
                operation.allowSceneActivation = true;
            while (operation != null && !operation.isDone)
            {
                yield return null;
            }
            sceneHandles.Add(op);
            AdditionalScenesLoaded++;
        }
        AdditionalScenesLoaded = AdditionalScenes.Count;
        // Every streamer is told to show the loading screen before GetLoadingStreamers collects
        // them.
        foreach (Streamer streamer in Streamers)
        {
            streamer.showLoadingScreen = true;
        }
        // Started as a separate coroutine, so this one ends without waiting for the streamers to
        // initialize.
        StartCoroutine(GetLoadingStreamers());
    }

    void OnDestroy()
    {
        try
        {
            // Exceptions here and in each unload below are swallowed, so one failure does not stop
            // the rest of the cleanup.
            SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene.UnLoadScene();
        }
        catch (System.Exception)
        {
        }

        foreach (var sceneHandle in sceneHandles)
        {
            try
            {
                Addressables.UnloadSceneAsync(sceneHandle);
            }
            catch (System.Exception)
            {
            }
        }
        Instance = null;
    }

    public void Show()
    {
        // Reset before activation, so OnEnable and Update start the bar from empty.
        progressImg.fillAmount = 0f;
        gameObject.SetActive(true);
    }
}

/*
 * Keeps one loader object alive across scene loads that builds a list of save-file metadata and
 * reports scene-loading progress. Startup is deferred until platform storage is prepared. While
 * DataManager is marked dirty, Update starts a coroutine that reads cached metadata one file per
 * frame, keeps saves at or above the minimum supported version and sorts them. Otherwise it
 * recomputes SceneLoadingProgress from the UILoadingStreamer streamers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanmevia;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class PersistentLoadingManager : SimpleSingleton<PersistentLoadingManager>
{
    [HideInInspector]
    public List<SaveData> SaveFiles = new List<SaveData>();

    /// <summary>
    /// Weight of AdditionalLoadProgress in the combined progress; the streamer average gets the
    /// remaining 1 minus this value.
    /// </summary>
    public float AdditionalSceneProgressSplit = 0.05f;
    
    Coroutine LoadRoutine = null;

    string[] names;
    float progress;
    int streamerCount;
    
    public AssetReference MainMenuScene;
    public AssetReference LoadingWorldMainScene;

    public float SceneLoadingProgress;

    /// <summary>
    /// Static, so its value lasts across scenes and instances; Awake resets it only the first time
    /// it runs with storage prepared.
    /// </summary>
    public static bool HasShownPopup = false;

    public void SetPopupEnabled()
    {
        HasShownPopup = true;
    }

    private static bool applicationStart = false;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // When storage is not ready, LateAwake waits and then calls Awake again, so everything
        // below runs only once storage is prepared.
        if (!PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Storage.IsPrepared)
        {
            StartCoroutine(LateAwake());
            return;
        }

        if (!applicationStart)
        {
            PersistentLoadingManager.HasShownPopup = false;
            applicationStart = true;
        }

        DataManager.RefreshCachedSaves();
        DataManager.basePath = Application.persistentDataPath + "/lake/";
    }

    IEnumerator LateAwake()
    {
        yield return new WaitUntil(() => PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Storage.IsPrepared);

        Awake();
    }

    void OnEnable()
    {
        GameManager.OnQuitToMenu += OnQuitToMenu;
    }

    void OnDisable()
    {
        GameManager.OnQuitToMenu -= OnQuitToMenu;
    }

    void OnQuitToMenu()
    {
        Extensions.ResetDontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (DataManager.Dirty)
        {
            // If a reload is already running, Dirty stays set, and a new reload starts on a later
            // frame once LoadRoutine is cleared.
            if (LoadRoutine == null)
            {
                LoadRoutine = StartCoroutine(LoadSaveFilesDelayed());
                DataManager.Dirty = false;
            }
        }
        else
        {
            if (UILoadingStreamer.Instance != null && UILoadingStreamer.Instance.Initialized && UILoadingStreamer.Instance.LoadingStreamers != null)
            {
                SceneLoadingProgress = GetSceneLoadingProgress();
            }
        }
    }

    private float GetSceneLoadingProgress()
    {
        progress = 0;

        streamerCount = UILoadingStreamer.Instance.Streamers.Count;

        // With no streamers, only the weighted extra progress counts, so the result tops out at
        // the split value (0.05 by default).
        if (streamerCount == 0)
        {
            return UILoadingStreamer.Instance.AdditionalLoadProgress * AdditionalSceneProgressSplit;
        }

        for (int i = 0; i < streamerCount; i++)
        {
            progress += UILoadingStreamer.Instance.Streamers[i].GetLoadingProgress();
        }

        // Example with split 0.05, AdditionalLoadProgress 1 and two streamers at 0.4 and 0.6:
        // 1×0.05 + 0.5×0.95 = 0.525.
        return Mathf.Clamp01(UILoadingStreamer.Instance.AdditionalLoadProgress * AdditionalSceneProgressSplit + (progress / streamerCount) * (1 - AdditionalSceneProgressSplit));
    }

    public void LoadSaveFiles()
    {
        if (LoadRoutine == null)
        {
            StartCoroutine(LoadSaveFilesDelayed());
        }
    }
    
    public void LoadSaveFilesImmediate()
    {
        names = DataManager.GetSortedFileNames().Reverse().ToArray();

        SaveFiles.Clear();

        for (int i = 0; i < names.Length; i++)
        {
            SaveData temp = DataManager.LoadMetaDataFromCache(names[i]);

            if (SaveFiles != null && temp != null && !(SaveFiles.Contains(temp)))
            {
                // Commas become dots so that "1,2" parses as 1.2 under the invariant culture;
                // double.Parse throws on a null or non-numeric version here.
                if (double.Parse(temp.SaveSystemVersion.Replace(',', '.'), CultureInfo.InvariantCulture) >= DataManager.minSupportedVersion)
                {
                    SaveFiles.Add(temp);
                }
            }
        }

        UpdateVersion();

        // Saves are ordered by slot ascending, then newest Timestamp, then newest
        // RealWorldTimestamp.
        SaveFiles = SaveFiles.Distinct().OrderBy(x => x.SaveSlot).ThenByDescending(x => x.Timestamp).ThenByDescending(y => y.RealWorldTimestamp).ToList();
    }

    private void UpdateVersion()
    {
        // Uses the same version rule as the loaders, so a null version string throws here as well.
        List<SaveData> toRemove = SaveFiles.FindAll(x => double.Parse(x.SaveSystemVersion.Replace(',', '.'), CultureInfo.InvariantCulture) < DataManager.minSupportedVersion);

        for (int i = 0; i < toRemove.Count; i++)
        {
            SaveFiles.Remove(toRemove[i]);
        }
    }



    SaveData tempCachedSave;
    IEnumerator LoadSaveFilesDelayed()
    {
        DataManager.RefreshCachedSaves(); // ensure we are using the most recent saves

        // ensure we do not load while preloading so there is no race conditions
        yield return new WaitUntil(() => !DataManager.preloadingSaves);

        names = DataManager.GetSortedFileNames().Reverse().ToArray();

        SaveFiles.Clear();

        for (int i = 0; i < names.Length; i++)
        {
            tempCachedSave = DataManager.LoadMetaDataFromCache(names[i]);

            if (tempCachedSave != null)
            {
                // TryParse skips a save whose version is null or unparseable instead of throwing.
                if (tempCachedSave.SaveSystemVersion != null && double.TryParse(tempCachedSave.SaveSystemVersion.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double cachedVersion) && cachedVersion >= DataManager.minSupportedVersion)
                {
                    SaveFiles.Add(tempCachedSave);
                }
            }
            // Yielding after each file spreads the cache reads over frames, one file per frame.
            yield return null;
        }

        SortSaves();

        // Clearing the handle lets Update start the next reload when Dirty is set again.
        LoadRoutine = null;
    }

    private void SortSaves()
    {
        UpdateVersion();

        SaveFiles = SaveFiles.Distinct().OrderBy(x => x.SaveSlot).ThenByDescending(x => x.Timestamp).ThenByDescending(y => y.RealWorldTimestamp).ToList();
    }
}

/*
 * Stores and reads the game's saves, photos and a small global record on the device, through the
 * active platform storage. A save is a pair of JSON files plus an optional .png screenshot. The
 * "-meta" file holds SaveData and the "-data" file holds GameData, each as plain .txt or
 * compressed .lake. The number before the first dash of a file name is read as its slot. Reads
 * answer through callbacks: RequestSaveFile reads the meta and then the data, and
 * RefreshCachedSaves sends one such request per meta file and raises OnPreloadedSaves once all
 * have answered. SaveData picks the slot and play time, and WriteSaveToDisk writes the files and
 * records the last played slot in global.lake.
 */
using Lanmevia;
using PlatformFunc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Static holder of save state; every member is static, so all callers share one current save, one
/// cache and one set of scratch paths.
/// </summary>
public class DataManager
{
    /// <summary>
    /// Suffix of the file that holds GameData; ValidatePath strips it to get the bare save name.
    /// </summary>
    private const string NAME_DATA = "-data";
    /// <summary>
    /// Suffix of the file that holds SaveData; meta files are the ones listed, cached and sorted as
    /// saves.
    /// </summary>
    private const string NAME_META = "-meta";
    public const int MAX_SAVE_SLOTS = 3;

    /// <summary>
    /// Copied into SaveData.IsAutosave by WriteSaveToDisk, so it must be set before that call.
    /// </summary>
    public static bool saveIsAutosave = false;
    public static string saveFilePath
    {
        get
        {
            return Application.persistentDataPath + "/lake/saves/";
        }
    }
    public static string photographFilePath
    {
        get
        {
            return Application.persistentDataPath + "/lake/photos/";
        }
    }


    /// <summary>
    /// Saves whose SaveSystemVersion parses below this value are left out of cachedSaves by
    /// RefreshCachedSaves.
    /// </summary>
    public static readonly double minSupportedVersion = 0.1;
    public static readonly double currentVersion = 0.2;
    private static readonly bool debug = false;
    /// <summary>
    /// The save being built for writing; SaveData replaces its SaveData, and WriteSaveToDisk
    /// serialises it.
    /// </summary>
    public static SaveFile CurrentSave = new SaveFile();
    /// <summary>
    /// The save that was loaded; its GameVersion being non-empty is what tells SaveData that play
    /// time should be carried on from it.
    /// </summary>
    public static SaveFile CurrentLoad = new SaveFile();

    /// <summary>
    /// Filled by RefreshCachedSaves and searched by LoadMetaDataFromCache; it keeps the order in
    /// which the loads answered.
    /// </summary>
    public static List<SaveFile> cachedSaves = new List<SaveFile>();
    /// <summary>
    /// File names matching cachedSaves; GetFileNames returns these instead of listing the folder
    /// whenever there is at least one.
    /// </summary>
    private static List<string> cachedFilenames = new List<string>();

    public static string basePath = "";

    public static readonly string fileExtensionText = ".txt";
    public static readonly string fileExtensionCompressed = ".lake";
    public static readonly string fileExtensionSprite = ".png";

    /// <summary>
    /// The current active save that was loaded by the user (via newgame or selection from main menu)
    /// </summary>
    public static string SaveToLoad = string.Empty;

    /// <summary>
    /// Set to true after each WriteSaveToDisk.
    /// </summary>
    public static bool Dirty = false;

    /// <summary>
    /// Current slot per campaign, indexed by the campaign's int value; 0 means no slot is assigned
    /// yet, so SaveData allocates one.
    /// </summary>
    public static int[] SaveSlot { get; set; } = new int[2];
    /// <summary>
    /// Cached highest slot number per campaign, rebuilt by GetAmountOfSlots when it is 0 or smaller
    /// than the current slot.
    /// </summary>
    private static int[] AmountSaveSlots = new int[2];

    public static byte[] PSglobalData = null;
    public static string PSmetaData = "";
    public static string PSsaveData = "";
    public static byte[] PSphotoData = null;

    /// <summary>
    /// Sprites keyed by save name or photo name; entries are added and never removed.
    /// </summary>
    private static Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    /// <summary>
    /// Scratch paths shared by the request methods; each request overwrites them, so callbacks must
    /// not read them later.
    /// </summary>
    private static string pathData = string.Empty;
    private static string pathMeta = string.Empty;
    private static string pathSprite = string.Empty;
    private static bool isPlainText;

    #region DataSaveLoad

    /// <summary>
    /// True once no preload is running and the platform storage reports it is prepared.
    /// </summary>
    public static bool savesReady
    {
        get
        {
            return !preloadingSaves && PlatformFunctionality.Instance.ActivePlatform.Storage.IsPrepared;
        }
    }

    /// <summary>
    /// Rebuilds cachedSaves and cachedFilenames from the save folder and raises OnPreloadedSaves
    /// once, then clears its subscribers. It does nothing in endless mode.
    /// </summary>
    public static void RefreshCachedSaves()
    {
        if (GameManager.EndlessMode)
        {
            return;
        }

        if (!Directory.Exists(DataManager.saveFilePath))
        {
            Directory.CreateDirectory(DataManager.saveFilePath);
            Debug.Log("Created folder: " + DataManager.saveFilePath);
        }

        // Stays true until every pending request has answered, which keeps savesReady false in the
        // meantime.
        preloadingSaves = true;

        PlatformFunctionality.Instance.ActivePlatform.Storage.GetFileNamesInFolder(DataManager.saveFilePath, new Action<string[]>((names) =>
        {
            cachedSaves.Clear();
            cachedFilenames.Clear();
            // An empty folder ends the preload at once, because no load will answer to do it.
            if (names == null || names.Length < 1)
            {
                preloadingSaves = false;
                OnPreloadedSaves?.Invoke();
                OnPreloadedSaves = null;
                return;
            }

            // Records whether any meta file was found; if none was, the signal below is sent,
            // because the per-file callbacks never run.
            bool gonnaBeTrueTrust = false;

            int nSaveFilesToLoad = 0;
            for (int i = 0; i < names.Length; i++)
            {
                // Only meta files start a load, since RequestSaveFile derives the data path from
                // the same name.
                if (!names[i].EndsWith(".vdf") && names[i].Contains(NAME_META))
                {
                    gonnaBeTrueTrust = true;
                    nSaveFilesToLoad++;
                    // A for loop's variable is shared across iterations, so this copy keeps the
                    // callback on its own file name.
                    int indexOfHopefullyNoAccessedModifiedClosure = i;

                    DataManager.RequestSaveFile(names[i], (saveFile) => {
                        // Each answer counts down, whether or not it is kept; the signal fires
                        // when the count reaches zero.
                        nSaveFilesToLoad--;
                        // The version may have been written with a comma as the decimal mark, so
                        // it is normalised before the invariant parse. Saves that failed to load or
                        // are older than minSupportedVersion, or have a malformed version, are left
                        // out of the cache; their answers still count towards the total.
                        if (saveFile != null && saveFile.SaveData.SaveSystemVersion != null && Double.TryParse(saveFile.SaveData.SaveSystemVersion.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double version) && version >= minSupportedVersion)
                        {
                            cachedSaves.Add(saveFile);
                            cachedFilenames.Add(names[indexOfHopefullyNoAccessedModifiedClosure]);
                        }

                        if (nSaveFilesToLoad <= 0)
                        {
                            preloadingSaves = false;
                            OnPreloadedSaves?.Invoke();
                            // Subscribers are dropped after one call, so each preload needs fresh
                            // subscriptions.
                            OnPreloadedSaves = null;
                        }
                    });
                }
            }


            if (!gonnaBeTrueTrust)
            {
                preloadingSaves = false;
                OnPreloadedSaves?.Invoke();
                OnPreloadedSaves = null;
            }
        }));
    }

    public static event PreloadedSavesEvent OnPreloadedSaves;

    public delegate void PreloadedSavesEvent();
    public static bool preloadingSaves = false;

    /// <summary>
    /// Prepares CurrentSave for writing: it picks the slot, stamps date, version and game time, and
    /// works out play time. In normal mode it then asks GameManager for a screenshot. In endless
    /// mode it deletes the campaign's slot-0 saves and writes at once, without a screenshot.
    /// </summary>
    public static void SaveData()
    {
        if (SaveSlot[(int)GameManager.CurrentCampaign] == 0)
        {
            // New slot is allocated, uses up next freeslot
            int slot = GetAmountOfSlots(GameManager.CurrentCampaign) + 1;
            if (slot <= 0)
            {
                slot = 1;
            }
            if (slot > 3)
            {
                slot = 3;
            }
            SaveSlot[(int)GameManager.CurrentCampaign] = slot;
        }

        DateTime currentDate = DateTime.Now;
        currentDate = currentDate.ToLocalTime();
        // The invariant culture keeps the date text the same in every locale.
        string date = currentDate.ToString(CultureInfo.InvariantCulture);

        int currentSaveSlot = SaveSlot[(int)GameManager.CurrentCampaign];
        if (GameManager.EndlessMode)
        {
            // Endless saves always go to slot 0, which GetLastModifiedFileName skips and
            // SaveData's own deletion targets.
            currentSaveSlot = 0;
        }
        // A new SaveData replaces the old one, so every field set after this line must be set
        // again on each save.
        CurrentSave.SaveData = new SaveData(CurrentSave.SaveData.UnixTimeNow().ToString(), currentSaveSlot, date);
        CurrentSave.SaveData.GameVersion = Application.version;
        CurrentSave.SaveData.Time = TimeManager.Instance.Timer.GameTime;

        if (!GameManager.EndlessMode)
        {
            if (!string.IsNullOrEmpty(CurrentLoad.SaveData.GameVersion))
            {
                // A PlayTime of -1 marks it as unknown, so it is read from global.lake first.
                if (CurrentLoad.SaveData.PlayTime == -1L)
                {
                    string filepath = Application.persistentDataPath + "/lake/global.lake";
                    string[] values = null;
                    RequestGlobalData(filepath, (data) =>
                    {
                        values = data.Split(";");
                        if (values != null)
                        {
                            float num = 0.0f;
                            // Play time sits at slot + campaign * 4, after the campaign's last
                            // played slot field. Slot 2 of campaign 1 reads index 6.
                            int playTimeIndex = SaveSlot[(int)GameManager.CurrentCampaign] + (int)GameManager.CurrentCampaign * 4;
                            // "-" marks an empty play time, which counts as 0.
                            if (values[playTimeIndex] != "-")
                            {
                                num = Convert.ToSingle(values[playTimeIndex]);
                            }
                            CurrentLoad.SaveData.PlayTime = (long)num;
                            CurrentSave.SaveData.PlayTime = (long)num + (long)(Time.time - timeStartup);
                        }
                    });
                }
                // The loaded play time plus the seconds since timeStartup. Loaded 500 with 120
                // seconds played gives 620; the value used depends on whether the request above
                // has answered yet.
                CurrentSave.SaveData.PlayTime = CurrentLoad.SaveData.PlayTime + (long)(Time.time - timeStartup);
            }
            else
            {
                // A fresh game counts only the seconds since timeStartup.
                CurrentSave.SaveData.PlayTime = (long)(Time.time - timeStartup);
            }
        }

        if (!GameManager.EndlessMode)
        {
            GameManager.Instance.TakeScreenshot(true);

        }
        else
        {
            GameManager.Instance.SkipScreenshot();
            // Keeps one endless save per campaign: the earlier slot-0 meta, data and image files
            // are removed before writing.
            var saveData = GetSortedFileNamesFiltered(GameManager.CurrentCampaign, 0);
            foreach (string data in saveData)
            {
                DeleteSave(data);
            }
            WriteSaveToDisk(null);
        }
        // After saving, reset current chosen slot to the latest one saved.
        UILoadingManager.CurrentSlot[(int)GameManager.CurrentCampaign] = SaveSlot[(int)GameManager.CurrentCampaign] - 1;

    }

    /// <summary>
    /// Time.time at which the current play session's count starts; play time is measured from it.
    /// </summary>
    public static float timeStartup;

    /// <summary>
    /// Creates the parent folder of a file path when it is missing, and returns whether it had to
    /// create it.
    /// </summary>
    private static bool CreateDirectory(string tempPath)
    {
        if (!Directory.Exists(Path.GetDirectoryName(tempPath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Updates the global.lake file with the id (slot) of the lastly played file.
    /// </summary>
    /// <param name="slot"></param>
    public static void UpdateLastPlayedSlot(Campaign campaign, int slot)
    {
        string filepath = Application.persistentDataPath + "/lake/global.lake";
        string[] values = null;
        RequestGlobalData(filepath, (data) =>
        {
            values = data.Split(";");
            // The last played slot of each campaign is stored at position campaign * 4.
            if (values != null)
            {
                values[(int)campaign * 4] = slot.ToString();
            }

            string contents = String.Join(";", values);
            WriteGlobalData(filepath, contents);
        });
    }

    /// <summary>
    /// Serialises CurrentSave to a -meta and a -data file and an optional .png, then records the
    /// slot as last played and tells GameManager the save is complete. With
    /// DeveloperMenuTools.IsEnabled the JSON is UTF-8 encoded and compressed into .lake files;
    /// otherwise it is written as .txt.
    /// </summary>
    public static void WriteSaveToDisk(byte[] screenshot)
    {
        CurrentSave.SaveData.Campaign = GameManager.CurrentCampaign;
        CurrentSave.SaveData.IsAutosave = saveIsAutosave;

        if (PlayerManager.HasInstance)
        {
            // The save location is recorded only when a player exists.
            CurrentSave.SaveData.SaveLocation = PlayerManager.Instance.LastStreet.Description();
        }

        string metaDataPath = saveFilePath + CurrentSave.SaveData.Name + NAME_META + (DeveloperMenuTools.IsEnabled ? fileExtensionCompressed : fileExtensionText);
        string saveDataPath = saveFilePath + CurrentSave.SaveData.Name + NAME_DATA + (DeveloperMenuTools.IsEnabled ? fileExtensionCompressed : fileExtensionText);
        // The screenshot is stored raw as .png next to the save, under the save's name.
        string screenShotDataPath = saveFilePath + CurrentSave.SaveData.Name + fileExtensionSprite;

        CreateDirectory(saveDataPath);
        CreateDirectory(metaDataPath);

        if (DeveloperMenuTools.IsEnabled)
        {
            if (screenshot != null)
            {
                WriteBytes(screenShotDataPath, screenshot);
            }
            WriteBytes(metaDataPath, CompressionHelper.CompressBytes(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(CurrentSave.SaveData, prettyPrint: true))));
            WriteBytes(saveDataPath, CompressionHelper.CompressBytes(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(CurrentSave.GameData, prettyPrint: true))));
        }
        else
        {
            if (screenshot != null)
            {
                WriteBytes(screenShotDataPath, screenshot);
            }
            WriteText(metaDataPath, JsonUtility.ToJson(CurrentSave.SaveData, prettyPrint: true));
            WriteText(saveDataPath, JsonUtility.ToJson(CurrentSave.GameData, prettyPrint: true));
        }

        UpdateLastPlayedSlot(CurrentSave.SaveData.Campaign, SaveSlot[(int)GameManager.CurrentCampaign]);

        GameManager.Instance.SaveGameComplete();
        Dirty = true;
    }

    /// <summary>
    /// Writes a photo as slot-roll-photo.png in the photo folder. Slot 1, roll 2, photo 3 gives
    /// "1-2-3.png".
    /// </summary>
    public static void WritePhotoToDisk(byte[] screenshot, int currentRoll, int currentPhoto)
    {
        string screenShotDataPath;
        // Before anything is saved in this session the timestamp is empty, so the loaded save's
        // slot is used instead.
        if (string.IsNullOrEmpty(CurrentSave.SaveData.Timestamp))
        {
            screenShotDataPath = photographFilePath + CurrentLoad.SaveData.SaveSlot.ToString() + "-" + currentRoll.ToString() + "-" + currentPhoto.ToString() + fileExtensionSprite;
        }
        else
        {
            screenShotDataPath = photographFilePath + CurrentSave.SaveData.SaveSlot.ToString() + "-" + currentRoll.ToString() + "-" + currentPhoto.ToString() + fileExtensionSprite;
        }

        CreateDirectory(screenShotDataPath);

        WriteBytes(screenShotDataPath, screenshot);
    }

    /// <summary>
    /// global.lake is always stored compressed, whatever the developer flag is.
    /// </summary>
    public static void WriteGlobalData(string path, string contents)
    {
        WriteBytes(path, CompressionHelper.CompressBytes(System.Text.Encoding.UTF8.GetBytes(contents)));
    }

    private static void WriteText(string path, string text)
    {
        try
        {
            if (DeveloperMenuTools.IsEnabled)
            {
                File.WriteAllText(path, text);
            }
            else
            {
                // Platform writes answer later; OnWrittenFile only logs a failure, and nothing is
                // retried.
                PlatformFunctionality.Instance.ActivePlatform.Storage.WriteFile(path, text, new Action<bool>((success) => {
                    OnWrittenFile(success, path);
                }));
            }
            PlatformFunctionality.Instance.ActivePlatform.Storage.WriteFile(path, text, new Action<bool>((success) => {
                OnWrittenFile(success, path);
            }));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Failed To PlayerInfo Data to: " + path.Replace("/", "\\"));
            UnityEngine.Debug.LogWarning("Error: " + e.Message);
        }
    }

    /// <summary>
    /// Sends bytes to the platform storage. A thrown error is logged and dropped, so callers get no
    /// signal of failure.
    /// </summary>
    private static void WriteBytes(string path, byte[] bytes)
    {
        try
        {
            PlatformFunctionality.Instance.ActivePlatform.Storage.WriteFile(path, bytes, new Action<bool>((success) => { 
                OnWrittenFile(success, path);
            }));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Failed To PlayerInfo Data to: " + path.Replace("/", "\\"));
            UnityEngine.Debug.LogWarning("Error: " + e.Message);
        }
    }

    private static void OnWrittenFile(bool success, string path)
    {
        if (success == false)
        {
            UnityEngine.Debug.LogWarning("Failed To PlayerInfo Data to: " + path.Replace("/", "\\"));
        }
    }

    /// <summary>
    /// Lists save names without their extensions, skipping .vdf files; while the cache has entries,
    /// the cache is returned instead of the folder.
    /// </summary>
    public static string[] GetFileNames()
    {
        if (cachedFilenames != null && cachedFilenames.Count > 0)
        {
            return cachedFilenames.ToArray();
        }

        try
        {
            var names = Directory.GetFiles(saveFilePath, "*", SearchOption.TopDirectoryOnly);
            if (names != null)
            {
                return names.Where(n => !n.EndsWith(".vdf")).Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
            }
        }
        catch (DirectoryNotFoundException e)
        {
            UnityEngine.Debug.LogWarning(e.ToString());
            Directory.CreateDirectory(saveFilePath);

            var names = Directory.GetFiles(saveFilePath, "*", SearchOption.TopDirectoryOnly);
            if (names != null)
            {
                return names.Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps only names whose campaign, as GetSaveFileCampaign reads it, matches.
    /// </summary>
    public static string[] GetFileNamesFiltered(Campaign campaign)
    {
        return GetFileNames().Where(x => IsSaveFileForCampaign(x, campaign)).ToArray();
    }

    /// <summary>
    /// Meta file names, oldest write first.
    /// </summary>
    public static string[] GetSortedFileNames()
    {
        return new DirectoryInfo(saveFilePath)
            .GetFiles("*", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f.LastWriteTime)
            .Select(f => Path.GetFileNameWithoutExtension(f.Name))
            .Where(x => x.Contains(NAME_META)).ToArray();
    }

    /// <summary>
    /// Names that start with the slot's digits and belong to the campaign, oldest first, including
    /// both meta and data files.
    /// </summary>
    public static string[] GetSortedFilesFiltered(Campaign campaign, int slot)
    {
        return new DirectoryInfo(saveFilePath)
            .GetFiles("*", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f.LastWriteTime)
            .Select(f => Path.GetFileNameWithoutExtension(f.Name))
            .Where(x => x.StartsWith(slot.ToString()) && IsSaveFileForCampaign(x, campaign)).ToArray();
    }

    /// <summary>
    /// Like GetSortedFilesFiltered, but only meta files, so each save appears once.
    /// </summary>
    public static string[] GetSortedFileNamesFiltered(Campaign campaign, int slot)
    {
        return new DirectoryInfo(saveFilePath)
            .GetFiles("*", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f.LastWriteTime)
            .Select(f => Path.GetFileNameWithoutExtension(f.Name))
            .Where(x => x.StartsWith(slot.ToString()) && x.Contains(NAME_META) && IsSaveFileForCampaign(x, campaign)).ToArray();
    }

    /// <summary>
    /// Photo names for a slot, oldest first, or null when the photo folder does not exist yet.
    /// </summary>
    public static string[] GetSortedPhotos(int slot)
    {
        if (!Directory.Exists(photographFilePath))
        {
            return null;
        }

        return new DirectoryInfo(photographFilePath)
            .GetFiles("*", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f.LastWriteTime)
            .Select(f => Path.GetFileNameWithoutExtension(f.Name))
            .Where(x => x.StartsWith(slot.ToString())).ToArray();
    }

    /// <summary>
    /// Removes every photo whose name starts with the slot number; RemoveFile passes over any file
    /// that has vanished.
    /// </summary>
    public static void DeletePhotosForSlot(int slot)
    {
        var photos = GetSortedPhotos(slot);

        if (photos == null)
        {
            return;
        }

        foreach (string photo in photos)
        {
            Debug.Log(photo);
            RemoveFile(photographFilePath + photo + fileExtensionSprite);
        }
    }

    /// <summary>
    /// Campaign of the most recently written meta file; with no saves, the empty name resolves to
    /// Campaign.Classic.
    /// </summary>
    public static Campaign GetLastModifiedCampaignSave()
    {
        var files = new DirectoryInfo(saveFilePath).GetFiles("*", SearchOption.TopDirectoryOnly);
        string file = string.Empty;
        if (files != null && files.Length != 0)
        {
            file = files
                .OrderBy(f => f.LastWriteTime)
                .Select(f => Path.GetFileNameWithoutExtension(f.Name))
                .Where(x => x.Contains(NAME_META))
                .LastOrDefault();
            if (string.IsNullOrEmpty(file))
            {
                file = string.Empty;
            }
        }

        return GetSaveFileCampaign(file);
    }

    /// <summary>
    /// Name of the newest meta file of the campaign, or an empty string. Names starting with 0, the
    /// endless slot, or with 4 are skipped.
    /// </summary>
    public static string GetLastModifiedFileName(Campaign campaign)
    {
        var files = new DirectoryInfo(saveFilePath).GetFiles("*", SearchOption.TopDirectoryOnly);
        string file = string.Empty;
        if (files != null && files.Length != 0)
        {
            file = files
                     .OrderBy(f => f.LastWriteTime)
                     .Select(f => Path.GetFileNameWithoutExtension(f.Name))
                     .Where(x => x.Contains(NAME_META) && !x.StartsWith('0') && !x.StartsWith('4') && IsSaveFileForCampaign(x, campaign))
                     .LastOrDefault();
            if (string.IsNullOrEmpty(file))
            {
                file = string.Empty;
            }
        }

        return file;
    }

    /// <summary>
    /// Highest slot number among the campaign's files, cached per campaign. The cache is rebuilt
    /// when it is 0 or below the current campaign's slot, which is not necessarily the campaign
    /// passed in.
    /// </summary>
    public static int GetAmountOfSlots(Campaign campaign)
    {
        if (AmountSaveSlots[(int)campaign] == 0 || AmountSaveSlots[(int)campaign] < SaveSlot[(int)GameManager.CurrentCampaign])
        {
            string[] names = GetFileNamesFiltered(campaign);

            int maxNumber = 0;

            if (names != null && names.Length != 0)
            {
                foreach (string name in names)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        int indexDash = name.IndexOf('-');
                        // The slot is the text before the first dash, taken only when that dash
                        // sits at index 1 to 3. "2-..." gives 2.
                        if (indexDash > 0 && indexDash <= 3)
                        {
                            int saveSlot = int.Parse(name.Substring(0, indexDash));

                            if (maxNumber < saveSlot)
                            {
                                maxNumber = saveSlot;
                            }
                        }
                    }
                }
            }

            AmountSaveSlots[(int)campaign] = maxNumber;
        }

        return AmountSaveSlots[(int)campaign];
    }

    /// <summary>
    /// Distinct slot numbers 1..3 in use for the campaign, in the order they are found; names
    /// without a dash count as 0 and are ignored.
    /// </summary>
    public static List<int> GetSaveSlotsUsed(Campaign campaign)
    {
        string[] names = GetFileNamesFiltered(campaign);
        List<int> usedSlots = new List<int>();

        if (names != null)
        {
            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    int indexDash = name.IndexOf('-');
                    int saveSlot = 0;
                    if (indexDash >= 0)
                    {
                        saveSlot = int.Parse(name.Substring(0, indexDash));
                    }

                    if (saveSlot > 0 && saveSlot <= 3)
                    {
                        if (!usedSlots.Contains(saveSlot))
                        {
                            usedSlots.Add(saveSlot);
                        }
                    }
                }
            }
        }

        return usedSlots;
    }

    /// <summary>
    /// Answers with the save's screenshot as a sprite, loading it once and serving it from
    /// spriteCache afterwards. The pivot is centred at 100 pixels per unit.
    /// </summary>
    public static void RequestSaveSprite(SaveData data, Action<Sprite> callback)
    {
        if (spriteCache.ContainsKey(data.Name))
        {
            callback?.Invoke(spriteCache[data.Name]);
            return;
        }
        RequestSpriteData(data.Name, (bytes) =>
        {
            // A missing folder or file answers with no texture, and then with no sprite.
            if (bytes == null)
            {
                callback?.Invoke(null);
                return;
            }
            // Checked again because another request for the same name may have filled the cache
            // while this one was loading.
            if (!spriteCache.ContainsKey(data.Name))
            {
                spriteCache.Add(data.Name, Sprite.Create(bytes, new Rect(0.0f, 0.0f, bytes.width, bytes.height), new Vector2(0.5f, 0.5f), 100.0f, 0U, SpriteMeshType.FullRect));
            }
            callback?.Invoke(spriteCache[data.Name]);
        });

    }

    public static void RequestPhotoSprite(SaveData data, int currentRoll, int currentPhoto, Action<Sprite> callback)
    {
        // The photo number is stored one-based, so currentPhoto is taken as zero-based. Slot 1,
        // roll 2, index 0 looks up "1-2-1".
        string name = data.SaveSlot.ToString() + "-" + currentRoll.ToString() + "-" + (currentPhoto + 1).ToString();
        if (spriteCache.ContainsKey(name))
        {
            callback?.Invoke(spriteCache[name]);
            return;
        }
        RequestSpriteDataPhoto(name, (bytes) =>
        {
            // A missing folder or file answers with no texture, and then with no sprite.
            if (bytes == null)
            {
                callback?.Invoke(null);
                return;
            }
            if (!spriteCache.ContainsKey(name))
            {
                spriteCache.Add(name, Sprite.Create(bytes, new Rect(0.0f, 0.0f, bytes.width, bytes.height), new Vector2(0.5f, 0.5f), 100.0f, 0U, SpriteMeshType.FullRect));
            }
            callback?.Invoke(spriteCache[name]);
        });
    }

    /// <summary>
    /// True only when both the parent folder and the file exist.
    /// </summary>
    private static bool HasSaveFile(string pathToFile)
    {
        if (Directory.Exists(Path.GetDirectoryName(pathToFile)) && File.Exists(pathToFile))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reduces a file name or path to the bare save name: the extension and the "-data"/"-meta"
    /// suffix are stripped. For example "3-x-meta.txt" becomes "3-x-meta", then "3-x".
    /// </summary>
    private static string ValidatePath(string dataFileName)
    {
        dataFileName = Path.Combine(Path.GetDirectoryName(dataFileName), Path.GetFileNameWithoutExtension(dataFileName));
        if (dataFileName.Contains(NAME_DATA))
        {
            dataFileName = dataFileName.Replace(NAME_DATA, "");
        }
        if (dataFileName.Contains(NAME_META))
        {
            dataFileName = dataFileName.Replace(NAME_META, "");
        }
        if (dataFileName.StartsWith("\\"))
        {
            dataFileName = dataFileName.Replace("\\", "");
        }
        return dataFileName;
    }

    /// <summary>
    /// Loads a whole save from any form of its name. It prefers the .txt meta file and falls back
    /// to .lake, then reads meta and data in that order. The callback gets null when the meta text
    /// comes back empty, for example when storage returns no bytes for a missing file.
    /// </summary>
    public static void RequestSaveFile(string dataFileName, Action<SaveFile> callback, bool skipCacheCheck = true)
    {
        // Require Data
        dataFileName = ValidatePath(dataFileName);

        pathData = $"{saveFilePath}{dataFileName}{NAME_DATA}{fileExtensionText}";
        pathMeta = $"{saveFilePath}{dataFileName}{NAME_META}{fileExtensionText}";
        isPlainText = HasSaveFile(pathMeta);

        if (!isPlainText)
        {
            pathData = $"{saveFilePath}{dataFileName}{NAME_DATA}{fileExtensionCompressed}";
            pathMeta = $"{saveFilePath}{dataFileName}{NAME_META}{fileExtensionCompressed}";
        }

        if (!HasSaveFile(pathMeta))
        {
            pathData = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_DATA, fileExtensionCompressed);
            pathMeta = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_META, fileExtensionCompressed);
        }

        // The answer may come after later requests have overwritten the shared fields, so the
        // callbacks keep this request's format and data path.
        bool plainText = isPlainText;
        string localPathData = pathData;
        if (isPlainText)
        {
            RequestTextFile(pathMeta, (data) => OnLoadedSaveDataForSaveFile(data, plainText, localPathData, callback));
        }
        else
        {
            RequestByteFile(pathMeta, (data) => OnLoadedSaveDataForSaveFile(data, plainText, localPathData, callback));
        }
    }

    /// <summary>
    /// Parses the meta JSON, then reads the data file in the same format as the meta file.
    /// </summary>
    private static void OnLoadedSaveDataForSaveFile(string saveData, bool isPlainText, string localPathData, Action<SaveFile> callback)
    {
        if (!string.IsNullOrEmpty(saveData))
        {
            var file = new SaveFile();
            file.SaveData = JsonUtility.FromJson<SaveData>(saveData);

            if (isPlainText)
            {
                RequestTextFile(localPathData, (gameData) => OnLoadedGameDataForSaveFile(gameData, file, callback));
            }
            else
            {
                RequestByteFile(localPathData, (gameData) => OnLoadedGameDataForSaveFile(gameData, file, callback));
            }
        }
        else
        {
            callback?.Invoke(null);
        }
    }

    /// <summary>
    /// Adds the parsed GameData to the save built from the meta file and passes it on; empty data
    /// answers null.
    /// </summary>
    private static void OnLoadedGameDataForSaveFile(string data, SaveFile saveFile, Action<SaveFile> callback)
    {
        if (!string.IsNullOrEmpty(data) || saveFile == null)
        {
            saveFile.GameData = JsonUtility.FromJson<GameData>(data);
            callback?.Invoke(saveFile);
        }
        else
        {
            Debug.Log("Data null or empty");
            callback?.Invoke(null);
        }
    }

    /// <summary>
    /// Reads only the GameData of a save. The .txt file is preferred over .lake, and the callback
    /// gets null at once when neither the folder nor the file exists.
    /// </summary>
    public static void RequestGameData(string dataFileName, Action<GameData> callback)
    {
        dataFileName = ValidatePath(dataFileName);

        // Require Data
        pathData = string.Format("{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_DATA, fileExtensionText);
        isPlainText = HasSaveFile(pathData);
        if (!isPlainText)
        {
            pathData = string.Format("{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_DATA, fileExtensionCompressed);
        }
        if (!HasSaveFile(pathData))
        {
            pathData = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_DATA, fileExtensionCompressed);
        }

        if (!Directory.Exists(Path.GetDirectoryName(pathData)))
        {
            Debug.LogWarning($"Directory does not exist");

            callback?.Invoke(null);
            return;
        }

        if (!File.Exists(pathData))
        {
            Debug.Log($"File does not exist");
            callback?.Invoke(null);
            return;
        }

        if (isPlainText)
        {
            RequestTextFile(pathData, (data) => OnLoadedGameData(data, callback));
        }
        else
        {
            RequestByteFile(pathData, (data) => OnLoadedGameData(data, callback));
        }
    }

    private static void OnLoadedGameData(string jsonData, Action<GameData> callback)
    {
        callback?.Invoke(JsonUtility.FromJson<GameData>(jsonData));
    }

    /// <summary>
    /// Finds the meta data of a save among cachedSaves by its name, without any file access; it
    /// returns null until RefreshCachedSaves has filled the cache, or when no name matches.
    /// </summary>
    public static SaveData LoadMetaDataFromCache(string dataFileName)
    {
        if (dataFileName.Contains(NAME_META))
        {
            dataFileName = dataFileName.Replace(NAME_META, "");
        }

        for (int i = 0; i < cachedSaves.Count; i++)
        {
            if (cachedSaves[i].SaveData.Name == dataFileName)
            {
                return cachedSaves[i].SaveData;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads only the SaveData of a save, with the same .txt-then-.lake choice and the same
    /// immediate null for a missing folder or file as RequestGameData.
    /// </summary>
    public static void RequestMetaData(string dataFileName, Action<SaveData> callback)
    {
        dataFileName = ValidatePath(dataFileName);

        // Require Data
        pathMeta = string.Format("{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_META, fileExtensionText);
        isPlainText = HasSaveFile(pathMeta);
        if (!isPlainText)
        {
            pathMeta = string.Format("{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_META, fileExtensionCompressed);
        }
        if (!HasSaveFile(pathMeta))
        {
            pathMeta = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", saveFilePath, dataFileName, NAME_META, fileExtensionCompressed);
        }

        if (!Directory.Exists(Path.GetDirectoryName(pathMeta)))
        {
            Debug.LogWarning($"Directory does not exist");

            callback?.Invoke(null);
            return;
        }

        if (!File.Exists(pathMeta))
        {
            Debug.Log($"File does not exist");
            callback?.Invoke(null);
            return;
        }
        if (isPlainText)
        {
            RequestTextFile(pathMeta, (data) => OnLoadedMetaData(data, callback));
        }
        else
        {
            RequestByteFile(pathMeta, (data) => OnLoadedMetaData(data, callback));
        }
    }

    private static void OnLoadedMetaData(string data, Action<SaveData> callback)
    {
        callback?.Invoke(JsonUtility.FromJson<SaveData>(data));
    }

    /// <summary>
    /// Loads a save's screenshot, named after the save, from the save folder; a missing folder or
    /// file answers with null straight away.
    /// </summary>
    private static void RequestSpriteData(string name, Action<Texture2D> callback)
    {
        pathSprite = string.Format("{0}{1}{2}", saveFilePath, name, fileExtensionSprite);
        Debug.Log("requestingspritedata w/ path of " + pathSprite);
        if (!Directory.Exists(Path.GetDirectoryName(pathSprite)))
        {
            Debug.LogWarning($"Directory does not exist");
            callback?.Invoke(null);
            return;
        }

        if (!File.Exists(pathSprite))
        {
            Debug.Log($"File does not exist");
            callback?.Invoke(null);
            return;
        }

        // Loading runs as a coroutine on PersistentLoadingManager, so its instance must exist.
        PersistentLoadingManager.Instance.StartCoroutine(LoadTexture(pathSprite, callback));
    }

    private static void RequestSpriteDataPhoto(string name, Action<Texture2D> callback)
    {
        pathSprite = string.Format("{0}{1}{2}", photographFilePath, name, fileExtensionSprite);

        if (!Directory.Exists(Path.GetDirectoryName(pathSprite)))
        {
            Debug.LogWarning($"Directory does not exist");
            callback?.Invoke(null);
            return;
        }

        if (!File.Exists(pathSprite))
        {
            Debug.Log($"File does not exist");
            callback?.Invoke(null);
            return;
        }

        PersistentLoadingManager.Instance.StartCoroutine(LoadTexture(pathSprite, callback));
    }

    private static IEnumerator LoadTexture(string pathSprite, Action<Texture2D> callback)
    {
        var localPath = "file://" + pathSprite;
        using (var webRequest = UnityWebRequestTexture.GetTexture(localPath))
        {
            webRequest.SendWebRequest();
            yield return new WaitUntil(() => webRequest.isDone);

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.LogError(webRequest.error);
            }
            else
            {
                callback?.Invoke(DownloadHandlerTexture.GetContent(webRequest));
            }
        }
    }

    /// <summary>
    /// Reads a compressed file and answers with its decompressed text. A thrown error is only
    /// logged, and the callback is not called.
    /// </summary>
    private static void RequestByteFile(string path, Action<string> callback)
    {
        try
        {
            PlatformFunctionality.Instance.ActivePlatform.Storage.LoadFileBytes(path, (data)=> { OnLoadedByteFile(data, path, callback); });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("RBF Failed To Load Data from: " + path);
            UnityEngine.Debug.LogError("Error: " + e.Message);
        }
    }

    private static void OnLoadedByteFile(byte[] data, string path, Action<string> callback)
    {
        if (data == null)
        {
            UnityEngine.Debug.LogError("OLBF Failed To Load Data from: " + path);
            callback?.Invoke(string.Empty);
            return;
        }
        // The decompressed bytes are decoded as ASCII.
        callback?.Invoke(System.Text.Encoding.ASCII.GetString(CompressionHelper.DecompressBytes(data)));
    }

    /// <summary>
    /// Reads a plain text file; a thrown error still answers with an empty string, so loads chained
    /// on it go on.
    /// </summary>
    private static void RequestTextFile(string path, Action<string> callback)
    {
        try
        {
            PlatformFunctionality.Instance.ActivePlatform.Storage.LoadFileString(path, (data) => { OnLoadedTextFile(data, callback); });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("RTF Failed To Load Data from: " + path);
            UnityEngine.Debug.LogError("Error: " + e.Message);
            callback.Invoke(string.Empty);
        }
    }
    
    private static void OnLoadedTextFile(string data, Action<string> callback)
    {
        // A null answer becomes an empty string, which the parsing callers treat as no data.
        if (data == null)
        {
            data = string.Empty;
        }
        callback?.Invoke(data);
    }

    #endregion DataSaveLoad

    #region DataRemoval

    /// <summary>
    /// Removes a save's meta, data and image files by its name within the save folder.
    /// </summary>
    public static void DeleteSave(string name)
    {
        DeleteData(saveFilePath + name);
    }

    public static void DeleteData(string path)
    {
        // Each file is given .lake when such a file exists and .txt otherwise; RemoveFile skips a
        // file that is missing.
        path = ValidatePath(path);
        tempPathMeta = string.Format("{0}{1}", path + NAME_META, HasSaveFile(path + NAME_META + fileExtensionCompressed) ? fileExtensionCompressed : fileExtensionText);
        tempPathData = string.Format("{0}{1}", path + NAME_DATA, HasSaveFile(path + NAME_DATA + fileExtensionCompressed) ? fileExtensionCompressed : fileExtensionText);
        tempPathImage = path + fileExtensionSprite;
        RemoveFile(tempPathMeta);
        RemoveFile(tempPathData);
        RemoveFile(tempPathImage);
    }

    private static string tempPathMeta;
    private static string tempPathData;
    private static string tempPathImage;

    /// <summary>
    /// Deletes through the platform storage. When the folder or file is missing it only logs, and
    /// the callback is never called.
    /// </summary>
    public static void RemoveFile(string path, Action<bool> callback = null)
    {
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Debug.LogWarning($"Directory does not exist: " + path);
            return;
        }

        if (!File.Exists(path))
        {
            Debug.Log($"File does not exist: " + path);
            return;
        }

        PlatformFunctionality.Instance.ActivePlatform.Storage.DeleteFile(path, callback);
    }

    #endregion DataRemoval

    /// <summary>
    /// Default global record of eight fields, four per campaign: last played slot 1, then "-" as
    /// play time for slots 1 to 3.
    /// </summary>
    private const string fallbackData = "1;-;-;-;1;-;-;-";
    /// <summary>
    /// Four more fields that bring a four-field record up to eight.
    /// </summary>
    private const string dlcFallbackData = ";1;-;-;-";

    #region GlobalData

    /// <summary>
    /// Rebuilds the path as directory, separator and file name. When there is no directory, any
    /// leading backslash and any others are removed.
    /// </summary>
    private static string ValidateGlobalPath(string dataFileName)
    {
        dataFileName = Path.Combine(Path.GetDirectoryName(dataFileName), Path.GetFileName(dataFileName));
        if (dataFileName.StartsWith("\\"))
        {
            dataFileName = dataFileName.Replace("\\", "");
        }
        return dataFileName;
    }

    /// <summary>
    /// Reads global.lake as a semicolon list. A missing folder or file answers with fallbackData
    /// and writes nothing. A short file is repaired and rewritten: with one field or fewer it is
    /// replaced by fallbackData; with fewer than six, dlcFallbackData is appended, so "2;90;-;-"
    /// becomes "2;90;-;-;1;-;-;-".
    /// </summary>
    public static void RequestGlobalData(string fileName, Action<string> callback)
    {
        string path = ValidateGlobalPath(fileName);

        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Debug.LogWarning("Directory does not exist: " + path);
            OnLoadedGameData(fallbackData, callback);
            return;
        }

        if (!File.Exists(path))
        {
            Debug.Log("File does not exist: " + path);
            OnLoadedGameData(fallbackData, callback);
            return;
        }

        RequestGlobalByteFile(path, (data) =>
        {
            string[] values = data.Split(";");
            // Data was too small
            if (values.Length <= 1)
            {
                data = fallbackData;
                WriteGlobalData(path, data);
            }
            else if (values.Length < 6)
            {
                data = data + dlcFallbackData;
                WriteGlobalData(path, data);
            }
            OnLoadedGameData(data, callback);
        });
    }

    /// <summary>
    /// Reads the compressed global file; a thrown error is only logged, and the callback is not
    /// called.
    /// </summary>
    private static void RequestGlobalByteFile(string path, Action<string> callback)
    {
        try
        {
            PlatformFunctionality.Instance.ActivePlatform.Storage.LoadFileBytes(path, (data) => { OnLoadedByteFile(data, path, callback); });
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("RGBF Failed To Load Data from: " + path);
            UnityEngine.Debug.LogError("Error: " + e.Message);
        }
    }

    private static void OnLoadedGameData(string data, Action<string> callback)
    {
        callback?.Invoke(data);
    }

    #endregion GlobalData

    /// <summary>
    /// Reads the campaign as the single digit right after the second dash of the name. Given
    /// "2-x-1-meta", that digit is 1. Names with fewer than two dashes, or with no digit there,
    /// count as Campaign.Classic.
    /// </summary>
    private static Campaign GetSaveFileCampaign(string file)
    {
        // Save format = slot-campaign-YYMMDD-HH-ss.*
        // Split files by dash
        var fileSections = file.Split('-');
        if (fileSections.Length - 1 >= 2)
        {
            if (int.TryParse(file.Substring(file.IndexOf('-', file.IndexOf('-') + 1) + 1, 1), out int campaign))
            {
                return (Campaign)campaign;
            }
        }
        return Campaign.Classic;
    }

    public static bool IsSaveFileForCampaign(string file, Campaign campaign)
    {
        // Save format = slot-campaign-YYMMDD-HH-ss.txt
        return GetSaveFileCampaign(file) == campaign;
    }
}

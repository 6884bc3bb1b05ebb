/*
 * Drives a save-loading menu. It builds a stack of pooled save entries from the cached save list
 * and styles them as a rotated, tinted photo stack. It shows per-slot playtime and last-played
 * markers read from a semicolon-separated global data file. A refresh runs RefreshContent, then
 * RefreshContentRoutine, AddEntryOnRefresh and SetEntry, whose asynchronous sprite callback flags
 * the canvas for a forced update in LateUpdate. Flipping ShowAllSlots is picked up by Update,
 * which starts the next refresh. Loading goes from an entry click through
 * RequestConfirmationLoadGame and the confirm popup to ConfirmLoad and OpenNextSceneContinue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FMODUnity;
using Lanmevia;
using NavMeshBuilder;
using ObjectPooling;
using PixelCrushers;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GhostBlasters;

public class UILoadingManager : MonoBehaviour
{
	/// <summary>
	/// Number of entry objects pre-created in the pool in Awake, so the first refresh can spawn
	/// entries without instantiating them.
	/// </summary>
	private int AmountOfPoolSaves = 10;

	private UILoadingStreamer mWorldStreamer;

	[Tooltip("Object under which the spawned objects should be parented.")]
	public Transform Parent;

	/// <summary>
	/// One inner list per save slot, indexed by the zero-based slot number (a save's SaveSlot minus
	/// one); rebuilt on every refresh.
	/// </summary>
	public List<List<UISaveGameEntry>> EntrySlots = new List<List<UISaveGameEntry>>();

	private string sceneToLoad = string.Empty;

	public bool UpdateColors = true;

	public bool UpdateRandomRotation = true;

	public bool UseIndexStack = true;

	public float rotationMin = -15f;

	public float rotationMax = 15f;

	public Image SavePreviewImage;

	public EventSystem eventSystem;

	public Transform LastSaveIndicator;

	public MainMenuController MainMenuController;

	public TextMeshProUGUI SlotIndicatorText;
	public LocalizeUI SlotIndicatorTextLocalizer;

	public TextMeshProUGUI PolaroidText;

	public Button ConfirmButton;
	public TextMeshProUGUI ConfirmButtonText;
	public Button ShowAllSlotsButton;

	public GameObject UISaveGameEntryPrefab;

	// Set while a refresh runs, to keep refresh requests from overlapping.
	private bool isRefreshing = false;

	/// <summary>
	/// Raised by the sprite callback in SetEntry and cleared in LateUpdate, so several sprites
	/// arriving in one frame cause a single forced canvas update.
	/// </summary>
	private bool canvasIsDirty;

	private const string TEXT_LOAD = "LOAD";
	private const string TEXT_CONFIRM = "SELECT SAVE SLOT";
	private const string TEXT_AUTOSAVE = "Auto Save";
	private const string TEXT_REGULAR = "Manual Save";
	private const string TEXT_HOURS = "Hours";
	private const string TEXT_MINUTES = "Minutes";

	public GameObject polaroidMain;
	[FormerlySerializedAs("polaroidEffectImages")]
	public Image[] stackEffectImages;
	public Image polaroidFilterImage;
	public Gradient polaroidBackgroundColors;

	/// <summary>
	/// One random z rotation per child of Parent, regenerated on each refresh and read by index in
	/// UpdateSaveVisuals.
	/// </summary>
	public List<float> rotations = new List<float>();
	/// <summary>
	/// Divides the rotation range to get the minimum spacing between rotations; with -15 to 15 the
	/// spacing is 30 / 4 = 7.5 degrees.
	/// </summary>
	private float minRotationDiffDivision = 4f;

	public List<Sprite> polaroidFilterSprites = new List<Sprite>();

	public GameObject[] lastPlayedSlotIndicators;
	/// <summary>
	/// One-based slot number read from the global data; zero or a value above the slot count lights
	/// no indicator.
	/// </summary>
	private int lastPlayedSlot = 1;
	public TextMeshProUGUI[] slotHoursPlayedTextElements;
	public TextMeshProUGUI[] slotTimeIndicationTextElements;
	public LocalizeUI[] slotTimeIndicationTextLocalizers;

    public GameObject[] lastPlayedSlotIndicatorsNewGame;
    public TextMeshProUGUI[] slotHoursPlayedTextElementsNewGame;
    public TextMeshProUGUI[] slotTimeIndicationTextElementsNewGame;

    public const string EMPTY_PLAYTIME_CHARACTER = "-";
	public const string GLOBAL_POSTFIX = "/lake/global.lake";
    private string globalDataPath = string.Empty;
	private const string textJustNow = "Just now";
	private const string textAMinuteAgo = "1 minute ago";
	private const string textMinutesAgo = "minutes ago";
	private const string textToday = "Today";
	private const string MAIN_MENU_SCENE_NAME = "MainMenu";
	[HideInInspector]
    public string SaveToLoad = string.Empty;
    public GameObject PopupConfirmLoad;
    public GameObject LoadGameButtonsButtom;
    private FMOD.GUID ConfirmLoadAudioGUID;

	/// <summary>
	/// Looks up the streamer on first access and caches it; lookups repeat while none is found.
	/// </summary>
	public UILoadingStreamer WorldStreamer
	{
		get
		{
			if (mWorldStreamer == null)
			{
				mWorldStreamer = FindObjectOfType<UILoadingStreamer>();
			}

			return mWorldStreamer;
		}
	}

	/// <summary>
	/// Zero-based slot shown per campaign, indexed by the campaign's integer value; static, so it
	/// outlives this component.
	/// </summary>
	public static int[] CurrentSlot = new int[2];
	public bool ShowAllSlots { get; set; }
	public bool PrevShowSlots { get; set; }
	public bool SkipUpdate { get; set; }

	/// <summary>
	/// Setting PrevShowSlots to true here means that if ShowAllSlots is false, the first Update
	/// sees a difference and runs an initial refresh. The loop then fetches each campaign's newest
	/// save and records its slot.
	/// </summary>
	private void Awake()
	{
		ObjectPoolManager.StaticWarmPool(UISaveGameEntryPrefab, AmountOfPoolSaves);
		PrevShowSlots = true;

        for (int k = 0; k < CurrentSlot.Length; k++)
        {
            Campaign campaign = (Campaign)k;
            if (!string.IsNullOrEmpty(DataManager.GetLastModifiedFileName(campaign)))
            {
                DataManager.RequestSaveFile(DataManager.GetLastModifiedFileName(campaign), (lastSave) =>
                {
                    OnLoadLastSave(campaign, lastSave);
                }, true);
            }
        }
	}

    void OnLoadLastSave(Campaign campaign, SaveFile LastSave)
    {
        // Converts the save's one-based slot to the zero-based form CurrentSlot holds, e.g. slot 2
        // becomes 1.
        CurrentSlot[(int)campaign] = LastSave.SaveData.SaveSlot - 1;
    }

    private void OnEnable()
	{

	}

	private void Update()
	{
		// A change to ShowAllSlots triggers one refresh; SkipUpdate holds it off for the current
		// frame only, because SkipUpdate is cleared at the end of every Update.
		if (ShowAllSlots != PrevShowSlots)
		{
			if (!SkipUpdate)
			{
				PrevShowSlots = ShowAllSlots;
				RefreshContent();
			}
		}

		SkipUpdate = false;
	}

	public void UpdateSelection(Sprite sprite, string text, int index)
	{
		SavePreviewImage.sprite = sprite;
		PolaroidText.text = text;
		UpdateSaveVisuals(index);
	}

	/// <summary>
	/// Shows the stack images that have saves behind the selected one, tints them, tilts the main
	/// photo and picks a filter sprite.
	/// </summary>
	public void UpdateSaveVisuals(int index)
	{
		if (stackEffectImages == null || stackEffectImages.Length == 0)
		{
			return;
		}

		int amountOfVisibleSaves = 0;
		for (int i = 0; i < stackEffectImages.Length; i++)
		{
			if (UseIndexStack)
			{
				// An image stays visible while the index is below the child count minus its
				// sibling index; with 5 children, the image at sibling 2 shows for indexes 0 to 2.
				bool flag = index < Parent.childCount - stackEffectImages[i].transform.GetSiblingIndex();
				stackEffectImages[i].gameObject.SetActive(flag);
				if (flag)
				{
					amountOfVisibleSaves++;
				}
			}
		}

		for (int i = 0; i < stackEffectImages.Length; i++)
		{
			if (UpdateColors)
			{
				// With no visible images, or when UseIndexStack is off, the count stays 0 and
				// every image gets the gradient colour at 0.
				float t = amountOfVisibleSaves;
				if (amountOfVisibleSaves > 0)
				{
					t = (float)stackEffectImages[i].transform.GetSiblingIndex() / (float)amountOfVisibleSaves;
				}

				stackEffectImages[i].color = polaroidBackgroundColors.Evaluate(t);
			}
		}

        // Rotations are stored in child order, so the selected index is mirrored: with 5 children,
        // index 0 uses rotations[4]. The count check skips the tilt when rotations were generated
        // for fewer children.
        if(rotations.Count > Parent.childCount - 1 - index)
        {
            polaroidMain.transform.rotation = Quaternion.Euler(0f, 0f, rotations[Parent.childCount - 1 - index]);
        }

        // Filter sprites cycle by index, so polaroidFilterSprites must not be empty or the modulo
        // divides by zero.
        polaroidFilterImage.sprite = polaroidFilterSprites[index % polaroidFilterSprites.Count ];
	}

	/// <summary>
	/// Picks a random angle and, while the list is only partly filled, redraws recursively whenever
	/// the angle lies closer than a quarter of the range to an earlier one.
	/// </summary>
	private float GetRandomPolaroidRotation(float min, float max)
	{
		float result = UnityEngine.Random.Range(min, max);

		// The spacing rule applies only when some rotations already exist and fewer than there are
		// stack images; in other cases any random value is accepted.
		if (rotations.Count > 0 && rotations.Count < stackEffectImages.Length)
		{
			float offsetFromPrevRotation = (Mathf.Abs(min - max) / minRotationDiffDivision);

			for (int i = 0; i < rotations.Count; i++)
			{
				if(Mathf.Abs(result - rotations[i]) < offsetFromPrevRotation)
				{
					result = GetRandomPolaroidRotation(min, max);
				}
			}
		}

		return result;
	}

	public void OpenLoadGame()
	{
		DataManager.RequestSaveFile(DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign), (data) =>
		{
            StartCoroutine(OnOpenLoadGame(data));
		}, true);

	}

	/// <summary>
	/// Counts the saves in the current slot before refreshing. When LastSave is not null the
	/// routine never yields, so the first refresh finishes inside StartCoroutine and the second
	/// call runs another full refresh.
	/// </summary>
	IEnumerator OnOpenLoadGame(SaveFile LastSave)
	{
		int counter = -1;
		yield return GetAmountOfSavesCurrentSlot((count) =>
		{
			counter = count;
			if (counter >= 0)
			{
				RefreshContent(LastSave);
			}
		});

		RefreshContent(LastSave, true);
	}

	/// <summary>
	/// Waits two frames before refreshing.
	/// </summary>
	IEnumerator DelayRefreshContent(SaveFile file, bool updateSelection = false)
	{
		yield return null;
		yield return null;
		RefreshContent(file, updateSelection);
	}

    /// <summary>
    /// The global data holds four fields per campaign, the first being the last played slot, so
    /// campaign 1 writes index 4. The whole string is then joined and written back.
    /// </summary>
    public void UpdateLastPlayedSlot(Campaign campaign, int slot)
    {
        globalDataPath = Application.persistentDataPath + GLOBAL_POSTFIX;
        string[] values = null;

        DataManager.RequestGlobalData(globalDataPath, (data) =>
        {
            values = data.Split(';');
            if (values != null)
            {
                values[(int)campaign * 4] = slot.ToString();
            }

            string newData = string.Join(";", values);
            DataManager.WriteGlobalData(globalDataPath, newData);
        });
    }

    /// <summary>
    /// Reads the global data, then updates the last-played markers and the playtime labels for the
    /// load screen.
    /// </summary>
    public void UpdateLastPlayedSlotUI()
    {
        globalDataPath = Application.persistentDataPath + GLOBAL_POSTFIX;
        string[] values = null;

        DataManager.RequestGlobalData(globalDataPath, (data) =>
        {
            values = data.Split(';');
            if (values != null)
            {
                UpdateLastPlayedSlot(values);
            }
            UpdatePlaytime(values);
        });
    }

    /// <summary>
    /// Same flow as UpdateLastPlayedSlotUI, but fills the new-game screen's markers and labels.
    /// </summary>
    public void UpdateSlotsNewGame()
    {
        globalDataPath = Application.persistentDataPath + GLOBAL_POSTFIX;
        string[] values = null;

        DataManager.RequestGlobalData(globalDataPath, (data) => {
            values = data.Split(';');
            if (values != null)
            {
                UpdateLastPlayedSlotNewGame(values);
            }
            UpdatePlaytimeNewGame(values);
        });
    }

    private void UpdatePlaytime(string[] values)
	{
		// In endless mode the playtime labels are left unchanged.
		if (GameManager.EndlessMode)
		{
			return;
		}

		// Loads the save list synchronously when the cache is empty, so the filter below has data.
		if(PersistentLoadingManager.Instance.SaveFiles == null || PersistentLoadingManager.Instance.SaveFiles.Count == 0)
		{
			PersistentLoadingManager.Instance.LoadSaveFilesImmediate();
		}

		List<SaveData> saves = PersistentLoadingManager.Instance.SaveFiles.Where(x => x.Campaign == GameManager.CurrentCampaign).ToList();
		List<int> slotsPlayed = DataManager.GetSaveSlotsUsed(GameManager.CurrentCampaign);

		for (int i = 0; i < slotHoursPlayedTextElements.Length; i++)
		{
			int SlotIndex = saves.FindIndex(x => x.SaveSlot == i + 1);
			// Element i stands for slot i + 1; it shows the placeholder unless a save for that
			// slot exists and the slot appears in the used-slot list.
			if(SlotIndex < 0 || slotsPlayed.Contains(i + 1) == false)
			{
                slotHoursPlayedTextElements[i].text = EMPTY_PLAYTIME_CHARACTER;
				continue;
			}

			SaveData file = saves[SlotIndex];

			TimeSpan playtime;
			// A playtime of -1 falls back to the global data field after the campaign's last-slot
			// field, e.g. campaign 1, element 2 reads values[2 + 1 + 4] = values[7], parsed as
			// seconds.
			if(file.PlayTime == -1)
			{
                playtime = TimeSpan.FromSeconds(Convert.ToSingle(values[i + 1 + (int)GameManager.CurrentCampaign * 4] ));
			}
			else
			{
                playtime = TimeSpan.FromSeconds(file.PlayTime);
            }
		
            // Under an hour shows whole minutes, so 2700 s shows 45 Minutes; otherwise whole
            // hours, so 7800 s (about 2.17 h) shows 2 Hours. Zero playtime falls into the hours
            // branch and shows 0.
            if(playtime.TotalMinutes > 0 && playtime.TotalMinutes < 60)
            {
                slotHoursPlayedTextElements[i].text = playtime.TotalMinutes.ToString("N0");
                slotTimeIndicationTextElements[i].text = TEXT_MINUTES;
                slotTimeIndicationTextLocalizers[i].UpdateText();
            }
            else
            {
                slotHoursPlayedTextElements[i].text = playtime.TotalHours.ToString("N0");
                slotTimeIndicationTextElements[i].text = TEXT_HOURS;
                slotTimeIndicationTextLocalizers[i].UpdateText();
            }
        }
	}

	/// <summary>
	/// Same computation as UpdatePlaytime, written to the new-game labels, without the endless-mode
	/// check or localizer refresh.
	/// </summary>
	private void UpdatePlaytimeNewGame(string[] values)
	{
		if (PersistentLoadingManager.Instance.SaveFiles == null || PersistentLoadingManager.Instance.SaveFiles.Count == 0)
		{
			PersistentLoadingManager.Instance.LoadSaveFilesImmediate();
		}

		List<SaveData> saves = PersistentLoadingManager.Instance.SaveFiles.Where(x => x.Campaign == GameManager.CurrentCampaign).ToList();
		List<int> slotsPlayed = DataManager.GetSaveSlotsUsed(GameManager.CurrentCampaign);

		for (int i = 0; i < slotHoursPlayedTextElements.Length; i++)
		{
			// The added SaveSlot > 0 check excludes saves with slot 0 from matching.
			int SlotIndex = saves.FindIndex(x => x.SaveSlot == i + 1 && x.SaveSlot > 0);
			if (SlotIndex < 0 || slotsPlayed.Contains(i + 1) == false)
			{
				slotHoursPlayedTextElementsNewGame[i].text = EMPTY_PLAYTIME_CHARACTER;
				continue;
			}

			SaveData file = saves[SlotIndex];

			TimeSpan playtime;
			if (file.PlayTime == -1)
			{
				playtime = TimeSpan.FromSeconds(Convert.ToSingle(values[i + 1 + (int)GameManager.CurrentCampaign * 4]));
			}
			else
			{
				playtime = TimeSpan.FromSeconds(file.PlayTime);
			}

			if (playtime.TotalMinutes > 0 && playtime.TotalMinutes < 60)
			{
				slotHoursPlayedTextElementsNewGame[i].text = playtime.TotalMinutes.ToString("N0");
				slotTimeIndicationTextElementsNewGame[i].text = TEXT_MINUTES;
			}
			else
			{
				slotHoursPlayedTextElementsNewGame[i].text = playtime.TotalHours.ToString("N0");
				slotTimeIndicationTextElementsNewGame[i].text = TEXT_HOURS;
			}
		}
	}

    /// <summary>
    /// Lights the new-game indicator of the last played slot, e.g. a stored 3 activates element 2
    /// when at least 3 slots exist; every other indicator is turned off.
    /// </summary>
    private void UpdateLastPlayedSlotNewGame(string[] values)
    {
        lastPlayedSlot = Convert.ToInt32(values[(int)GameManager.CurrentCampaign * 4]);

        int count = DataManager.GetAmountOfSlots(GameManager.CurrentCampaign);

        for (int i = 0; i < lastPlayedSlotIndicatorsNewGame.Length; i++)
        {
            if (i == lastPlayedSlot - 1 && lastPlayedSlot <= count)
            {
                lastPlayedSlotIndicatorsNewGame[i].SetActive(true);
            }
            else
            {
                lastPlayedSlotIndicatorsNewGame[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same rule as UpdateLastPlayedSlotNewGame, applied to the load screen's indicators.
    /// </summary>
    private void UpdateLastPlayedSlot(string[] values)
	{
        lastPlayedSlot = Convert.ToInt32(values[(int)GameManager.CurrentCampaign * 4]);

        int count = DataManager.GetAmountOfSlots(GameManager.CurrentCampaign);

        for (int i = 0; i < lastPlayedSlotIndicators.Length; i++)
		{
			if (i == lastPlayedSlot - 1 && lastPlayedSlot <= count)
			{
				lastPlayedSlotIndicators[i].SetActive(true);
			}
			else
			{
				lastPlayedSlotIndicators[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Requests each file's metadata in turn and waits for its callback before reading the next. A
	/// null result keeps the wait going. Only files whose one-based slot, minus one, equals the
	/// campaign's DataManager.SaveSlot are counted.
	/// </summary>
	public IEnumerator GetAmountOfSavesCurrentSlot(Action<int> callback)
	{
		string[] names = DataManager.GetSortedFileNamesFiltered(GameManager.CurrentCampaign, DataManager.SaveSlot[(int)GameManager.CurrentCampaign]);
		int slot = DataManager.SaveSlot[(int)GameManager.CurrentCampaign];
		int count = 0;

		for (int i = 0; i < names.Length; i++)
		{
			SaveData file = null;
			DataManager.RequestMetaData(names[i], (data) =>
			{
				file = data;
			});

			yield return new WaitUntil(() => file != null);

			if (file.SaveSlot - 1 == DataManager.SaveSlot[(int)GameManager.CurrentCampaign])
			{
				count++;
			}
		}

		if(callback != null)
		{
			callback(count);
		}
	}

	/// <summary>
	/// Ignores requests while a refresh is in progress; the flag is cleared near the end of
	/// RefreshContentRoutine.
	/// </summary>
	public void RefreshContent(SaveFile lastSave = null, bool updateSelection = false)
	{
		if (!isRefreshing)
		{
			isRefreshing = true;
			StartCoroutine(RefreshContentRoutine(lastSave, updateSelection));
		}
	}

	/// <summary>
	/// Returns current entries to the pool and gets the newest save if none was passed. It rebuilds
	/// EntrySlots from the cached save list, orders the entries, selects the first one, then
	/// regenerates the stack rotations and tints.
	/// </summary>
	public IEnumerator RefreshContentRoutine(SaveFile lastSave = null, bool updateSelection = false)
	{
		int saveSlotsCount = DataManager.GetSaveSlotsUsed(GameManager.CurrentCampaign).Count;
        // The button to show all slots appears only while a single slot is shown and more than one
        // slot has been used.
        ShowAllSlotsButton.gameObject.SetActive(!ShowAllSlots && saveSlotsCount > 1);

        for (int i = 0; i < EntrySlots.Count; i++)
		{
			for (int j = 0; j < EntrySlots[i].Count; j++)
			{
				// Entries are moved under the pool root as well as hidden, so Parent's child
				// count, used for selection and rotations, no longer counts them.
				EntrySlots[i][j].gameObject.SetActive(false);
				EntrySlots[i][j].transform.SetParent(ObjectPoolManager.Instance.root);
			}
		}

        var LastSave = lastSave;

        bool loadedData = false;

        if (LastSave == null)
        {
            DataManager.RequestSaveFile(DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign), (data) =>
            {
                LastSave = data;
                loadedData = true;
            }, true);

            // Suspends until the requested save arrives; without this LastSave would still be null
            // below.
            yield return new WaitUntil(() => loadedData);
        }

        int saveSlot = LastSave.SaveData.SaveSlot;
		//Go through all saves, find saves that do not exist in the list yet.

		EntrySlots.Clear();

        var amountOfSlots = DataManager.GetAmountOfSlots(GameManager.CurrentCampaign);

		for (int i = 0; i < amountOfSlots; i++)
        {
			EntrySlots.Add(new List<UISaveGameEntry>());
        }

        LastSaveIndicator.gameObject.SetActive(false);

        if (PersistentLoadingManager.Instance.SaveFiles == null || PersistentLoadingManager.Instance.SaveFiles.Count == 0)
        {
            PersistentLoadingManager.Instance.LoadSaveFilesImmediate();
        }

        // Saves with slot 0 and saves of other campaigns are skipped. A slot above
        // GetAmountOfSlots would index past EntrySlots.
        for (int i = 0; i < PersistentLoadingManager.Instance.SaveFiles.Count; i++)
        {
			if (PersistentLoadingManager.Instance.SaveFiles[i].Campaign == GameManager.CurrentCampaign && PersistentLoadingManager.Instance.SaveFiles[i].SaveSlot != 0)
			{
				int SlotIndex = PersistentLoadingManager.Instance.SaveFiles[i].SaveSlot - 1;

				if (ShowAllSlots)
				{
					// In the all-slots view each slot keeps one entry, the last matching save in
					// list order, so an earlier entry for the slot goes back to the pool.
					if(EntrySlots[SlotIndex].Count != 0)
					{
						EntrySlots[SlotIndex][0].gameObject.SetActive(false);
						EntrySlots[SlotIndex][0].transform.SetParent(ObjectPoolManager.Instance.root);
						EntrySlots[SlotIndex].Clear();
					}

					AddEntryOnRefresh(PersistentLoadingManager.Instance.SaveFiles[i], SlotIndex);
				}
				else
				{
					// In the single-slot view every save of the campaign's current slot gets its
					// own entry.
					if (SlotIndex == CurrentSlot[(int) GameManager.CurrentCampaign])
					{
						AddEntryOnRefresh(PersistentLoadingManager.Instance.SaveFiles[i], SlotIndex);
					}
				}
			}
		}

		if (ShowAllSlots)
		{
			// move main slots to correct positions in the list - higher level reside high in the list. 
			for (int i = 0; i < EntrySlots.Count; i++)
			{
				if(EntrySlots[i] != null && EntrySlots[i].Count > 0)
				{
					// Places higher slots first: with 3 slot lists, slot 0 (SaveSlot set
					// zero-based in SetEntry) goes to sibling 2 and slot 2 to sibling 0.
					int invertedSlot = EntrySlots.Count - (EntrySlots[i][0].SaveSlot + 1);
					EntrySlots[i][EntrySlots[i].Count - 1].transform.SetSiblingIndex(invertedSlot);
				}
			}
		}

        if (Parent.childCount > 0)
		{
			// Clearing the selection first makes the event system treat the first child as a new
			// selection even if it was already selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(Parent.GetChild(0).gameObject);
		}

		isRefreshing = false;

        rotations.Clear();
        // One rotation per child, so later index lookups in UpdateSaveVisuals line up with the
        // entries.
        for(int i = 0; i < Parent.childCount; i++)
        {
            rotations.Add(GetRandomPolaroidRotation(rotationMin, rotationMax));
        }

        for (int i = 0; i < stackEffectImages.Length; i++)
		{
			if (UpdateColors)
			{
				// Initial tint spreads the gradient over the stack, e.g. 4 images get 0, 0.25, 0.5
				// and 0.75.
				stackEffectImages[i].color = polaroidBackgroundColors.Evaluate( (float)i / stackEffectImages.Length );
			}

			if (UpdateRandomRotation && rotations.Count > i)
			{
                stackEffectImages[i].transform.rotation = Quaternion.Euler(0f, 0f, rotations[i]);
			}
		}

        if (UpdateRandomRotation && rotations.Count > 0)
        {
            polaroidMain.transform.rotation = Quaternion.Euler(0f, 0f, rotations[0]);
        }
    }

	/// <summary>
	/// Spawns a pooled entry under Parent, stores it in its slot's list and fills it, then resets
	/// scale and depth, which may differ after reparenting.
	/// </summary>
	private void AddEntryOnRefresh(SaveData file, int SlotIndex)
	{
		GameObject gameObj = ObjectPoolManager.Instance.SpawnObject(UISaveGameEntryPrefab, Vector3.zero, Quaternion.identity, Parent);
		EntrySlots[SlotIndex].Add(gameObj.GetComponent<UISaveGameEntry>());

		SetEntry( EntrySlots[SlotIndex][EntrySlots[SlotIndex].Count - 1], file);

		gameObj.transform.localScale = Vector3.one;
		gameObj.transform.localPosition = new Vector3(gameObj.transform.localPosition.x, gameObj.transform.localPosition.y, 0f);
	}

	/// <summary>
	/// Parses the real-world save time, requests the save's preview sprite, then fills labels and a
	/// click handler according to the all-slots or single-slot view.
	/// </summary>
	private void SetEntry(UISaveGameEntry entry, SaveData save)
	{
		GameTime time = save.Time;

		Scene curScene = SceneManager.GetActiveScene();
		bool isMenuScene = curScene.name.Equals(MAIN_MENU_SCENE_NAME);

		entry.Manager = this;

		var duration = DateTime.MinValue;
		bool success = false;

		// this will fail if the format is save with en-US, but loaded with a different language.
		success = DateTime.TryParseExact(save.RealWorldTimestamp, "dddd MMMM dd, hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out duration);
		// This approach will ideally support any culture we decide to support in the future.
		if (!success)
		{
			success = DateTime.TryParse(save.RealWorldTimestamp, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out duration);
		}
		// This approach will ideally support any culture we decide to support in the future.
		if (!success)
		{
			success = DateTime.TryParse(save.RealWorldTimestamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out duration);
		}
		if (!success)
		{
			success = DateTime.TryParseExact(save.RealWorldTimestamp, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out duration);
		}
		duration = DateTime.SpecifyKind(duration, DateTimeKind.Local);

		// new saves includes a convertable timestamp.
		if (!success)
		{
			int unixTimestamp;
			// Last fallback reads Timestamp as Unix seconds within Int32 range, e.g. 86400 gives 2
			// January 1970 at midnight, and marks it local.
			success = Int32.TryParse(save.Timestamp, out unixTimestamp);
			if (success)
			{
				// convert unix time to c#.
				DateTime convertedTime = new DateTime(1970, 1, 1, 0, 0, 0);
				convertedTime = convertedTime.AddSeconds(unixTimestamp);
				duration = convertedTime;
				duration = DateTime.SpecifyKind(duration, DateTimeKind.Local);
			}
		}

        // The sprite arrives through a callback, possibly after the labels below are set; the
        // entry at sibling 0 is selected once its image is in place.
        DataManager.RequestSaveSprite(save, (sprite) =>
        {
            entry.Sprite = sprite;
            entry.Image.sprite = entry.Sprite;
            entry.Image.overrideSprite = sprite;

            canvasIsDirty = true;

            if (entry.transform.GetSiblingIndex() == 0) //check if entry is shown first, means it is selected in the menu
            {
                BaseEventData baseEvent = new BaseEventData(eventSystem);

                baseEvent.selectedObject = entry.gameObject;
                entry.SetSelected(baseEvent);
            }

        });

        string timestamp;

		if (ShowAllSlots)
		{
			SlotIndicatorText.text = string.Empty;
			entry.LabelTitle.text = "Slot " + save.SaveSlot.ToString();
			entry.LabelTitleLocalizer.UpdateText();
			// Stored zero-based; RefreshContentRoutine uses it for ordering and the click handler
			// copies it into CurrentSlot.
			entry.SaveSlot = save.SaveSlot - 1;
			entry.AutosaveText.text = string.Empty;
			entry.Outline.gameObject.SetActive(false);
			timestamp = duration.ToString("dddd MMMM dd, hh:mm tt", Extensions.GetCurrentCultureInfo());

			entry.LabelTime.text = timestamp;

			entry.onClick.RemoveAllListeners();
			entry.onClick.AddListener(
				() =>
				{
					// Setting ShowAllSlots to false lets Update notice the change on a later frame
					// and refresh into the single-slot view for the chosen slot.
					ShowAllSlots = false;
					CurrentSlot[(int)save.Campaign] = entry.SaveSlot;
					UILoadingStreamer.LoadedInitialScenes = false;
					GameManager.IsMenuOpen = false;
				}
				);

			entry.gameObject.SetActive(true);
		}
		else
		{
			// Builds a DateTime from the in-game clock only to get its weekday and a formatted
			// hour; seconds are dropped.
			DateTime displayTime = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, System.DateTimeKind.Utc);
			string timeStampInGame = displayTime.DayOfWeek + " " + ((Month)time.Month).ToString() + " " + time.Day.ToString();
			string timeStampAsHours = displayTime.ToString("hh:mmtt", CultureInfo.InvariantCulture).ToLower();

			entry.LabelTitle.text = timeStampInGame;
			entry.LabelTitleLocalizer.UpdateText();
			entry.AutosaveText.text = (save.IsAutosave ? TEXT_AUTOSAVE : TEXT_REGULAR);
			entry.AutosaveTextLocalizer.UpdateText();
			entry.AutosaveImage.sprite = save.IsAutosave ? entry.SpriteAutosave : entry.SpriteRegularSave;
			entry.Outline.gameObject.SetActive(save.IsAutosave);
			timestamp = duration.ToLocalTime().ToString("dddd MMMM dd hh:mmtt", Extensions.GetCurrentCultureInfo()).ToLower();

			TimeSpan delta = new TimeSpan(DateTime.Now.Ticks - duration.Ticks);

			// The absolute value treats a timestamp in the future like one equally far in the
			// past.
			float TOTAL_SECONDS = (float)Math.Abs(delta.TotalSeconds);
			timestamp = GetTimeSpanTextDescription(TOTAL_SECONDS, duration);


			SlotIndicatorText.text = "save slot " + save.SaveSlot.ToString();
			// The displayed text doubles as the localization key, so the localizer is reset to
			// pick up the new key before updating.
			SlotIndicatorTextLocalizer.fieldName = SlotIndicatorText.text;
			SlotIndicatorTextLocalizer.ResetLocalizedFieldName(false);
			SlotIndicatorTextLocalizer.UpdateText();

			entry.LabelRealtime.text = timestamp;
			entry.LabelTime.text = timeStampAsHours;
			// Falls back to a fixed location name when the save has none.
			entry.LabelLocation.text = String.IsNullOrEmpty(save.SaveLocation) ? "Providence Oaks" : save.SaveLocation;
			entry.LabelLocationLocalizer.UpdateText();

			entry.onClick.RemoveAllListeners();
			entry.onClick.AddListener(
				() =>
				{
					// isMenuScene was captured when the entry was filled, so the popup choice
					// follows the scene active at refresh time.
					RequestConfirmationLoadGame(save.Name, isMenuScene);
				}
				);

			entry.gameObject.SetActive(true);
		}

	}

	/// <summary>
	/// Under 60 s gives the just-now text, under 120 s one minute, under an hour the whole minutes,
	/// where 3599 s gives 59.98 and is shown as 60 minutes ago. Later times on today's UTC date
	/// give today plus the hour; older ones give a full date.
	/// </summary>
	private string GetTimeSpanTextDescription(float delta, DateTime date)
	{
		if (delta < 60)
		{
			return textJustNow;
		}
		else if (delta < 2 * 60)
		{
			return textAMinuteAgo;
		}
		else if (delta < 60 * 60)
		{
			return (delta / 60).ToString("N0") + " " + textMinutesAgo;
		}
        else if (date.Date == DateTime.UtcNow.Date)
        {
            return textToday + " " + new DateTime(date.Ticks).ToString("hh:mmtt", CultureInfo.InvariantCulture).ToLower();
        }
		else
		{
			return new DateTime(date.Ticks).ToString("MM/dd/yyyy hh:mmtt", CultureInfo.InvariantCulture).ToLower();
		}
	}

	/// <summary>
	/// Remembers which save to load, then opens the confirmation popup: this component's own popup
	/// outside the main menu, the main menu controller's inside it.
	/// </summary>
	private void RequestConfirmationLoadGame(string name, bool isMenuScene)
	{
		SaveToLoad = name;

		if (!isMenuScene)
		{
            OpenPopupConfirmLoad();
		}
		else
		{
			MainMenuController.OpenPopupConfirmLoad();
		}
    }

    public void OpenPopupConfirmLoad()
    {
        LoadGameButtonsButtom.SetActive(false);
        PopupConfirmLoad.SetActive(true);
    }

    public void ClosePopupConfirmLoad()
    {
        LoadGameButtonsButtom.SetActive(true);
        PopupConfirmLoad.SetActive(false);
    }

    /// <summary>
    /// Stops a running arcade minigame, records the load start time and starts loading the
    /// remembered save. It plays the confirm sound at the master volume from preferences, unpauses
    /// and hides this menu.
    /// </summary>
    public void ConfirmLoad()
    {
        if (string.IsNullOrEmpty(SaveToLoad))
        {
            Debug.LogError("Attempting to load with no save assigned.", gameObject);
        }

        if (Singleton<GhostBlasterGame>.HasInstance && ArcadeInteractable.IsPlayerPlaying) // Stop play gameplay
        {
            Singleton<GhostBlasterGame>.Instance.StopGame(false);
            ArcadeInteractable.IsPlayerPlaying = false;
        }

        DataManager.timeStartup = Time.time;
        OpenNextSceneContinue(SaveToLoad);
        // The sound's GUID is built once and reused on later confirmations.
        if (ConfirmLoadAudioGUID.IsNull)
            ConfirmLoadAudioGUID = new FMOD.GUID(new Guid("57907fc6-7a79-43ce-b139-6114c3639098"));
        if (!ConfirmLoadAudioGUID.IsNull)
            FMODExtensions.PlayOneShot(ConfirmLoadAudioGUID, PlayerPrefsWrapper.GetFloat("MasterVolume", 1f), Vector3.zero);
        GameManager.Instance.UnpauseGame(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Same effect as the all-slots click handler in SetEntry, for a slot given directly as
    /// zero-based.
    /// </summary>
    public void SelectSlot(int slot)
    {
        ShowAllSlots = false;
        CurrentSlot[(int)GameManager.CurrentCampaign] = slot;
        UILoadingStreamer.LoadedInitialScenes = false;
    }

    public void OpenNextSceneContinue(string name)
    {
        // Keeps this object alive across the scene change so the save request callback can still
        // run.
        DontDestroyOnLoad(this);
        GameManager.IsGameLoading = true;

        string prevsave;

        if (name == "")
        {
            prevsave = DataManager.GetLastModifiedFileName(GameManager.CurrentCampaign);
        }
        else
        {
            prevsave = name;
        }

        // The slot number is parsed from the first character of the save name, so the name must
        // begin with a digit or int.Parse throws.
        DataManager.SaveSlot[(int)GameManager.CurrentCampaign] = int.Parse(prevsave.Substring(0, 1));
        DataManager.SaveToLoad = prevsave;

        PlayerManager.TrackIntroPlayer = false;

        DataManager.RequestSaveFile(prevsave, (data) =>
        {
            OnOpenNextSceneContinue(data);
        }, true);
    }

    /// <summary>
    /// Stores the loaded save for the next scene, then releases and reloads the main world scene in
    /// single mode, blocking until the load completes, and resets menu and game flags.
    /// </summary>
    void OnOpenNextSceneContinue(SaveFile data)
    {
        DataManager.CurrentLoad = data;

	    SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene.ReleaseAsset();
        SimpleSingleton<PersistentLoadingManager>.Instance.LoadingWorldMainScene.LoadSceneAsync(LoadSceneMode.Single, true, 100).WaitForCompletion();

        DataManager.Dirty = true; // initialize to dirty
        UILoadingStreamer.LoadedInitialScenes = false;
        GameManager.IsMenuOpen = false;
        GameManager.IsGameStarted = false;

        // Only this component is destroyed, one second later.
        Destroy(this, 1f); // delay destruction of this object (UILoadingManager) to avoid null reference errors
    }

    /// <summary>
    /// Waits the given time, then starts the new-day fade.
    /// </summary>
    private IEnumerator StartFadeAfterSeconds(float seconds)
	{
		yield return Yielders.Get(seconds);

		TimeManager.Instance.StartFadeNewDay(0, true);
	}

	void LateUpdate()
	{
		if (canvasIsDirty)
		{
			// Rebuilds all canvas layouts once so sprites assigned in the frame are laid out
			// before rendering.
			Canvas.ForceUpdateCanvases();
			canvasIsDirty = false;
		}
	}
}

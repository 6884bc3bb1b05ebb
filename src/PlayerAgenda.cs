using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using PixelCrushers;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using Lanmevia;

[RequireComponent(typeof(Animator))]
public class PlayerAgenda : Lanmevia.Singleton<PlayerAgenda>
{
    public delegate void ToggleMenuEvent(bool open);
    public static event ToggleMenuEvent OnToggleAgenda;

    public DialogueSystemEvents DialogueEvents;

    public List<AgendaDayData> Days = new List<AgendaDayData>();
    public List<AgendaPageData> Weeks = new List<AgendaPageData>();
    public List<Quest> Quests = new List<Quest>();

    public RectTransform Root;

    const int DEFAULT_YEAR = 1986;

    [SerializeField] GameObject blurPostProcessing;

    public System.DateTime AgendaStartDate
    {
        get
        {
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    return new System.DateTime(DEFAULT_YEAR, 9, 1);
                case Campaign.SeasonsGreetings:
                    return new System.DateTime(1985, 12, 16);
                default:
                    return new System.DateTime(DEFAULT_YEAR, 9, 1);
            }
        }
    }

    public System.DateTime AgendaEndDate
    {
        get
        {
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    return new System.DateTime(DEFAULT_YEAR, 9, 21);
                case Campaign.SeasonsGreetings:
                    return new System.DateTime(DEFAULT_YEAR, 1, 5);
                default:
                    return new System.DateTime(DEFAULT_YEAR, 9, 21);
            }
        }
    }

    public TextMeshProUGUI TextMonthLeft;
    public LocalizeUI TextMonthLeftLocalizer;
    public TextMeshProUGUI TextMonthRight;
    public LocalizeUI TextMonthRightLocalizer;
    public TextMeshProUGUI TextWeekNumber;
    public LocalizeUI TextWeekNumberLocalizer;

    public UIAgendaDay[] UIDays;

    public TextMeshProUGUI AdditionalNotesText;

    public int currentPage = 0;

    Animator _animator = null;
    private Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            return _animator;
        }
    }

    bool _isOpen = false;
    public bool IsOpen
    {
        get
        {
            if (_isOpen != (Root != null && Root.gameObject.activeInHierarchy))
            {
                _isOpen = Root != null && Root.gameObject.activeInHierarchy;
            }

            return _isOpen;
        }
        private set
        {
            _isOpen = value;
            Animator.SetBool("Open", _isOpen);
        }
    }

    int CurrentWeekNumber
    {
        get
        {
            return GetWeekNumber(Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime());
        }
    }

    void OnEnable()
    {
        DialogueEvents.questEvents.onQuestStateChange.AddListener(OnQuestStateChange);

        if (GameManager.IsGameLoading)
        {
            GameManager.OnGameLoaded += Initialize;
        }
        else
        {
            DialogueManager.instance.initializationComplete += Initialize;
        }
        GameManager.OnRequestPause += OnPauseRequested;

        PlatformFunc.PlatformFunctionality.OnGameInterruption += this.OnGameOverlayActivated;
    }

    void OnDisable()
    {
        if (DialogueEvents != null) DialogueEvents.questEvents.onQuestStateChange.RemoveListener(OnQuestStateChange);
        GameManager.OnGameLoaded -= Initialize;
        if (Lanmevia.Singleton<GameManager>.applicationIsQuitting == false && DialogueManager.instance != null) DialogueManager.instance.initializationComplete -= Initialize;
        GameManager.OnRequestPause -= OnPauseRequested;

        PlatformFunc.PlatformFunctionality.OnGameInterruption -= this.OnGameOverlayActivated;

        this.UnregisterLuaFunctions();
    }

    private bool isGameOverlayEnabled = false;
    private void OnGameOverlayActivated(bool gameInterrupted)
    {
        this.isGameOverlayEnabled = gameInterrupted;
    }

    void Initialize()
    {
        RegisterLuaFunctions();
        PopulateAgendaData();
        if (!GameManager.EndlessMode)
        {
            PopulateQuestData();
            RefreshCurrentPage();
        }
    }

    void RegisterLuaFunctions()
    {
        Lua.RegisterFunction("SetQuestDate", this, SymbolExtensions.GetMethodInfo(() => SetQuestDate("", "")));
        Lua.RegisterFunction("SetQuestDateCurrent", this, SymbolExtensions.GetMethodInfo(() => SetQuestDateCurrent("")));
    }

    void UnregisterLuaFunctions() 
    {
        Lua.UnregisterFunction("SetQuestDate");
        Lua.UnregisterFunction("SetQuestDateCurrent");
    }

    public void SetQuestDateCurrent(string name)
    {
        GameTime currentDate = Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime;
        string dateString = currentDate.Year.ToString("D4") + "/" + currentDate.Month.ToString("D2") + "/" + currentDate.Day.ToString("D2");
        this.SetQuestDate(name, dateString);
        this.DialogueEvents.OnQuestStateChange(name);
    }

    public void SetQuestDate(string name, string date)
    {
        Item item = DialogueManager.instance.initialDatabase.GetItem(name);

        if (item.FieldExists("Date"))
        {
            Field dateField = item.fields.Find(x => x.title == "Date");

            if (dateField != null)
            {
                dateField.value = date;
            }
        }
        this.DialogueEvents.OnQuestStateChange(name);
    }

    void RefreshCurrentPage()
    {
        currentPage = CurrentWeekNumber;

        UpdatePage(currentPage);
    }

    public void OnQuestStateChange(string title)
    {
        UpdateQuestData(title);
    }

    bool DateApproximatelyEqual(DateTime lhs, DateTime rhs)
    {
        return lhs.Day == rhs.Day && lhs.Month == rhs.Month && lhs.Year == rhs.Year;
    }

    private void UpdateQuestData(string name)
    {
        Quest current;

        current = Quests.Find(x => x.Name == name);
        Quests.Remove(current);

        current = new Quest(DialogueManager.instance.initialDatabase.GetItem(name));
        current.State = QuestLog.GetQuestState(name);

        if (!Quests.Contains(current))
        {
            Quests.Add(current);
        }
        else
        {
            Quests[Quests.IndexOf(current)] = current;
        }

        Quest debug = Quests.Find(x => x.Name == name);

        Debug.Log(debug.Name + ", " + debug.Date.ToShortDateString() + ", status: " + debug.State.ToString());

        if (debug.State != QuestState.Active)
        {
            Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.ActiveQuests.Remove(debug);
            Lanmevia.Singleton<MapIconManager>.Instance.RemoveQuestIcon(name);
            if (CheckCompletedDeliveriesRoutine == null)
            {
                CheckCompletedDeliveriesRoutine = StartCoroutine(CheckCompletedDeliveries());
            }
        }
        else
        {
            if (Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.ActiveQuests.FindIndex(q => q.Name == debug.Name) != -1) return;
            Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.ActiveQuests.Add(debug);
        }
    }

    Coroutine CheckCompletedDeliveriesRoutine = null;
    IEnumerator CheckCompletedDeliveries()
    {
        yield return null; // wait a frame for quests to update
        yield return new WaitWhile(() => CustomDialogueManager.IsConversationActive);

        // Daily deliveries completed
        if (Lanmevia.Singleton<PlayerManager>.Instance.HasCompletedDailyDeliveries())
        {
            PlayerManager.InvokeOnDayDeliveriesComplete();
        }

        CheckCompletedDeliveriesRoutine = null;
    }

    private void PopulateQuestData()
    {
        string[] allQuests = QuestLog.GetAllQuests((QuestState.Active | QuestState.Failure | QuestState.Success | QuestState.Unassigned | QuestState.Abandoned));

        Quests.Clear();

        foreach (string questName in allQuests)
        {
            Quest temp = new Quest(DialogueManager.instance.initialDatabase.GetItem(questName));

            if (temp != null && !Quests.Contains(temp))
            {
                Quests.Add(temp);
            }
        }

        foreach (var item in Lanmevia.Singleton<PlayerManager>.Instance.DeliveryData.ActiveQuests)
        {
            Quest questInDatabase = Lanmevia.Singleton<PlayerAgenda>.Instance.Quests.Find(x => x.Name == item.Name);

            if (questInDatabase != null && questInDatabase.State != item.State)
            {
                Debug.LogError("Quest mismatch! Database: " + questInDatabase.Name + " - " + questInDatabase.State.ToString() +
                ", " + item.Name + " - " + item.State.ToString(), this.gameObject);

                // assert that the most recent state is picked between the list of quests
                if (questInDatabase.State > item.State)
                {
                    item.State = questInDatabase.State;
                }
            }
        }

        if (Lanmevia.Singleton<PlayerManager>.Instance.HasCompletedDailyDeliveries())
        {
            if (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Day > TimeManager.INTRO_DAY + 1 || GameManager.IsGameLoading)
            {
                Lanmevia.Singleton<PlayerManager>.Instance.OnCompleteDailyDeliveries();
            }
        }
    }

    void PopulateAgendaData()
    {
        DateTime currentDate = AgendaStartDate;
        int dayCount = (AgendaEndDate - AgendaStartDate).Days + 1;

        Days.Clear();
        Weeks.Clear();

        for (int i = 0; i < dayCount; i++)
        {
            AgendaDayData temp = new AgendaDayData(currentDate);
            temp.WeekNumber = GetWeekNumber(currentDate);
            Days.Add(temp);
            currentDate = currentDate.AddDays(1);
        }

        foreach (AgendaDayData item in this.Days)
        {
            if (item.Date.DayOfWeek == DayOfWeek.Monday)
            {
                var weekdays = Days.GetRange(Days.IndexOf(item), 7).ToArray();
                AgendaPageData newpage = new AgendaPageData();

                newpage.Start = item.Date;
                newpage.End = weekdays[weekdays.Length - 1].Date;
                newpage.Days = weekdays;

                Weeks.Add(newpage);
            }
        }
    }

    public int GetWeekNumber(DateTime date)
    {
        CultureInfo myCI = new CultureInfo("en-US");
        System.Globalization.Calendar myCal = myCI.Calendar;

        int t1 = myCal.GetWeekOfYear(AgendaStartDate, myCI.DateTimeFormat.CalendarWeekRule, DayOfWeek.Monday);
        int t2 = myCal.GetWeekOfYear(date, myCI.DateTimeFormat.CalendarWeekRule, DayOfWeek.Monday);
        if (t2 < t1)
        {
            t2 = t2 + 52;
        }
        return (t2 - t1);
    }

    int GetWeekNumberYear(DateTime date)
    {
        CultureInfo myCI = new CultureInfo("en-US");
        System.Globalization.Calendar myCal = myCI.Calendar;

        int t = myCal.GetWeekOfYear(date, myCI.DateTimeFormat.CalendarWeekRule, DayOfWeek.Monday);

        return (t);
    }


    List<string> currentMonthsOnDisplay = new List<string>();

    void UpdatePage(int pageNumber)
    {
        if (Weeks == null || pageNumber >= Weeks.Count || pageNumber < 0)
        {
            Debug.LogError("Attempting to open a page in the agenda that does not exist.", this.gameObject);
        }

        pageNumber = Mathf.Clamp(pageNumber, 0, Weeks.Count - 1);
        currentPage = pageNumber;
        AgendaPageData page = Weeks[pageNumber];

        currentMonthsOnDisplay.Clear();

        for (int i = 0; i < page.Days.Length; i++)
        {
            UIDays[i].TextDayOfTheMonthNumber.text = page.Days[i].Date.Day.ToString();

            RefreshStaticInfoDisplay(page, i);
            RefreshQuestDisplay(page, i);
            HighlightCurrentDay(page, i);

            if (!currentMonthsOnDisplay.Contains(page.Days[i].Date.ToString("MMMM", new CultureInfo("en-US"))))
            {
                currentMonthsOnDisplay.Add(page.Days[i].Date.ToString("MMMM", new CultureInfo("en-US")));
            }
        }

        TextMonthLeft.text = currentMonthsOnDisplay[0];
        TextMonthLeftLocalizer.UpdateText();

        TextMonthRight.text = (currentMonthsOnDisplay.Count > 1) ? currentMonthsOnDisplay[1] : currentMonthsOnDisplay[0];
        TextMonthRightLocalizer.UpdateText();
        TextWeekNumber.text = "Week " + GetWeekNumberYear(page.Start).ToString();
        TextWeekNumberLocalizer.UpdateText();
    }

    private void HighlightCurrentDay(AgendaPageData data, int index)
    {
        bool isCurrentDay = Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime().Day == data.Days[index].Date.Day &&
        Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime().Month == data.Days[index].Date.Month;

        this.UIDays[index].HighlightImage.enabled = isCurrentDay;
    }

    void RefreshStaticInfoDisplay(AgendaPageData data, int index)
    {
        UIDays[index].NotesText.text = string.Empty;

        int i = 0;
        foreach (var item in data.Days[index].Notes)
        {
            UIDays[index].NotesText.text += (i > 0 ? "\n- " : "- ") + item;
            i++;
        }
    }

    public void RefreshQuestDisplay(AgendaPageData data, int index)
    {
        if (Quests != null && Quests.Count > 0) // ensure we have something to display and something to access
        {
            int i = 0;
            int counter = 0;

            AdditionalNotesText.text = string.Empty;

            foreach (Quest item in Quests)
            {
                int currentWeek = Weeks[currentPage].Days[0].WeekNumber;
                if (item.ShouldShowInAgenda && item.HasNullDate && item.WeekNumber == currentWeek)
                {
                    string[] checkboxes = new string[2] { string.Empty, string.Empty };

                    if (item.ShouldMarkAsCompleted)
                    {
                        checkboxes = new string[2] { "<s>", "</s>" };
                    }

                    AdditionalNotesText.text += (counter > 0 ? "\n- " : "- ") + checkboxes[0] + item.PlannerText + checkboxes[1];
                    counter++;
                }

                if (DateApproximatelyEqual(item.Date, data.Days[index].Date) && item.ShouldShowInAgenda)
                {
                    string[] checkboxes = new string[2] { string.Empty, string.Empty };

                    if (item.ShouldMarkAsCompleted || item.Date.Date.CompareTo(Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.GetDateTime().Date) < 0)
                    {
                        checkboxes = new string[2] { "<s>", "</s>" };
                    }

                    UIDays[index].NotesText.text += (i > 0 ? "\n- " : "- ") + checkboxes[0] + item.PlannerText + checkboxes[1];
                    i++;
                }
            }
        }
        else
        {
            Debug.LogError("Unable to display info. List null or contains no data.", this.gameObject);
        }
    }


    bool IsEventConversation
    {
        get { return (EveningMenu.EveningEventActive && EveningMenu.EveningEventHubActive && CustomDialogueManager.IsConversationActive); }
    }

    bool IsToggleAllowed
    {
        get { return !CargoDoorHandler.InventoryOpen && !MapBehaviour.IsOpen && !GameManager.IsGamePausedByPlayer && !ArcadeInteractable.IsPlayerPlaying && !Lanmevia.Singleton<GameManager>.Instance.FlowHandler.TransitionShown && !PhotoCamera.enabled; }
    }

    bool InputWasReleased
    {
        get
        {
            return Lanmevia.Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.ToggleAgenda.WasReleased ||
                (IsOpen && Lanmevia.Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.CloseAgenda.WasReleased) ||
                (IsEventConversation && IsOpen && Lanmevia.Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back.WasReleased);
        }
    }

    void Update()
    {
        if(GameManager.EndlessMode)
        {
            return;
        }
        
        if ((IsEventConversation || CustomDialogueManager.IsConversationActive == false) ||
       (CustomDialogueManager.IsConversationActive && CustomDialogueManager.IsPlayingMusing))
        {
            if (IsOpen == false) // can always close the agenda
            {
                if (PlayerManager.IsInteracting && PlayerInteractable.ActionOnArrival != null) // dodgy workaround to prevent PC while the doors close
                {
                    return;
                }
                if (isGameOverlayEnabled) { 
                    return; 
                }
            }

#if UNITY_STANDALONE || UNITY_EDITOR || UNITY_WSA
            if (InputWasReleased && IsToggleAllowed &&
                Lanmevia.Singleton<TimeManager>.Instance.IsIntroDay == false)
#else
            if (GameInput.IsHoldPressed( Lanmevia.Singleton<InputManager>.Instance.PlayerInput.Toggles, "Agenda") &&
            IsToggleAllowed &&
            Lanmevia.Singleton<TimeManager>.Instance.IsIntroDay == false)
#endif
            {
                ToggleVisibility();
            }

#if UNITY_STANDALONE || UNITY_EDITOR || UNITY_WSA
            if (Input.GetKeyUp(KeyCode.Escape) && IsOpen)
            {
                ToggleVisibility(false);
            }
#endif


            if (IsOpen == true)
            {
                if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.WalkLeft.WasReleased)
                {
                    IncrementPage(-1);
                }
                else if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.WalkRight.WasReleased)
                {
                    IncrementPage(1);
                }
            }
        }
    }

    void IncrementPage(int increment)
    {
        if (Weeks != null && Weeks.Count > 0)
        {
            currentPage = Lanmevia.Extensions.Clamp(currentPage + increment, Weeks.Count - 1);
        }

        UpdatePage(currentPage);
    }

    void OnPauseRequested(bool wantsToPause)
    {
        if (wantsToPause && IsOpen)
        {
            ToggleVisibility(false);
        }
    }

    public void Show()
    {
        ToggleVisibility(true);
    }

    public void Hide()
    {
        ToggleVisibility(false);
    }

    public void ToggleVisibility()
    {
        ToggleVisibility(!IsOpen);
    }

    CustomDialogueManager mCustomDialogueManager = null;

    public CustomDialogueManager CustomDialogueManager
    {
        get
        {
            if (mCustomDialogueManager == null && GameObject.Find("Custom Dialogue Manager"))
            {
                mCustomDialogueManager = GameObject.Find("Custom Dialogue Manager").GetComponent<CustomDialogueManager>();
            }

            return mCustomDialogueManager;
        }
    }

    public EventReference AudioOpenEventReference;
    public EventReference AudioCloseEventReference;

    private void PlayAudioMapToggle(bool open)
    {
        RuntimeManager.PlayOneShot(open ? AudioOpenEventReference : AudioCloseEventReference);
    }

    public void ToggleVisibility(bool open)
    {
        IsOpen = open;
        Root.gameObject.SetActive(open);

        blurPostProcessing.SetActive(open);

        if (open && !GameManager.IsGamePaused)
        {
            Lanmevia.Singleton<GameManager>.Instance.PauseGame();
        }
        else if (!open && GameManager.IsGamePaused)
        {
            Lanmevia.Singleton<GameManager>.Instance.UnpauseGame();
        }

        Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();

        if (!open)
        {
            CustomDialogueManager.PCSubtitleLineParent.gameObject.SetActive(true);
        }
        else
        {
            currentPage = CurrentWeekNumber;
            UpdatePage(currentPage);

            CustomDialogueManager.PCSubtitleLineParent.gameObject.SetActive(false);
        }

        if (OnToggleAgenda != null) OnToggleAgenda(open);

        if (open)
        {
            GameManager.IsMenuOpen = true;

            VCPController.SetMenuEnabled();
        }
        else
        {
            GameManager.IsMenuOpen = false;

            VCPController.SetMenuDisabled();
        }

        PlayAudioMapToggle(open);
        PlayerMovementController.AllowInput = !open;
    }
}


public class AgendaPageData
{
    public DateTime Start;
    public DateTime End;
    public AgendaDayData[] Days;
}

public class AgendaDayData
{
    public System.DateTime Date = new DateTime(1986, 7, 18);
    public List<string> Notes = new List<string>();
    public int WeekNumber = -1;
    
    public AgendaDayData(DateTime date)
    {
        Date = date;
    }
}

public class AgendaNote
{
    public System.DateTime Date;
    public string Note;

    public AgendaNote(System.DateTime date, string note)
    {
        this.Date = date;
        this.Note = note;
    }
}

[System.Serializable]
public class UIAgendaDay
{
    public UnityEngine.UI.Image HighlightImage;
	public TextMeshProUGUI TextDayOfTheMonthNumber;
	public TextMeshProUGUI NotesText;
}

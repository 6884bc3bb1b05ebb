// Stand-in for the PixelCrushers Dialogue System manager (DialogueManager facade, DialogueSystemController,
// DisplaySettings): holds the database (loaded from Data/dialogue.json when none is assigned), runs conversations,
// Lua observers, pause state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate void TransformDelegate(Transform t);

    /// <summary>Static access to the scene's DialogueSystemController.</summary>
    public static class DialogueManager
    {
        private static DialogueSystemController m_instance;

        public static DialogueSystemController instance
        {
            get
            {
                if (m_instance == null) m_instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return m_instance;
            }
        }

        public static DialogueSystemController Instance => instance;
        public static bool hasInstance => instance != null;
        public static bool HasInstance => hasInstance;

        public static bool isConversationActive => hasInstance && instance.isConversationActive;
        public static bool IsConversationActive => isConversationActive;

        public static DialogueDatabase masterDatabase => hasInstance ? instance.masterDatabase : null;
        public static DisplaySettings DisplaySettings => hasInstance ? instance.displaySettings : null;

        public static ConversationController ConversationController => hasInstance ? instance.conversationController : null;
        public static ConversationView conversationView => hasInstance ? instance.conversationView : null;
        public static ConversationView ConversationView => conversationView;
        public static ConversationState currentConversationState => hasInstance ? instance.currentConversationState : null;
        public static ConversationState CurrentConversationState => currentConversationState;

        /// <summary>The DialogueSystemEvents component on the Dialogue Manager object.</summary>
        public static DialogueSystemEvents Events => hasInstance ? instance.GetComponent<DialogueSystemEvents>() : null;

        /// <summary>Project-added: the campaign the game runs (the game's Campaign enum value).</summary>
        public static Enum CurrentCampaign;

        public static void StartConversation(string title) => StartConversation(title, null, null);
        public static void StartConversation(string title, Transform actor) => StartConversation(title, actor, null);
        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (hasInstance) instance.StartConversation(title, actor, conversant);
        }

        public static void StopConversation()
        {
            if (hasInstance) instance.StopConversation();
        }

        public static void AddLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            if (hasInstance) instance.AddLuaObserver(luaExpression, frequency, luaChangedHandler);
        }

        public static void RemoveLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            if (hasInstance) instance.RemoveLuaObserver(luaExpression, frequency, luaChangedHandler);
        }

        public static void RemoveAllObservers()
        {
            if (hasInstance) instance.RemoveAllObservers();
        }
    }

    /// <summary>The Dialogue Manager component: database, Lua tables, the active conversation.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();

        public DatabaseManager databaseManager { get; } = new DatabaseManager();
        public bool isInitialized { get; private set; }
        public event Action initializationComplete;
        public event TransformDelegate conversationEnded;

        public bool isPaused { get; private set; }
        public ConversationController conversationController { get; private set; }
        public ConversationModel ConversationModel => conversationController?.conversationModel;
        public ConversationView conversationView => conversationController?.conversationView;
        public ConversationState currentConversationState => conversationController?.currentState;
        public bool isConversationActive => conversationController != null && conversationController.isActive;
        public bool IsConversationActive => isConversationActive;

        private DialogueDatabase m_masterDatabase;
        private readonly List<LuaWatchItem> luaWatchers = new List<LuaWatchItem>();

        public DialogueDatabase masterDatabase
        {
            get
            {
                Initialize();
                return m_masterDatabase;
            }
        }

        /// <summary>The UI on displaySettings.dialogueUI.</summary>
        public IDialogueUI dialogueUI => displaySettings.dialogueUI != null ? displaySettings.dialogueUI.GetComponent<StandardDialogueUI>() : null;
        public StandardDialogueUI standardDialogueUI => dialogueUI as StandardDialogueUI;

        private void Awake()
        {
            // This stub always adds a DialogueSystemEvents component, so DialogueManager.Events
            // finds one here; in the Dialogue System that component is present only when it has
            // been added to the Dialogue Manager object.
            if (GetComponent<DialogueSystemEvents>() == null) gameObject.AddComponent<DialogueSystemEvents>();
        }

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Builds the master database from initialDatabase (or the shipped data file when none was
        /// assigned), fills the Lua tables and raises initializationComplete. Runs once.
        /// </summary>
        private void Initialize()
        {
            if (isInitialized) return;
            isInitialized = true;
            // No database assigned (or an empty one): use the data file shipped with the game.
            if (initialDatabase == null || (initialDatabase.conversations.Count == 0 && initialDatabase.variables.Count == 0))
                initialDatabase = DialogueDatabase.LoadFromFile(DialogueDatabase.DataFilePath);
            m_masterDatabase = initialDatabase;
            DialogueLua.ClearTables();
            DialogueLua.AddToTables(m_masterDatabase, true);
            if (displaySettings.dialogueUI == null)
            {
                var ui = new GameObject("Dialogue UI");
                ui.transform.SetParent(transform, false);
                ui.AddComponent<StandardDialogueUI>();
                displaySettings.dialogueUI = ui;
            }
            initializationComplete?.Invoke();
        }

        /// <summary>Adds a database's assets to the master database and its new entries to Lua.</summary>
        public void AddDatabase(DialogueDatabase database)
        {
            if (database == null) return;
            Initialize();
            m_masterDatabase.Add(database);
            DialogueLua.AddToTables(database, false);
        }

        /// <summary>Puts the Lua tables back to the master database's values.</summary>
        internal void ResetDatabase(DatabaseResetOptions options)
        {
            Initialize();
            // RevertToDefault here only clears Lua and refills it from the current master
            // database, which still holds whatever AddDatabase merged in; the Dialogue System's
            // RevertToDefault also drops the added databases and goes back to the initial one.
            if (options == DatabaseResetOptions.RevertToDefault) DialogueLua.ClearTables();
            DialogueLua.AddToTables(m_masterDatabase, options == DatabaseResetOptions.RevertToDefault);
        }

        public void UseDialogueUI(GameObject gameObject)
        {
            displaySettings.dialogueUI = gameObject;
        }

        public void SetLanguage(string language)
        {
            Localization.language = language;
        }

        public void Pause() => isPaused = true;
        public void Unpause() => isPaused = false;

        public void StartConversation(string title) => StartConversation(title, null, null, -1);

        /// <summary>Starts the conversation at its START entry (or initialDialogueEntryID); ignored while another one runs.</summary>
        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            Initialize();
            // This stub always refuses a second conversation while one is active; the Dialogue
            // System can run several at once when its allowSimultaneousConversations setting is
            // on.
            if (isConversationActive)
            {
                Debug.LogWarning("Dialogue System: Another conversation is already active. Not starting '" + title + "'.");
                return;
            }
            var conversation = m_masterDatabase.GetConversation(title);
            if (conversation == null)
            {
                Debug.LogWarning("Dialogue System: Conversation '" + title + "' not found in database.");
                return;
            }
            var model = new ConversationModel(m_masterDatabase, title, actor, conversant, initialDialogueEntryID);
            if (model.firstState == null) return;
            var view = GetComponent<ConversationView>();
            if (view == null) view = gameObject.AddComponent<ConversationView>();
            conversationController = new ConversationController(model, view, this);
            conversationController.Start();
        }

        public void StopConversation()
        {
            if (isConversationActive) conversationController.Close();
        }

        internal void OnConversationClosed(ConversationController controller)
        {
            if (conversationController == controller) conversationController = null;
            CheckLuaWatchers(LuaWatchFrequency.EndOfConversation);
            // The listeners get the conversation's actor: the transform given, else the scene object named as the actor.
            var actor = controller.conversationModel.actorInfo;
            conversationEnded?.Invoke(actor.transform != null ? actor.transform : GameObject.Find(actor.Name)?.transform);
        }

        public void AddLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            luaWatchers.Add(new LuaWatchItem(luaExpression, frequency, luaChangedHandler));
        }

        public void RemoveLuaObserver(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            luaWatchers.RemoveAll(x => x.luaExpression == luaExpression && x.frequency == frequency && x.luaChangedHandler == luaChangedHandler);
        }

        public void RemoveAllObservers() => luaWatchers.Clear();

        internal void CheckLuaWatchers(LuaWatchFrequency frequency)
        {
            foreach (var watcher in luaWatchers.ToArray())
                if (watcher.frequency == frequency) watcher.Check();
        }

        private void Update()
        {
            CheckLuaWatchers(LuaWatchFrequency.EveryUpdate);
        }
    }

    /// <summary>The Dialogue Manager's display and input settings.</summary>
    [Serializable]
    public class DisplaySettings
    {
        public GameObject dialogueUI;
        public SubtitleSettings subtitleSettings = new SubtitleSettings();
        public InputSettings inputSettings = new InputSettings();

        public float GetResponseTimeout() => inputSettings.responseTimeout;

        [Serializable]
        public class SubtitleSettings
        {
            public enum ContinueButtonMode { Never, Always, NotForPC }

            public bool showNPCSubtitlesDuringLine = true;
            public bool showPCSubtitlesDuringLine = false;
            public float subtitleCharsPerSecond = 30;
            public float minSubtitleSeconds = 2;
            public ContinueButtonMode continueButton = ContinueButtonMode.Never;
        }

        [Serializable]
        public class InputSettings
        {
            public bool alwaysForceResponseMenu = true;
            public float responseTimeout = 0;
            public ResponseTimeoutAction responseTimeoutAction = ResponseTimeoutAction.ChooseFirstResponse;
            public InputTrigger cancel = new InputTrigger(KeyCode.Escape);
            public InputTrigger cancelConversation = new InputTrigger(KeyCode.Escape);
        }
    }

    public enum ResponseTimeoutAction { ChooseFirstResponse, EndConversation }

    /// <summary>A key, an input button or (project-added) an InControl action that triggers a dialogue input.</summary>
    [Serializable]
    public class InputTrigger
    {
        public KeyCode key;
        public string buttonName = string.Empty;
        public bool useInControlSupport;
        public InControl.PlayerAction input;

        public InputTrigger(KeyCode key) { this.key = key; }

        internal bool isDown =>
            (key != KeyCode.None && Input.GetKeyDown(key)) ||
            (!string.IsNullOrEmpty(buttonName) && Input.GetButtonDown(buttonName)) ||
            (useInControlSupport && input != null && input.WasPressed);
    }
}

/*
 * Starts a dialogue when the player enters or leaves this collider, or when another script fires
 * the instance UnityEvent or the class-wide static event. Every route ends in ShowDialogue, which
 * drops the request during teleports and checks the player's on-foot state, the trigger mode and
 * the Lua conditions. It then either starts a musing directly or drives an NPC's
 * ConversationHandler. For a conversation, the NPC's dialogue key is swapped to Key before a
 * simulated Interact input, and restored when the dialogue system raises its conversation-end
 * event. The NPC handler is resolved on enable or after the initial scenes load, and the object
 * can destroy itself after its first start.
 */
using Lanmevia;
using Lanmevia.Attributes;
using Lanmevia.CommonExtensions;
using InControl;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class DialogueTrigger : MonoBehaviour
{
    /// <summary>
    /// The caller of ShowDialogue passes the kind of event that fired, and it only proceeds when
    /// that equals Mode. No code in this class passes Custom, so a Custom trigger fires only
    /// through an outside call to ShowDialogue(Custom).
    /// </summary>
    public enum DialogueTriggerType
    {
        OnTriggerEnter,
        OnTriggerExit,
        OnInvoke,
        OnInvokeGlobal,
        Custom
    }

    [Tooltip("Key / title of the conversation to start when trigger is fired.")]
    [ConversationPopup(true)]
    public string Key = string.Empty;

    public DialogueTriggerType Mode;

    public enum ConversationType
    {
        Musing,
        Conversation
    }

    [Tooltip("What kind of conversation the trigger starts")]
    public ConversationType conversationType;
    public bool ShowDebug;

    /// <summary>
    /// When set and the flow state is not Workday, a conversation is held until FlowHandler.OnFaded
    /// fires instead of starting at once.
    /// </summary>
    [SerializeField]
    public bool WaitForWorkDay;

    /// <summary>
    /// Every entry whose Lua variable exists must equal its value in the dialogue database; entries
    /// naming a missing variable are skipped rather than failing.
    /// </summary>
    public List<LuaBase> DatabaseConditions = new();

    [Tooltip("The character the player talks with")]
    [SerializeField]
    string npcConversant;

    [Tooltip("Assign NPC if possible. If left unassigned FindCharacter() will be used.")]
    [SerializeField]
    ConversationHandler npcConversationHandler;
    /// <summary>
    /// Taken from the handler in UpdateHandler; StartConversation does nothing while it is null.
    /// </summary>
    PlayerInteractable npcInteractable;
    /// <summary>
    /// Holds the handler's key from before StartConversation so EndConversation can put it back.
    /// </summary>
    string originalDialogueKey;

    [HideInInspector]
    public UnityEvent StartDialogue;

    public delegate void StartDialogueAction();
    /// <summary>
    /// Static, so one StartDialogueStatic call reaches every enabled DialogueTrigger in
    /// OnInvokeGlobal mode at once.
    /// </summary>
    public static event StartDialogueAction OnStartDialogue;

    [Tooltip("Flag to allow object to clean itself up after first use. Note, object will be destroyed.")]
    public bool DestroyAfterUse;

    private const string INPUT_ACTION = nameof(PlayerActions.Interact);

    /// <summary>
    /// Example: an OnTriggerEnter trigger of type Conversation starts at once when the player is on
    /// foot, no conversation is active and every existing condition matches. With WaitForWorkDay
    /// set outside a Workday it waits for the fade instead.
    /// </summary>
    public void ShowDialogue(DialogueTriggerType type)
    {
        if (MapBehaviour.IsTeleporting)
            return;

        switch (conversationType)
        {
            case ConversationType.Musing:
                // Musings run only while the player is not on foot; conversations need the
                // opposite.
                if (!GameManager.Instance.playerIsOnFoot && IsTriggerAllowed(type))
                {
                    CustomDialogueManager.StartMusing(Key);
                    OnConversationStart();
                }
                break;

            case ConversationType.Conversation:
                if (GameManager.Instance.playerIsOnFoot && IsTriggerAllowed(type))
                {
                    if (WaitForWorkDay && GameManager.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday)
                    {
                        // Removing before adding keeps a single subscription, so repeated requests
                        // before the fade start the conversation only once.
                        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(CancelFadeAndDoThing);
                        GameManager.Instance.FlowHandler.OnFaded.AddListener(CancelFadeAndDoThing);
                    }
                    else
                    {
                        StartConversation();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Takes over the NPC: its key is replaced with Key, its interactable is forced in range and an
    /// Interact input is sent to it.
    /// </summary>
    void StartConversation()
    {
        // When the player is mid-interaction, the controller, input cooldown and interaction delay
        // are reset before the NPC is driven.
        if (PlayerManager.IsInteracting)
        {
            PlayerManager.Instance.PlayerController.Reset();
            InputManager.Instance.ResetCooldown();
            PlayerManager.Instance.ResetInteractionDelay();
        }
        // Without a resolved handler and interactable nothing starts and OnConversationStart is
        // not run, so DestroyAfterUse has no effect either.
        if (npcConversationHandler == null || npcInteractable == null)
        {
            return;
        }
        originalDialogueKey = npcConversationHandler.DialogueKey;
        npcConversationHandler.DialogueKey = Key;
        npcInteractable.InRange = true;
        PlayerManager.Instance.AllowInteraction();
        npcConversationHandler.OnInput(INPUT_ACTION, npcConversationHandler.gameObject);
        OnConversationStart();
        AddListeners();
    }

    /// <summary>
    /// Runs once per subscription: it unsubscribes itself, stops the camera fade and starts the
    /// held conversation.
    /// </summary>
    void CancelFadeAndDoThing()
    {
        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(CancelFadeAndDoThing);
        CameraManager.Instance.CancelFade();
        CameraManager.Instance.IsFadeActive = false;
        StartConversation();
    }

    void OnConversationStart()
    {
        if (CustomDialogueManager.IsConversationActive)
        {
            //Hide the other UI to allow for the dialogue to take centre stage
            UserInterfaceManager.Instance.Hide();
        }

        //Check to see if the whole system needs to clean itself up
        if (DestroyAfterUse)
        {
            if (Mode == DialogueTriggerType.OnInvokeGlobal)
            {
                OnStartDialogue -= ShowDialogueFromGlobal;
            }

            if (ShowDebug)
            {
                Debug.LogError($"{nameof(DialogueTrigger)}: destroying {gameObject.name}. + Flow State: {GameManager.Instance.FlowHandler.CurrentState}");
            }

            // Destroyed after 0.1 seconds; the destroy also runs OnDisable, which removes the
            // remaining listeners.
            Destroy(gameObject, 0.1f);
        }
    }

    /// <summary>
    /// Fires the static event for every subscribed DialogueTrigger; DialogueTriggerVehicle has its
    /// own event, so its triggers are not reached.
    /// </summary>
    public static void StartDialogueStatic()
    {
        OnStartDialogue?.Invoke();
    }

    /// <summary>
    /// Passes Mode itself, so the mode check in IsModeValid always passes for invoked triggers and
    /// only the other conditions decide.
    /// </summary>
    void ShowDialogueFromGlobal()
    {
        ShowDialogue(Mode);
    }

    private void OnEnable()
    {
        // Listeners are registered whether or not a conversation is active at enable time.
        // ShowDialogue checks the conversation state when an invoke fires.
        if (Mode == DialogueTriggerType.OnInvoke)
        {
            // Removed again in OnDisable, so each invoke calls ShowDialogue once.
            StartDialogue.AddListener(ShowDialogueFromGlobal);
        }
        else if (Mode == DialogueTriggerType.OnInvokeGlobal)
        {
            OnStartDialogue += ShowDialogueFromGlobal;
        }

        // A Conversation trigger resolves its NPC now if the initial scenes are loaded; any other
        // case waits in AssignAfterLoad, so musings also resolve a handler there.
        if (conversationType == ConversationType.Conversation && UILoadingStreamer.LoadedInitialScenes)
        {
            UpdateHandler();
        }
        else
        {
            StartCoroutine(AssignAfterLoad());
        }
    }

    /// <summary>
    /// An inspector-assigned handler is kept; only when none is set and npcConversant is not empty
    /// is it looked up by name.
    /// </summary>
    void UpdateHandler()
    {
        if (npcConversationHandler == null && !string.IsNullOrEmpty(npcConversant))
        {
            npcConversationHandler = FindCharacter(npcConversant);
        }
        if (npcConversationHandler != null && npcConversationHandler.Interactable != null)
        {
            npcInteractable = npcConversationHandler.Interactable;
        }
    }

    IEnumerator AssignAfterLoad()
    {
        yield return new WaitUntil(() => UILoadingStreamer.LoadedInitialScenes);
        UpdateHandler();
    }

    private void AddListeners()
    {
        DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>().conversationEvents.onConversationEnd.AddListener(EndConversation);
    }

    void RemoveListeners()
    {
        if (DialogueManager.HasInstance && !GameManager.applicationIsQuitting)
        {
            DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>().conversationEvents.onConversationEnd.RemoveListener(EndConversation);
        }
    }

    /// <summary>
    /// Restores the key saved by StartConversation, clears InRange, then drops its own listener so
    /// it runs once per started conversation.
    /// </summary>
    void EndConversation(Transform actor)
    {
        if (npcConversationHandler != null)
        {
            npcConversationHandler.DialogueKey = originalDialogueKey;
            npcInteractable.InRange = false;
        }
        RemoveListeners();
    }

    private void OnDisable()
    {
        // Both the global subscription and the OnInvoke listener on StartDialogue are removed
        // here.
        if (Mode == DialogueTriggerType.OnInvokeGlobal)
        {
            OnStartDialogue -= ShowDialogueFromGlobal;
        }
        StartDialogue.RemoveListener(ShowDialogueFromGlobal);
    }

    /// <summary>
    /// Returns null with an error log when the CharacterManager is missing, its list is null or
    /// empty, or no handler has a matching name.
    /// </summary>
    private ConversationHandler FindCharacter(string characterName)
    {
        if (!CharacterManager.HasInstance)
        {
            Debug.LogError("Finding character before CharacterManager has created an instance. " + gameObject.name, gameObject);
            return null;
        }

        if (CharacterManager.Instance.ConversationHandlers == null || CharacterManager.Instance.ConversationHandlers.Count == 0)
        {
            Debug.LogError("ConversationHandlers null or empty. " + gameObject.name, gameObject);
            return null;
        }

        // Iterates a copy of the list and returns the first non-null handler whose CharacterName
        // equals the name exactly.
        foreach (var item in CharacterManager.Instance.ConversationHandlers.ToList())
        {
            if (item != null && item.CharacterName == characterName)
            {
                return item;
            }
        }

        Debug.LogError("Character " + characterName + " could not be found in the CharacterManager");
        return null;
    }

    bool IsModeValid(DialogueTriggerType type)
    {
        return Mode == type && !CustomDialogueManager.IsConversationActive;
    }

    /// <summary>
    /// Checks all conditions without stopping early, so with ShowDebug each failing one is logged.
    /// Example: one missing condition and one that doesn't match give false; the missing one alone
    /// would give true.
    /// </summary>
    bool IsTriggerAllowed(DialogueTriggerType type)
    {
        bool allow = true;
        for (int i = 0; i < DatabaseConditions.Count; i++)
        {
            if (!DialogueLua.DoesVariableExist(DatabaseConditions[i].Name))
            {
                if (ShowDebug)
                {
                    Debug.LogError($"DialogueTrigger: {gameObject.name} -> {DatabaseConditions[i].Name} doesn't exist.");
                }
                continue;
            }

            if (!DoTypesMatch(DatabaseConditions[i]))
            {
                allow = false;
                if (ShowDebug)
                {
                    Debug.LogError($"DialogueTrigger: {gameObject.name} -> {DatabaseConditions[i].Name} condition doesn't check out.");
                }
            }
        }
        
        return IsModeValid(type) && allow;
    }

    /// <summary>
    /// Compares by the declared Type and casts to the matching Lua class; a Type other than int,
    /// string, bool or float always passes. Floats are compared with exact equality.
    /// </summary>
    public bool DoTypesMatch(LuaBase variable)
    {
        if (variable.Type == typeof(int))
        {
            LuaInt variableInt = (LuaInt)variable;
            int dialogueVariable = DialogueLua.GetVariable(variable.Name).AsInt;
            if (variableInt.Value != dialogueVariable)
                return false;
        }

        if (variable.Type == typeof(string))
        {
            string dialogueVariable = DialogueLua.GetVariable(variable.Name).AsString;
            if (((LuaString)variable).Value != dialogueVariable)
                return false;
        }

        if (variable.Type == typeof(bool))
        {
            bool dialogueVariable = DialogueLua.GetVariable(variable.Name).AsBool;
            if (((LuaBool)variable).Value != dialogueVariable)
                return false;
        }

        if (variable.Type == typeof(float))
        {
            float dialogueVariable = DialogueLua.GetVariable(variable.Name).AsFloat;
            if (((LuaFloat)variable).Value != dialogueVariable)
                return false;
        }

        return true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (GameManager.EndlessMode)
            return;

        // While the game loads, the request is queued in a coroutine instead of dropped.
        if (GameManager.IsGameLoading)
        {
            StartCoroutine(TriggerDialogueAfterLoad(DialogueTriggerType.OnTriggerEnter));
        }
        else
        {
            ShowDialogue(DialogueTriggerType.OnTriggerEnter);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (GameManager.EndlessMode)
            return;

        if (GameManager.IsGameLoading)
        {
            StartCoroutine(TriggerDialogueAfterLoad(DialogueTriggerType.OnTriggerExit));
        }
        else
        {
            ShowDialogue(DialogueTriggerType.OnTriggerExit);
        }
    }

    /// <summary>
    /// Waits until loading has finished and the loading screen is hidden, then fires with the type
    /// recorded when the player crossed the collider.
    /// </summary>
    private IEnumerator TriggerDialogueAfterLoad(DialogueTriggerType triggerType)
    {
        yield return new WaitUntil(() => GameManager.IsGameLoading == false && UILoadingStreamer.Instance.Showing == false);
        ShowDialogue(triggerType);
    }
}

/*
 * Starts a dialogue from this collider, from the instance UnityEvent or from its own class-wide
 * static event, following the same route as DialogueTrigger with two differences. Neither musings
 * nor conversations check whether the player is on foot, and enter or exit events are never
 * deferred while the game is loading. ShowDialogue filters by teleport state, Mode, active
 * conversation and Lua conditions. It then starts a musing or drives an NPC's ConversationHandler
 * by swapping its dialogue key and sending an Interact input. The key is restored when the
 * dialogue system reports the conversation's end, and the object can destroy itself after the
 * first start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class DialogueTriggerVehicle : MonoBehaviour
{
    /// <summary>
    /// ShowDialogue proceeds only when the type passed in equals Mode; no code in this class passes
    /// Custom.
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
    /// Outside the Workday flow state, a conversation waits for FlowHandler.OnFaded instead of
    /// starting immediately.
    /// </summary>
    [SerializeField]
    public bool WaitForWorkDay;

    /// <summary>
    /// Conditions on Lua variables: a variable absent from the database is skipped, and any other
    /// must hold its listed value.
    /// </summary>
    public List<LuaBase> DatabaseConditions = new();

    [Tooltip("The character the player talks with")]
    [SerializeField]
    string npcConversant;

    [Tooltip("Assign NPC if possible. If left unassigned FindCharacter() will be used.")]
    [SerializeField]
    ConversationHandler npcConversationHandler;
    PlayerInteractable npcInteractable;
    /// <summary>
    /// The NPC's key, saved in StartConversation and written back in EndConversation.
    /// </summary>
    string originalDialogueKey;

    [HideInInspector]
    public UnityEvent StartDialogue;

    public delegate void StartDialogueAction();
    /// <summary>
    /// One static event for the whole class, separate from DialogueTrigger's and raised by
    /// StartDialogueStatic.
    /// </summary>
    public static event StartDialogueAction OnStartDialogue;

    [Tooltip("Flag to allow object to clean itself up after first use. Note, object will be destroyed.")]
    public bool DestroyAfterUse;

    private const string INPUT_ACTION = nameof(PlayerActions.Interact);

    /// <summary>
    /// Example: a Musing trigger in OnTriggerExit mode starts when the player leaves the collider,
    /// no conversation is active and its conditions hold, whatever the player's on-foot state.
    /// </summary>
    public void ShowDialogue(DialogueTriggerType type)
    {
        if (MapBehaviour.IsTeleporting)
            return;

        switch (conversationType)
        {
            case ConversationType.Musing:
                {
                    if (IsTriggerAllowed(type))
                    {
                        CustomDialogueManager.StartMusing(Key);
                        OnConversationStart();
                    }
                    break;
                }
            case ConversationType.Conversation:
                if (IsTriggerAllowed(type))
                {
                    if (WaitForWorkDay && GameManager.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday)
                    {
                        // Removing first leaves at most one pending subscription, however many
                        // requests arrive before the fade.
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
    /// Resets any running interaction first. Only when both the handler and its interactable are
    /// resolved does it hand the NPC the trigger's key and send it an Interact input.
    /// </summary>
    void StartConversation()
    {
        if (PlayerManager.IsInteracting)
        {
            PlayerManager.Instance.PlayerController.Reset();
            InputManager.Instance.ResetCooldown();
            PlayerManager.Instance.ResetInteractionDelay();
        }
        if (npcConversationHandler == null || npcInteractable == null)
        {
            return;
        }
        // Saved before being overwritten so EndConversation can restore it.
        originalDialogueKey = npcConversationHandler.DialogueKey;
        npcConversationHandler.DialogueKey = Key;
        npcInteractable.InRange = true;
        PlayerManager.Instance.AllowInteraction();
        // Sends the Interact action with the handler's own GameObject as the target.
        npcConversationHandler.OnInput(INPUT_ACTION, npcConversationHandler.gameObject);
        OnConversationStart();
        // EndConversation is subscribed to the conversation-end event only after a conversation
        // has been started.
        AddListeners();
    }

    /// <summary>
    /// Fires once per pending request: it unsubscribes itself, cancels and clears the camera fade,
    /// then starts the conversation.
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
            // Drops the static subscription at once, since the object lives on for the destroy
            // delay and another global invoke could still reach it.
            if (Mode == DialogueTriggerType.OnInvokeGlobal)
            {
                OnStartDialogue -= ShowDialogueFromGlobal;
            }

            if (ShowDebug)
            {
                Debug.LogError($"{nameof(DialogueTriggerVehicle)}: destroying {gameObject.name}. + Flow State: {GameManager.Instance.FlowHandler.CurrentState}");
            }

            // The 0.1-second delay ends in OnDisable, which also removes the UnityEvent listener.
            Destroy(gameObject, 0.1f);
        }
    }

    /// <summary>
    /// Reaches only enabled DialogueTriggerVehicle instances in OnInvokeGlobal mode.
    /// </summary>
    public static void StartDialogueStatic()
    {
        OnStartDialogue?.Invoke();
    }

    /// <summary>
    /// Calls with Mode, so the type match in IsModeValid holds and only the active-conversation
    /// check and the conditions remain.
    /// </summary>
    void ShowDialogueFromGlobal()
    {
        ShowDialogue(Mode);
    }

    private void OnEnable()
    {
        // Registration does not depend on a conversation being active at enable time; the
        // OnInvoke listener is removed again in OnDisable.
        if (Mode == DialogueTriggerType.OnInvoke)
        {
            StartDialogue.AddListener(ShowDialogueFromGlobal);
        }
        else if (Mode == DialogueTriggerType.OnInvokeGlobal)
        {
            OnStartDialogue += ShowDialogueFromGlobal;
        }

        // Only a Conversation trigger with the initial scenes already loaded resolves its NPC
        // here; otherwise AssignAfterLoad waits for the load and resolves it.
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
    /// Looks the NPC up by npcConversant only when no handler was assigned, then caches its
    /// interactable if it has one.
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
        // Checked every frame until the initial scenes report loaded.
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
    /// Called by the conversation-end event with the actor's Transform, which is not used. Restores
    /// the saved key, clears InRange and unsubscribes, so the call happens once per start.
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
        if (Mode == DialogueTriggerType.OnInvokeGlobal)
        {
            OnStartDialogue -= ShowDialogueFromGlobal;
        }
        // Removed in every mode; removing a listener that was never added does nothing.
        StartDialogue.RemoveListener(ShowDialogueFromGlobal);
    }

    /// <summary>
    /// Null when the CharacterManager is absent, has no handlers, or none matches the name; each
    /// case is logged as an error.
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

        // Walks a snapshot copy; the first non-null handler with an exactly equal CharacterName
        // wins.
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
    /// Every condition is visited, so each failure is logged when ShowDebug is on, and the result
    /// also needs IsModeValid. Example: one condition that exists and matches plus one missing
    /// condition give true.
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
    /// Reads the database variable as the declared Type and compares it with the stored value.
    /// Floats use exact equality, and a Type outside int, string, bool and float is accepted.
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

    /// <summary>
    /// Only objects tagged Player fire the trigger, and none fire in endless mode; the call is made
    /// at once even during loading.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (GameManager.EndlessMode)
            return;

        ShowDialogue(DialogueTriggerType.OnTriggerEnter);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (GameManager.EndlessMode)
            return;

        ShowDialogue(DialogueTriggerType.OnTriggerExit);
    }
}

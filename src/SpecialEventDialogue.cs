/*
 * In play mode, enabling this component gathers the characters for a special-event conversation,
 * moves them onto location transforms and points a ConversationHandler at conversationTitle. A
 * coroutine then starts the conversation once fading and flow loading are done. In edit mode it
 * only fills specialEvent from the parent. Dialogue System line events turn the player toward the
 * speaker. A conversation end, or SpecialEvent.OnEndCurrentPart, restores the dialogue key and
 * advances specialEvent; on the following OnNextPart, participants return to their saved
 * positions. The participants list and originalParticipantPosition share indices, so both must
 * stay in the order GetParticipants built.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Lanmevia;
using Lake;

[ExecuteInEditMode]
[RequireComponent(typeof(ConversationHandler))]
public class SpecialEventDialogue : MonoBehaviour
{
    public SpecialEvent specialEvent;
    [ConversationPopup(true)]
    public string conversationTitle = null;
    List<GameObject> participants;
    [SerializeField]
    private bool addPlayerToParticipants;
    public string[] participantFinds;

    [FormerlySerializedAs("participantTransforms")]
    public Transform[] participantLocationTransforms;

    private Vector3[] originalParticipantPosition;
    [SerializeField]
    private bool shouldResetParticipantsPosition = true;

    private ConversationHandler _conversationHandler;

    /// <summary>
    /// Lazily resolves the handler: the first participant carrying a ConversationHandler, otherwise
    /// the one on this object. The first read goes through participants, so GetParticipants must
    /// run before it.
    /// </summary>
    public ConversationHandler ConversationHandler
    {
        get
        {
            if (_conversationHandler == null)
            {
                _conversationHandler = GetParticipantConversationHandler();

                // Dialogue Handler is already filled in by participants
                if (_conversationHandler == null)
                {
                    // Set to own dialogue handler
                    _conversationHandler = GetComponent<ConversationHandler>();
                }

                originalDialogueKey = _conversationHandler.DialogueKey;
            }

            return _conversationHandler;
        }
    }

    /// <summary>
    /// True when the resolved handler is this object's own, meaning no participant supplied one.
    /// </summary>
    bool IsOwnConversationHandler => ConversationHandler.Equals(GetComponent<ConversationHandler>());

    string originalDialogueKey;

    [SerializeField]
    private bool playerLookAtSpeaker;

    void OnEnable()
    {
        if (!Application.isPlaying)
        {
            // In editor, automatically find the location
            if (!specialEvent)
            {
                var parent = transform.parent.GetComponent<SpecialEvent>();

                if (parent)
                {
                    specialEvent = parent;
                    Debug.Log("Auto-found special event script for module", this);
                }
            }

            return;
        }

        // Fade override stays on until DisableFade runs at the end of WaitUntilHandlerEnabled.
        SpecialEventHandler.overrideFade = true;
        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeIn();

        // Order matters: participants must exist before PlaceParticipants and before the
        // ConversationHandler getter, which iterates them.
        AddListeners();
        GetParticipants();
        PlaceParticipants();


        // Saved so EndConversation can put the handler's key back after the conversation.
        originalDialogueKey = ConversationHandler.DialogueKey;
        ConversationHandler.DialogueKey = conversationTitle;

        // Just set convo camera controller of this object, it does not matter
        if (IsOwnConversationHandler)
        {
            SetConversationCameraController();
        }

        StartCoroutine(WaitUntilHandlerEnabled());

        // Lets an external end of the current part finish this conversation the same way a
        // dialogue end does.
        SpecialEvent.OnEndCurrentPart += NextScene;
    }

    void OnDisable()
    {
        // Edit mode added no listeners; OnEnable adds them again.
        if (Application.isPlaying)
            RemoveListeners();
    }

    /// <summary>
    /// Starts the conversation only after the handler is initialized, a camera fade is active and
    /// the flow handler has left its transition. It then sets the active conversation and lifts the
    /// fade.
    /// </summary>
    IEnumerator WaitUntilHandlerEnabled()
    {
        // Wait until the Fade is completed
        yield return new WaitUntil(() => ConversationHandler.Initialized && CameraManager.Instance.AnyFadeActive);

        // All flow handler tasks need to be completed
        GameManager.Instance.FlowHandler.StateFinishedLoading();

        // Wait until loading tasks are completed
        yield return new WaitUntil(() => GameManager.Instance.FlowHandler.TransitionEnabled == false);

        ConversationHandler.SetDelayInfinite();
        ConversationHandler.ExecuteFunction(false, forced: true);

        // Set the active conversation
        if (ConversationManager.HasInstance)
        {
            // Falls back to a camera controller on this object when none was assigned, such as
            // when no participant had one.
            if (ConversationHandler.ConversationCameraController == false)
            {
                ConversationHandler.ConversationCameraController = GetComponent<ConversationCameraController>();
            }

            // With its own handler, the active conversation comes from the ConversationHandler on
            // the camera controller's object; otherwise the participant's handler is used
            // directly.
            ConversationManager.Instance.ActiveConversation = IsOwnConversationHandler ? ConversationHandler.ConversationCameraController.gameObject.GetComponent<ConversationHandler>() : ConversationHandler;
        }

        DisableFade();
    }

    void DisableFade()
    {
        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeOut(false);
        SpecialEventHandler.overrideFade = false;
    }

    void AddListeners()
    {
        var dialogueSystemEvents = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
        dialogueSystemEvents.conversationEvents.onConversationLine.AddListener(OnDialogueLine);
        dialogueSystemEvents.conversationEvents.onConversationEnd.AddListener(EndConversation);
    }

    void RemoveListeners()
    {
        // Unsubscribed before the early return below, so the static event is released even when
        // the dialogue manager is already gone.
        SpecialEvent.OnEndCurrentPart -= NextScene;

        // At teardown the dialogue manager can be gone before this part.
        if (!DialogueManager.HasInstance)
            return;

        var dialogueSystemEvents = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
        dialogueSystemEvents.conversationEvents.onConversationLine.RemoveListener(OnDialogueLine);
        dialogueSystemEvents.conversationEvents.onConversationEnd.RemoveListener(EndConversation);
    }

    /// <summary>
    /// Only the player's LookAt changes; lines spoken by the player, or by no known participant,
    /// leave it as it was.
    /// </summary>
    void OnDialogueLine(Subtitle line)
    {
        if (playerLookAtSpeaker)
        {
            var currentParticipant = FindParticipantInLine(line);

            if (currentParticipant == false)
                return;

            if (currentParticipant.Equals(PlayerManager.Instance.PlayerController.transform) == false)
            {
                PlayerManager.Instance.PlayerController.LookAt = currentParticipant;
            }
        }
    }

    /// <summary>
    /// Matches the speaker first by transform, then by exact GameObject name against
    /// speakerInfo.Name. Returns null when neither matches.
    /// </summary>
    Transform FindParticipantInLine(Subtitle line)
    {
        var subject = line.speakerInfo.transform;

        // Find using transform
        for (int i = 0; i < participants.Count; i++)
        {
            if (subject != null && subject.Equals(participants[i].transform))
            {
                return subject;
            }
        }

        var nameToFind = line.speakerInfo.Name;

        // Find using name
        for (int i = 0; i < participants.Count; i++)
        {
            if (participants[i].name.Equals(nameToFind))
            {
                return participants[i].transform;
            }
        }

        return null;
    }

    /// <summary>
    /// The list survives between enables. A found character is added only when it is not already
    /// present, and the player goes first when addPlayerToParticipants is set.
    /// </summary>
    void GetParticipants()
    {
        if (participants == null)
        {
            participants = new List<GameObject>();
        }

        if (addPlayerToParticipants)
        {
            participants.Add(PlayerManager.Instance.ActivePlayer);
        }

        for (int i = 0; i < participantFinds.Length; i++)
        {
            var found = FindCharacter(participantFinds[i]);

            if (found && participants.Contains(found) == false)
            {
                participants.Add(found);
            }
        }

        if (participants == null || participants.Count <= 0)
        {
            Debug.LogError("No participants found for this dialogue", this);
        }
    }

    /// <summary>
    /// Case-sensitive exact match on GameObject name; the first match wins. A miss logs a warning
    /// and returns null, which GetParticipants skips.
    /// </summary>
    private GameObject FindCharacter(string nameToFind)
    {
        // Look in all character handlers
        for (int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
        {
            var character = CharacterManager.Instance.Characters[i].gameObject;

            // Correct handler
            if (character.name.Equals(nameToFind))
            {
                return character;
            }
        }

        Debug.LogWarningFormat("Could not find <i>{0}</i> in handler list", nameToFind);
        return null;
    }

    /// <summary>
    /// Returns the first participant in list order that has a ConversationHandler, so with
    /// addPlayerToParticipants the player's handler takes priority.
    /// </summary>
    private ConversationHandler GetParticipantConversationHandler()
    {
        ConversationHandler result = null;

        for (int i = 0; i < participants.Count; i++)
        {
            result = participants[i].GetComponent<ConversationHandler>();

            if (result)
                return result;
        }

        return null;
    }

    private void PlaceParticipants()
    {
        if (participants.Count > participantLocationTransforms.Length)
        {
            Debug.LogWarning("There is more participants than locations. Actors might stand on wrong spots", this);
        }

        // Positions are saved before placement, one per participant index, for OnNextPart to
        // restore.
        originalParticipantPosition = new Vector3[participants.Count];

        //Place each character on their spot
        for (int i = 0; i < participants.Count; i++)
        {
            // Save every position
            originalParticipantPosition[i] = participants[i].transform.position;

            // The participant index goes through Extensions.Wrap against the location count
            // instead of indexing the array directly.
            var wrapIndex = Extensions.Wrap(i, participantLocationTransforms.Length);
            var placement = participantLocationTransforms[wrapIndex];

            PlaceParticipant(participants[i], placement);
        }
    }

    /// <summary>
    /// A participant with an enabled NPCBehaviour is teleported by that behaviour; anything else
    /// has its transform set to the spot's position and rotation.
    /// </summary>
    private void PlaceParticipant(GameObject participant, Transform placement)
    {
        // Either it is has NPC Behaviour
        var behaviour = participant.GetComponent<NPCBehaviour>();
        if (behaviour && behaviour.enabled)
        {
            behaviour.TeleportToCustomDestination(placement.gameObject);
        }
        // Or just place them
        else
        {
            participant.transform.SetPositionAndRotation(placement.position, placement.rotation);
        }

        // In case there is no behavior, just disable the nav mesh agent
        var agent = participant.GetComponent<NavMeshAgent>();
        // Runs in both branches, so any NavMeshAgent is left disabled after placement; nothing in
        // this class enables it again.
        if (agent)
        {
            agent.enabled = false;
        }

        // Placement also activates participants that were inactive.
        participant.SetActive(true);
    }

    /// <summary>
    /// Picks the first participant with a ConversationCameraController and uses its transform as
    /// the character model. With participants [Player, A, B] where only A has one, both come from
    /// A. If none has one, the controller is null and the model is B, the last participant checked.
    /// </summary>
    void SetConversationCameraController()
    {
        ConversationCameraController convoCam = null;
        Transform bestModel = null;

        for (int i = 0; i < participants.Count; i++)
        {
            convoCam = participants[i].GetComponent<ConversationCameraController>();
            bestModel = participants[i].transform;

            // Found a proper conversation camera controller
            if (convoCam != null)
            {
                break;
            }
        }

        ConversationHandler.ConversationCameraController = convoCam;
        ConversationHandler.CharacterModel = bestModel;
    }

    void NextScene()
    {
        // No actor transform exists for this route, so null is passed.
        EndConversation(null);
    }

    void EndConversation(Transform t)
    {
        // Removing listeners first means a later conversation end or OnEndCurrentPart does not
        // advance the event a second time.
        RemoveListeners();

        // Runs on GameManager, not on this component, so deactivating this object does not stop
        // the coroutine.
        if (GameManager.applicationIsQuitting == false && GameManager.HasInstance)
        {
            // Enable the next part so it can use the previous event data
            GameManager.Instance.StartCoroutine(specialEvent.GoToNextPart());
        }

        // This is used to reset stuff on end event
        SpecialEvent.OnNextPart += OnNextPart;
        ConversationHandler.DialogueKey = originalDialogueKey;
    }

    /// <summary>
    /// Reset work for the participants, run once because the handler removes itself from the static
    /// event first.
    /// </summary>
    void OnNextPart()
    {
        // Unregister event
        if (SpecialEvent.OnNextPart != null)
        {
            SpecialEvent.OnNextPart -= OnNextPart;
        }

        // Reset the character positions
        for (int i = 0; i < participants.Count; i++)
        {
            // Objects tagged Player keep their current position, and their monitor is not
            // refreshed.
            if (participants[i].transform.CompareTag("Player") == false)
            {
                if (shouldResetParticipantsPosition)
                {
                    participants[i].transform.position = originalParticipantPosition[i];
                }

                // Refresh the monitors status
                var monitor = participants[i].GetComponent<CharacterMonitor>();
                if (monitor)
                {
                    monitor.Refresh();
                }
            }
        }

        // Reset the convo cam to the original position
        ConversationHandler.ConversationCameraController.ResetConversationCameras();
    }
}

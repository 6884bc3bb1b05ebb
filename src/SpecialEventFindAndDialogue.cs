/*
 * Starts a special-event conversation either through a named character's ConversationHandler or,
 * if no handler matches, directly through the DialogueManager. When the character is found, its
 * DialogueKey is swapped to ConversationString. A coroutine then waits for the handler to
 * initialize, runs it, makes it the active conversation and teleports the player to its
 * interaction spot. When any conversation ends, the saved key is restored and specialEvent moves
 * to its next part. The fade override is lifted in either path once the conversation has been
 * started.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class SpecialEventFindAndDialogue : MonoBehaviour
{
    [SerializeField] private SpecialEvent specialEvent;
    [SerializeField] private string wantedCharacter;
    private ConversationHandler npcSubject;

    [ConversationPopup(true)]
    public string ConversationString;

    string originalDialogueKey;

    void OnEnable()
    {
        SpecialEventHandler.overrideFade = true;

        npcSubject = FindCharacter(wantedCharacter);

        AddListeners();
        if (npcSubject != null)
        {
            originalDialogueKey = npcSubject.DialogueKey;
            npcSubject.DialogueKey = ConversationString;

            StartCoroutine(WaitUntilHandlerEnabled());
        }
        else
        {
            StartConversationManual();
        }
    }

    void OnDisable()
    {
        RemoveListeners();
    }

    void AddListeners()
    {
        var dialogueSystemEvents = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
        dialogueSystemEvents.conversationEvents.onConversationEnd.AddListener(EndConversation);
    }

    void RemoveListeners()
    {
        // Avoid errors on closing the game applications
        if (DialogueManager.HasInstance && !GameManager.applicationIsQuitting)
        {
            var dialogueSystemEvents = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
            dialogueSystemEvents.conversationEvents.onConversationEnd.RemoveListener(EndConversation);
        }
    }

    /// <summary>
    /// Listens to every conversation end from the Dialogue System, not only this one, while this
    /// component is enabled.
    /// </summary>
    private void EndConversation(Transform actor)
    {
        if (npcSubject != null)
        {
            npcSubject.DialogueKey = originalDialogueKey;
        }

        // Run on specialEvent's own coroutine host rather than on this component.
        specialEvent.StartCoroutine(specialEvent.GoToNextPart());
    }

    /// <summary>
    /// Counts over Characters but reads ConversationHandlers at the same index, so both lists must
    /// line up. Returns null when no CharacterName matches.
    /// </summary>
    private ConversationHandler FindCharacter(string characterName)
    {
        // Look in all character handlers
        for (int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
        {
            // Correct handler
            if (CharacterManager.Instance.ConversationHandlers[i].CharacterName == characterName)
            {
                return CharacterManager.Instance.ConversationHandlers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Used when no character handler was found; the fade is lifted right away because nothing
    /// needs to initialize first.
    /// </summary>
    void StartConversationManual()
    {
        DialogueManager.StartConversation(ConversationString);
        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeOut(false);

        SpecialEventHandler.overrideFade = false;
    }

    IEnumerator WaitUntilHandlerEnabled()
    {
        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeIn();

        // Wait until the handler of the character is ready
        yield return new WaitUntil(() => npcSubject.Initialized);

        npcSubject.SetDelayInfinite();
        npcSubject.ExecuteFunction(false, false, false);

        ConversationManager.Instance.ActiveConversation = npcSubject;
        npcSubject.TeleportPlayerToInteractionSpot();

        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeOut(false);
        SpecialEventHandler.overrideFade = false;
    }
}

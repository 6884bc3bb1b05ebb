/*
 * Plays one part of a special event when its object is enabled: it starts a conversation, either
 * fresh or resumed from the event's stored position, hides the player and plays the timeline. When
 * the conversation ends, the timeline stops (used only when there is no database), or SpecialEvent
 * reports the end of the part, it removes its listeners, moves the stored entry on, and asks the
 * SpecialEvent to advance. When SpecialEvent raises OnNextPart, it stops the director and shows
 * the player again.
 */
using Lanmevia;
using JetBrains.Annotations;
using PixelCrushers.DialogueSystem;
using Steamworks;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// This holds all the information for the cutscenes that start from the events e.g. Dialogue/Timelines/Animations.
/// </summary>
public class SpecialEventTimeline : MonoBehaviour
{
    private Conversation _conversation;

    public SpecialEvent specialEvent;

    /// <summary>
    /// Whether this is null decides whether a part ends on conversation end or on director stop.
    /// </summary>
    public DialogueDatabase database => DialogueManager.masterDatabase;

    [SerializeField] private bool continuePreviousConversation;

    [SerializeField] private string conversationString;

    [Space] [SerializeField] private PlayableDirector director;

    [SerializeField] private Transform actor;

    [SerializeField] private Transform conversant;

    private void OnEnable()
    {
        if (database != null)
            GetAndPlayConversation();

        AddListeners();

        Singleton<PlayerManager>.Instance.ActivePlayer.SetActive(false);
        director.Play();
    }

    private void AddListeners()
    {
        if (database != null)
            FindObjectOfType<DialogueSystemEvents>().conversationEvents.onConversationEnd
                .AddListener(OnEndConversation);
        else
            director.stopped += OnEndTimeline;

        SpecialEvent.OnEndCurrentPart += OnNextScene;
    }

    private void RemoveListeners()
    {
        if (database != null)
            FindObjectOfType<DialogueSystemEvents>().conversationEvents.onConversationEnd
                .RemoveListener(OnEndConversation);
        else
            director.stopped -= OnEndTimeline;

        SpecialEvent.OnEndCurrentPart -= OnNextScene;
    }

    private void GetAndPlayConversation()
    {
        // Resuming uses the event's stored conversation, starting at the next entry with a
        // subtitle after the stored dialogue id; otherwise conversationString starts from its
        // beginning. With neither, only a warning is logged.
        if (continuePreviousConversation) {
            _conversation = database.GetConversation(specialEvent.continueConversationId);
            DialogueManager.Instance.StartConversation(_conversation.Title, actor, conversant,
                SpecialEvent.GetNextEntryIdWithSubtitle(_conversation, specialEvent.continueDialogueId));
        }
        else if (!string.IsNullOrEmpty(conversationString)) {
            _conversation = database.GetConversation(conversationString);
            DialogueManager.Instance.StartConversation(_conversation.Title);
        }

        if (_conversation == null)
            Debug.LogWarningFormat(gameObject,
                "Can't play conversation with string {0}, wanted to continue conversation: {1}", conversationString,
                continuePreviousConversation);
    }

    private void OnNextScene()
    {
        OnEndConversation();
    }

    private void OnEndTimeline(PlayableDirector p)
    {
        director.stopped -= OnEndTimeline;
        OnEndConversation();
    }

    /// <summary>
    ///     Called when conversation ends. Either by dialogue or timeline. Removes listeners and tries to start next timeline.
    /// </summary>
    private new void OnEndConversation(Transform t = null)
    {
        // Listeners go first, so no further end signal is received for this part.
        RemoveListeners();

        if (database != null) {
            var conv = database.GetConversation(specialEvent.continueConversationId);

            if (conv != null)
                specialEvent.continueDialogueId =
                    SpecialEvent.FindEntryWithNextSceneScript(conv, specialEvent.continueDialogueId);
        }

        StartCoroutine(specialEvent.GoToNextPart());
        SpecialEvent.OnNextPart += OnScreenObscured;
    }

    private void OnScreenObscured()
    {
        // Unsubscribes first so each part change is handled only once.
        SpecialEvent.OnNextPart -= OnScreenObscured;

        director.Stop();
        Singleton<PlayerManager>.Instance.ActivePlayer.SetActive(true);
    }
}

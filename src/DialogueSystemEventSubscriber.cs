/*
 * On enable, adds the game manager's ConversationEnd and the dialogue manager's ShowMinimap as
 * conversation-end listeners.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Lanmevia;

public class DialogueSystemEventSubscriber : MonoBehaviour
{
    public DialogueSystemEvents dialogueSystemEvents;
    public CustomDialogueManager customDialogueManager;

    private void OnEnable()
    {
        dialogueSystemEvents.conversationEvents.onConversationEnd.AddListener(Singleton<GameManager>.Instance.ConversationEnd);
        // Binds the Transform overload of ShowMinimap, matching the event's argument.
        dialogueSystemEvents.conversationEvents.onConversationEnd.AddListener(customDialogueManager.ShowMinimap);
    }
}

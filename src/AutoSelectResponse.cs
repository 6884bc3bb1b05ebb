/*
 * Drives conversations hands-free. When AutoSelect is set it picks the first response at every
 * response menu, and when AutoSkip is set it skips each subtitle line. It listens through the
 * DialogueSystemEvents component on the DialogueManager's object, hooking in on enable and
 * unhooking on disable.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class AutoSelectResponse : MonoBehaviour
{

    public bool AutoSelect;
    public bool AutoSkip;

    private DialogueSystemEvents events;

    private void OnEnable()
    {
        events = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
        if (events != null)
        {
            events.conversationEvents.onConversationLine.AddListener(OnDialogueLine);
            events.conversationEvents.onConversationResponseMenu.AddListener(OnDialogueResponse);
        }
        else
        {
            Debug.LogError("Unable to find DialogueSystemEvents component.", gameObject);
        }
    }

    private void OnDisable()
    {
        // Looks the events component up again if the lookup made on enable left it null.
        if (events == null)
        {
            events = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
        }

        if (events != null)
        {
            events.conversationEvents.onConversationLine.RemoveListener(OnDialogueLine);
            events.conversationEvents.onConversationResponseMenu.RemoveListener(OnDialogueResponse);
        }
    }

    private void OnDialogueResponse(Response[] arg0)
    {
        if (DialogueManager.isConversationActive && AutoSelect)
        {
            // Always takes the first response; none of the choices is weighed.
            DialogueManager.ConversationController.GotoFirstResponse();
        }
    }

    private void OnDialogueLine(Subtitle arg0)
    {
        if (!AutoSkip) return;
        // The skip is deferred to the end of the frame and only happens if a conversation with a
        // current subtitle is still active by then.
        StartCoroutine(ExecuteAfterFrame(() =>
        {
            if (DialogueManager.isConversationActive &&
                DialogueManager.currentConversationState != null &&
                DialogueManager.currentConversationState.subtitle != null)
            {
                DialogueManager.ConversationView.Skip();
            }
        }));
    }

    private IEnumerator ExecuteAfterFrame(System.Action action)
    {
        yield return new WaitForEndOfFrame();
        action?.Invoke();
    }


    private void Update()
    {

    }
}

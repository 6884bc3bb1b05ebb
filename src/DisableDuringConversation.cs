/*
 * Makes the attached Button non-interactable while CustomDialogueManager reports an active
 * conversation, and always interactable when no DialogueManager exists. It has no Unity callbacks,
 * so UpdateState must be called from elsewhere.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class DisableDuringConversation : MonoBehaviour
{
    /// <summary>
    /// Filled on first access through the Button property and reused after that.
    /// </summary>
    private Button _button;

    private Button Button
    {
        get
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            return _button;
        }
    }

    public void UpdateState()
    {
        if (DialogueManager.HasInstance)
        {
            Button.interactable = !CustomDialogueManager.IsConversationActive;
            return;
        }

        Button.interactable = true;
    }
}

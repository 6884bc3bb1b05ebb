/*
 * Starts a dialogue conversation repeatedly while the component is enabled: first after
 * emitAfterSeconds, then every secondsBetweenBarks. Each bark sets the continue-button mode to
 * Never, raises CustomDialogueManager.IsPlayingMusing and registers a conversation-end listener
 * that removes itself, lowers the flag and resets the continue-button settings. DisableAllowBark
 * silences barks while the timer keeps running, and OnDisable clears all state.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

public class IntroBarkEmitter : MonoBehaviour
{
    public string dialogueKey = "Frank Coleman - Intro Banter";
    public float emitAfterSeconds = 10f;
    public float secondsBetweenBarks = 5f;

    private float timeSpent;

    private bool allowCount;
    private bool didBark;

    public Transform actor;
    public Transform conversant;

    public bool AllowBark;

    private void OnEnable()
    {
        allowCount = true;
        AllowBark = true;
        timeSpent = 0f;
    }

    private void Update()
    {
        if (allowCount)
        {
            timeSpent += Time.deltaTime;
            // With defaults, the first bark fires once timeSpent passes 10, then every 5 seconds.
            // The reset to zero keeps the second check from also firing this frame.
            if (timeSpent > emitAfterSeconds && !didBark)
            {
                didBark = true;
                timeSpent = 0f;
                EmitBark();
            }
            if (timeSpent > secondsBetweenBarks && didBark)
            {
                timeSpent = 0f;
                EmitBark();
            }
        }
    }

    private void EmitBark()
    {
        if (AllowBark)
        {
            DialogueManager.Instance.displaySettings.subtitleSettings.continueButton =
                DisplaySettings.SubtitleSettings.ContinueButtonMode.Never;
            
            CustomDialogueManager.IsPlayingMusing = true;
            
            // Added per bark and removed when that conversation ends.
            DialogueManager.Events.conversationEvents.onConversationEnd.AddListener(OnConversationEnd);
            DialogueManager.StartConversation(dialogueKey, actor, conversant);
        }
    }

    private void OnConversationEnd(Transform arg0)
    {
        DialogueManager.Events.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnd);
        CustomDialogueManager.IsPlayingMusing = false;
        
        DialogueManagerSettingsManager.Instance.SetContinueButtonSettings("");
    }


    public void DisableAllowBark()
    {
        AllowBark = false;
    }

    private void OnDisable()
    {
        allowCount = false;
        AllowBark = false;
        // Re-enabling waits the full initial delay again.
        didBark = false;
        timeSpent = 0f;
    }
}

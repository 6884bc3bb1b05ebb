/*
 * Builds event option lists from Dialogue System conversations and shows them on an EventMenu.
 * GetOptions uses GetDialogueSplit to follow single links from entry 0 to the first entry with
 * several links. It then keeps the destinations whose Lua conditions pass. ShowOptions gives those
 * entries to the menu and routes the static OnEventSelected event to the latest callback.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class EventDialogueReader : MonoBehaviour
{
	public static string MorningEventConversationString = "Morning Events";
	public static string AfternoonEventConversationString = "Afternoon Events";
	public static string EveningEventConversationString = "Evening Events Hub";

	public const int ENTRY_INDEX_IMAGE = 13;
	public const int ENTRY_INDEX_PRIORITY = 14;

    [SerializeField]
    DialogueDatabase database { get { return DialogueManager.instance.masterDatabase; } }
    [SerializeField]
    private EventMenu eventMenu;

	private Action<DialogueEntry> currentSelectedEventCallback;

	/// <summary>
	/// Counts the menu as visible once its alpha magnitude exceeds 0.05.
	/// </summary>
	public bool MenuVisible { get { return Mathf.Abs(eventMenu.CanvasGroup.alpha) > 0.05f; } }

	public void ShowOptions(DialogueEntry[] options, Action<DialogueEntry> selectedEventCallback, string title = "")
	{
		if (!string.IsNullOrEmpty(title))
		{
			eventMenu.ChangeTitle(title);
		}

		eventMenu.Entries = options;
		// Only the callback from the latest call runs when an event is selected.
		currentSelectedEventCallback = selectedEventCallback;
		// Removing before adding keeps exactly one subscription, however many times ShowOptions is
		// called.
		EventMenu.OnEventSelected -= HandleEventSelected;
		EventMenu.OnEventSelected += HandleEventSelected;
    }

	private void HandleEventSelected(DialogueEntry entry)
	{
		if (currentSelectedEventCallback != null) { currentSelectedEventCallback(entry); }
	}

	/// <summary>
	/// Returns an empty array, never null, when the conversation, its split point or any passing
	/// option is missing.
	/// </summary>
	public DialogueEntry[] GetOptions(string conversationString)
	{
		var conversation = database.GetConversation(conversationString);
		if (conversation == null)
		{
			Debug.LogWarningFormat(this, "Can't find conversation <b>{0}</b> in <i>Articy</i>", conversationString);
			return new DialogueEntry[0];
		}
		var dialogueSplit = GetDialogueSplit(conversation);
		if (dialogueSplit == null) { return new DialogueEntry[0]; }
		var options = new List<DialogueEntry>();
		for (int i = 0; i < dialogueSplit.outgoingLinks.Count; i++)
		{
			var entry = conversation.GetDialogueEntry(dialogueSplit.outgoingLinks[i].destinationDialogueID);

			// Only destinations whose conditions evaluate true in Lua become options, so options
			// whose conditions fail are dropped.
			if (Lua.IsTrue(entry.conditionsString))
			{
				options.Add(entry);
			}
		}
		if (options.Count == 0)
		{
			Debug.LogWarningFormat(this, "No valid event options found for string \"{0}\".", conversationString);
			return new DialogueEntry[0];
		}
		return options.ToArray();
	}
	private DialogueEntry GetDialogueSplit(Conversation eventConversation)
	{
		var dialogueSplit = eventConversation.GetDialogueEntry(0);
		// Example: entry 0 links to 1, 1 links to 2, and 2 has three links, so entry 2 is
		// returned. If the chain ends at an entry with no links, the result is null.
		while (dialogueSplit.outgoingLinks.Count == 1)
		{
			var destID = dialogueSplit.outgoingLinks[0].destinationDialogueID;
			dialogueSplit = eventConversation.GetDialogueEntry(destID);
		}
		if (dialogueSplit.outgoingLinks.Count == 0)
		{
			Debug.LogWarning("Only found one branch for event conversation. Can't determine begin point. Can't get options.");
			return null;
		}
		return dialogueSplit;
	}

}

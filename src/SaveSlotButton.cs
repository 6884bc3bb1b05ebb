/*
 * Button for one save slot of the current campaign. On enable it checks whether the slot holds a
 * save, then sets its color and label and, if configured, disables itself. Clicking an empty slot
 * selects it and starts a new game. Clicking a used slot opens the confirm popup and hides the
 * slot list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmevia;

using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SaveSlotButton : MonoBehaviour
{
	[Tooltip("SaveSlot this button represents.")]
	public int slot;

	public Color ColorEmpty;
	public Color ColorInUse;
	public bool DisableWhenEmpty;

	public Image background;
	public GameObject outline;
	public TextMeshProUGUI SlotText;
	public TextMeshProUGUI TimeText;

	private const string TEXT_SLOT = "Saveslot ";
	private const string TEXT_EMPTY = "Empty";
	private const string TEXT_PLAYING_ZERO = "-";
	private const string TEXT_CONFIRM = "CONFIRM";
	private const string TEXT_SELECT = "SELECT SAVE SLOT";

	public GameObject ButtonConfirm;
	public GameObject ButtonSelect;
	public CanvasGroup canvasGroup;

	private Button _button;

	public Button Button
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

	public bool Empty = true;

	public GameObject PopupConfirm;
	public MainMenuController MenuController;
	public bool LastPlayed;


	private void OnEnable()
	{
		List<int> usedSaveSlots = DataManager.GetSaveSlotsUsed(GameManager.CurrentCampaign);
		// Empty is recomputed on every enable, so a slot filled or cleared elsewhere shows
		// correctly when the menu reopens.
		Empty = !usedSaveSlots.Contains(slot);

		UpdateVisuals();

		ButtonConfirm.gameObject.SetActive(false);
		ButtonSelect.gameObject.SetActive(true);
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 1f;
		}

		if (DisableWhenEmpty)
		{
			// With DisableWhenEmpty, an empty slot becomes non-interactable and fades to 20%
			// opacity; otherwise alpha stays at the 1 set above.
			Button.interactable = !Empty;
			if (Empty && canvasGroup != null)
			{
				canvasGroup.alpha = 0.2f;
			}
		}
	}

	/// <summary>
	/// Pass as OnClick of slot button. Sets saveslot and starts new game if saveslot is empty. Otherwise opens overiding confirm popup.
	/// </summary>
	public void OnClick()
	{
		if (Empty)
		{
			Debug.Log("Start new game with slot: " + slot);
			// SaveSlot is indexed by the campaign's numeric value, so each campaign keeps its own
			// chosen slot.
			DataManager.SaveSlot[(int)GameManager.CurrentCampaign] = slot;
			MenuController.StartNewGame();
		}
		else
		{
			PopupConfirm.SetActive(true);
			// Deactivates this button's grandparent; reactivating it reruns OnEnable, which resets
			// ButtonConfirm and ButtonSelect.
			transform.parent.parent.gameObject.SetActive(false);
			ButtonConfirm.gameObject.SetActive(true);
			ButtonSelect.gameObject.SetActive(false);
		}
	}

	public void SetSaveslot(int slot)
	{
		// Records the slot both as the campaign's current slot and as its last played slot; the
		// parameter shadows the slot field.
		DataManager.SaveSlot[(int)GameManager.CurrentCampaign] = slot;
		DataManager.UpdateLastPlayedSlot(GameManager.CurrentCampaign, slot);
	}

	public void UpdateVisuals()
	{
		outline.SetActive(Empty);
		ColorBlock colors = Button.colors;
		colors.normalColor = Empty ? ColorEmpty : ColorInUse;
		Button.colors = colors;

		UpdateSlotText();
	}

	private void UpdateSlotText()
	{
		if (Empty)
		{
			SlotText.text = TEXT_EMPTY;
		}
		else
		{
			// For example, used slot 2 reads "Saveslot 2"; if a localizer is present, it then runs
			// on the new text.
			SlotText.text = TEXT_SLOT + slot;
		}

		SlotText.GetComponent<PixelCrushers.DialogueSystem.TextMeshProSupport.LocalizeTextMeshPro>()?.UpdateText();
	}
}

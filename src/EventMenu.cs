/*
 * Presents a choice of dialogue entries as pooled buttons, fades itself in while forcing a game
 * pause, and keeps controller focus on one of its buttons. Setting Entries calls ShowOptions,
 * which activates the object (running OnEnable's fade-in and pause), spawns one display per entry
 * and wires each display's button to OnButtonClick. A click fades the other options, calls
 * OnEventSelected subscribers once and then clears them, and hands InvokeEventSelected's
 * enumerator to the chosen display's MoveToCenter. InvokeEventSelected lifts the pause, raises
 * OnEventMenuClose, and starts the menu fade-out. Fade deactivates the object when alpha reaches
 * zero. ResetMenu clears the tracked displays and unlocks input so the menu can be reused.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventMenu : MonoBehaviour
{
	[SerializeField] private RectTransform rootTransform;
	[SerializeField] private GameObject eventPrefab;
	[SerializeField] private RectTransform eventRootTransform;
	[SerializeField] private Image fadePanel;
	[SerializeField] private Text title;
	[Space] private string originalTitle;

	/// <summary>
	/// Compares against the text captured in OnEnable, so OnDisable restores the title only when
	/// ChangeTitle altered it.
	/// </summary>
	private bool TitleChanged => title.text != originalTitle;
	private float fadeSpeed = 1f;
	private CanvasGroup canvasGroup;
	private HorizontalLayoutGroup layoutGroup;

	public CanvasGroup CanvasGroup
	{
		get
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
			}
			return canvasGroup;
		}
	}

	private HorizontalLayoutGroup LayoutGroup
    {
		get
        {
			if (layoutGroup == null)
			{
				layoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
			}
			return layoutGroup;
        }
    }

	public delegate void EventSelected(DialogueEntry selectedEvent);
	public static event EventSelected OnEventSelected;
	public static event EventSelected OnEventMenuClose;

	DialogueEntry[] entries;
	public DialogueEntry[] Entries
	{
		get { return entries; }
		set
		{
			entries = value;
			ShowOptions(entries);
		}
	}

	List<EventDisplayScript> displayScripts;

	private void OnEnable()
	{
		if (title)
		{
			// Save the original title, so it can be restored when the menu is closed.
			originalTitle = title.text;
		}
		if (CanvasGroup != null)
		{
			CanvasGroup.alpha = 0;
			CanvasGroup.interactable = true;

			// The black panel starts opaque and clears, while the group rises from alpha 0 to 1
			// over fadeSpeed seconds.
			StartCoroutine(EnableBlackFadePanel(false));
			StartCoroutine(Fade(fadeSpeed, 1f));
		}
		if (LayoutGroup != null)
        {
			layoutGroup.enabled = true;
        }
		TimeManager.Instance.ForcedPause = true;
	}

	private bool buttonPressed;
	private void OnDisable()
    {
		if (TitleChanged && title)
        {
			title.text = originalTitle;
		}
	}

	/// <summary>
	/// The lerp start is fixed at 1 for targets below 0.5 and at 0 otherwise, whatever the current
	/// alpha is. For example, with time 1 and target 0, alpha is 0.5 after half a second. The loop
	/// stops within 0.05 of the target and then snaps to it. Reaching zero deactivates the object,
	/// which runs OnDisable's title restore.
	/// </summary>
	IEnumerator Fade(float time, float toAlpha = 0)
	{
		if (CanvasGroup == null)
		{
			yield break;
		}

		float totalDeltaTime = 0;
		while (Math.Abs(CanvasGroup.alpha - toAlpha) > .05f)
		{
			totalDeltaTime += Time.deltaTime;
			CanvasGroup.alpha = Mathf.Lerp(toAlpha < .5f ? 1 : 0, toAlpha, totalDeltaTime / time);
			yield return null;
		}
		CanvasGroup.alpha = toAlpha;

		if(Math.Abs(CanvasGroup.alpha) < .05f)
        {
			gameObject.SetActive(false);
		}
	}

    public void ChangeTitle(string newTitle)
    {
		title.text = newTitle;
    }

	void ShowOptions(DialogueEntry[] options)
	{
		gameObject.SetActive(true);
		// A fresh list per call means Update and OnButtonClick only see displays from the latest
		// set of options.
		displayScripts = new List<EventDisplayScript>();
		for (int i = 0; i < options.Length; i++)
		{
			GameObject eventObject = Lanmevia.Singleton<ObjectPooling.ObjectPoolManager>.Instance.SpawnObject(eventPrefab);
			EventDisplayScript displayScript = eventObject.GetComponent<EventDisplayScript>();

			if (displayScript == null)
			{
				Debug.LogErrorFormat(this, "EventPrefab does not have EventDisplayScript! object: {0}, displayScript: {1}", eventObject, displayScript);
				continue;
			}

			//keep track of display scripts for navigation
			displayScripts.Add(displayScript);

			displayScript.Entry = options[i];
			displayScript.SetData(null, options[i].subtitleText, options[i].id);
			displayScript.SelectionButton.onClick.RemoveAllListeners();
			// Pooled objects can return with handlers from an earlier menu, so clearing first
			// leaves exactly one click handler per button.
			displayScript.SelectionButton.onClick.AddListener(() => OnButtonClick(displayScript));
			eventObject.transform.SetParent(eventRootTransform);

			StartCoroutine(displayScript.Fade(1, fadeSpeed));
		}
		rootTransform.gameObject.SetActive(true);
	}

	private void Update()
	{
		// Skips the selection check while no options are shown or none have been built yet.
		if (rootTransform.childCount == 0 || displayScripts == null)
		{
			return;
		}

		GameObject currSelection = EventSystem.current.currentSelectedGameObject;
		bool containsSelection = false;
		//if controller isn't selecting anything, select first one
		foreach (var script in displayScripts)
		{
			if (currSelection == script.SelectionButton.gameObject)
			{
				containsSelection = true;
			}
		}

		// Pulls controller focus back to the first option whenever the current selection is null
		// or outside this menu.
		if (!containsSelection && displayScripts.Count > 0)
		{
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(displayScripts[0].SelectionButton.gameObject);
		}

	}

	private void OnButtonClick(EventDisplayScript clickedEvent)
	{
		// Input is locked before the guard, so repeated clicks keep it locked, while buttonPressed
		// lets only the first click run the selection.
		CanvasGroup.interactable = false;
		if (buttonPressed)
        {
			return;
        }
		buttonPressed = true;
		if (LayoutGroup != null)
        {
			LayoutGroup.enabled = false;
		}
		for (int i = 0; i < displayScripts.Count; i++)
		{
			if (!displayScripts[i].Equals(clickedEvent))
			{
				// Options whose description text equals the clicked one's are left visible along
				// with it.
				if (!displayScripts[i].Description.text.Equals(clickedEvent.Description.text))
				{
					StartCoroutine(displayScripts[i].Fade(0, displayScripts[i].FadeDuration));
				}
			}
		}

		OnEventSelected?.Invoke(clickedEvent.Entry);
		// Clearing the static event means each subscriber hears one selection only and must
		// subscribe again for the next menu.
		OnEventSelected = null;

		StartCoroutine(clickedEvent.MoveToCenter(InvokeEventSelected(clickedEvent.Entry)));
	}

	IEnumerator EnableBlackFadePanel(bool enable)
    {
		var curColor = fadePanel.color;
		curColor.a = enable ? 0 : 1;
		fadePanel.color = curColor;
		fadePanel.gameObject.SetActive(true);
		float totalDeltaTime = 0;
		// Each frame lerps from the current alpha with a growing t, so the fade eases out and
		// lands on the target once totalDeltaTime reaches fadeSpeed.
		while (Mathf.Abs(fadePanel.color.a - (enable ? 1 : 0)) > .05f)
		{
			totalDeltaTime += Time.deltaTime;
			curColor = fadePanel.color;
			curColor.a = Mathf.Lerp(curColor.a, enable ? 1 : 0, totalDeltaTime / fadeSpeed);
			fadePanel.color = curColor;
			yield return null;
		}
		curColor.a = enable ? 1 : 0;
		fadePanel.color = curColor;
	}

	IEnumerator InvokeEventSelected(DialogueEntry selectedEvent)
	{
		TimeManager.Instance.ForcedPause = false;
		OnEventMenuClose?.Invoke(selectedEvent);
		StartCoroutine(Fade(fadeSpeed));
		StartCoroutine(EnableBlackFadePanel(true));
		// This only re-arms click handling; CanvasGroup.interactable stays false until ResetMenu
		// or the next OnEnable.
		buttonPressed = false;
		yield break;
	}

    public IEnumerator ResetMenu()
    {
		displayScripts.Clear();
		CanvasGroup.interactable = true;
		buttonPressed = false;
		yield break;
    }
}

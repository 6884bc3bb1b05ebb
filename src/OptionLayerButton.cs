/*
 * Menu button that opens a sub-panel through OptionContainerManager and keeps its own label color
 * in step with its state. A click moves UI selection into the panel and registers the layer with
 * the manager. While its label is on the manager's enabled stack, the label stays highlighted even
 * after focus leaves.
 */
using UnityEngine;
using System.Collections;
using Lanmevia;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionLayerButton : MonoBehaviour
{
	[SerializeField] private GameObject toEnable;
	[SerializeField] private OptionContainerManager manager;
	
	[SerializeField] private Text thisText;
	public Text ThisText
	{
		get
		{
			if (thisText == null)
				thisText = GetComponent<Text>();
			return thisText;
		}
	}

	[SerializeField] private Button thisButton;
	public Button ThisButton
	{
		get
		{
			if (thisButton == null)
				thisButton = GetComponent<Button>();
			return thisButton;
		}
	}
	
	private bool m_Interactable = true;
	private Selectable _firstChildOfEnable;
	public Selectable FirstChildOfEnable
	{
		get
		{
			// Passing true includes inactive children, so the lookup works while toEnable is still
			// hidden; the result is cached after the first call.
			if(_firstChildOfEnable == null)
				_firstChildOfEnable = toEnable.GetComponentInChildren<Selectable>(true);
			return _firstChildOfEnable;
		}
	}

	private void OnEnable()
	{
		ThisButton.onClick.AddListener(OnClick);
		SetRightColor(false);
	}

	private void OnDisable()
	{
		ThisButton.onClick.RemoveListener(OnClick);
	}

	private void Update()
	{
		//We need to manually check if the attached buttons ineractable property is different from our needs  ¯\_(ツ)_/¯
		CheckEnabledStatus();
	}

	private void CheckEnabledStatus()
	{
		if (m_Interactable != ThisButton.IsInteractable())
		{
			m_Interactable = ThisButton.IsInteractable();
			SetRightColor(false);
		}
	}

	private void OnClick()
	{
		// Selection is set here, then cleared and set again by the coroutine after the end of the
		// frame, by which time ShowNext has activated toEnable.
		FirstChildOfEnable.Select();
		ThisButton.OnSelect(null);
		StartCoroutine(SetEventSystem(FirstChildOfEnable));
		manager.ShowNext(ThisText, ThisButton, toEnable);
	}

	public void OnSelect()
	{
		SetRightColor(true);
	}
	
	public void OnDeselect()
	{
		//	if this (or its children) are not selected as Next, enabled, don't wait and set this to default
		if (!manager.enabledTextStack.Contains(ThisText))
			SetRightColor(false);
	}

	/// <summary>
	/// Priority order: a non-interactable button always shows the disabled color, an opened layer's
	/// label stays selected, and otherwise isEnabled chooses between selected and unselected.
	/// </summary>
	public void SetRightColor(bool isEnabled)
	{
		if (!ThisButton.IsInteractable())
		{
			ThisText.color = manager.disabledColor;
			return;
		}
		if (manager.enabledTextStack.Contains(ThisText))
		{
			ThisText.color = manager.selectedColor;
			return;
		}
		ThisText.color = isEnabled ? manager.selectedColor : manager.unselectedColor;
	}

	private IEnumerator SetEventSystem(Selectable toSelect)
	{
		EventSystem.current.SetSelectedGameObject(null);
		yield return Yielders.EndOfFrame;
		EventSystem.current.SetSelectedGameObject(toSelect.gameObject);
	}
}

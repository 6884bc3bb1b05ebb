/*
 * Manages a stack of nested option panels opened from a menu. ShowNext opens a panel and pushes it
 * along with the button that opened it and that button's highlighted label. HideLast runs when the
 * Back input is released and pops all three together: it closes the panel, restores the label
 * color and reselects the opener. When nothing is open, Back invokes backButton instead.
 */
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;
using UnityEngine.UI;

public class OptionContainerManager : MonoBehaviour
{
	/// <summary>
	/// The three stacks are pushed and popped together, so matching depths in each belong to the
	/// same opened layer.
	/// </summary>
	public readonly Stack<GameObject> layerStack = new Stack<GameObject>();
	public readonly Stack<Selectable> selectedStack = new Stack<Selectable>();
	public readonly Stack<Text> enabledTextStack = new Stack<Text>();

	public Color unselectedColor, selectedColor, disabledColor;
	public Button backButton;
	
	public MenuControlTips buttonTooltip;

	private void OnEnable()
	{
		HideAll();
		if (buttonTooltip != null)
			buttonTooltip.ShowAction2(true);
	}

	private void Update()
	{
		if (InputManager.Instance.PlayerInput.UIPlayerActions.Back.WasReleased)
			HideLast();
	}

	public void ShowNext(Text toSelect, Selectable clickedButton, GameObject toEnable)
	{
		layerStack.Push(toEnable);
		toEnable.SetActive(true);
		selectedStack.Push(clickedButton);
		enabledTextStack.Push(toSelect);
		toSelect.color = selectedColor;
	}

	public void HideAll()
	{
		while (layerStack.Count > 0)
			layerStack.Pop().SetActive(false);
		while (enabledTextStack.Count > 0)
			enabledTextStack.Pop().color = unselectedColor;
	}

	public void HideLast(GameObject unlessIts = null)
	{
		// Lets a caller keep the top layer open when it is the given object.
		if (unlessIts != null && unlessIts.Equals(layerStack.Peek()))
			return;
		if (layerStack.Count < 1)
		{
			backButton.onClick.Invoke();
			return;
		}

		var toDisable = layerStack.Pop();
		var toUnmark = enabledTextStack.Pop();
		toDisable.SetActive(false);
		toUnmark.color = unselectedColor;
		selectedStack.Pop().Select();
	}
}

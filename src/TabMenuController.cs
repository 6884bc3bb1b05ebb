using UnityEngine;

/// <summary>
/// Shows one tab of a menu at a time and remembers which one was open when the menu closed.
/// </summary>
public class TabMenuController : MonoBehaviour
{
	public GameObject[] tabs = new GameObject[0];
	private int previouslyActiveTab;

	private void OnDisable()
	{
		int active = System.Array.FindIndex(tabs, tab => tab != null && tab.activeSelf);
		if (active >= 0)
			previouslyActiveTab = active;
	}

	public void OpenPreviouslyActiveTab()
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			if (tabs[i] != null)
				tabs[i].SetActive(i == previouslyActiveTab);
		}
	}
}

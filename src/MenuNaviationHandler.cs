/*
 * Each frame, rebuilds explicit up/down navigation for the listed buttons. Every usable button is
 * linked to the previous and next usable ones in array order, skipping null, inactive or
 * non-interactable entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuNaviationHandler : MonoBehaviour
{
	public Button[] menuButtons;

	
	private void Update()
	{
		Button lastButton = null;
		
		for (var i = 0; i < menuButtons.Length; i ++)
		{
			if(!menuButtons[i] || !menuButtons[i].gameObject.activeSelf || !menuButtons[i].interactable) continue; 
			
			var navigation = new Navigation {mode = Navigation.Mode.Explicit};

			if (lastButton)
			{
				navigation.selectOnUp = lastButton;
			}
			
			Button nextButton = null;

			// For example, with A, B (inactive) and C, A's down goes to C and C's up goes to A.
			// The first usable button gets no up and the last gets no down.
			for (var x = i + 1; x < menuButtons.Length; x++)
			{
				if(!menuButtons[x] || !menuButtons[x].gameObject.activeSelf || !menuButtons[x].interactable) continue; 
				nextButton = menuButtons[x];
				break;
			}

			if (nextButton)
			{
				navigation.selectOnDown = nextButton;
			}

			menuButtons[i].navigation = navigation;
			lastButton = menuButtons[i];
		}

	}
}

/*
 * Decides, each time the object is enabled, between moving on to the next day and opening evening
 * event selection. On the intro day, or on or past both the last day and the last year, it starts
 * the next day. Otherwise it asks the special event handler to begin a selection and starts the
 * next day only if that fails. ResetCamera hands the view back to the player camera afterwards.
 */
using System.Collections;
using Cinemachine;
using Lanmevia;
using UnityEngine;
using UnityEngine.UI;

public class EveningMenu : MonoBehaviour {

	public Image BlackFadePanel;

	public float FadeSpeed = 1f;
	public bool SkipEveningEvent = false;

	public static bool EveningEventActive = false;
	public static bool EveningEventHubActive = false;
	/// <summary>
	/// Day 22 for SeasonsGreetings and 1 for every other campaign.
	/// </summary>
	public static int INTRO_DAY
    {
		get
        {
			switch(GameManager.CurrentCampaign)
            {
				default:
					return 1;

				case Campaign.SeasonsGreetings:
					return 22;
			}
        }
    }

	private void OnEnable()
    {
		// The day and year must both be at or past their limits; for example, day LAST_DAY in a
		// year before LAST_YEAR still goes to event selection.
		if(TimeManager.Instance.IsIntroDay || (TimeManager.Instance.Timer.GameTime.Day >= TimeManager.LAST_DAY && TimeManager.Instance.Timer.GameTime.Year >= TimeManager.LAST_YEAR))
        {
			if(PlayerManager.Instance.Debugging)
            {
				Debug.Log("StartNextDay");
			}
			StartCoroutine(StartNextDay());
        }
		else
        {
			if (PlayerManager.Instance.Debugging)
			{
				Debug.Log("TryStartEveningEventSelection");
			}

			if (PlayerManager.Instance.specialEventHandler.TryStartEveningEventSelection())
			{
				if (PlayerManager.Instance.Debugging)
				{
					Debug.Log("EveningEventHubActive is true", this.gameObject);
				}
				EveningEventActive = true;
				EveningEventHubActive = true;
				// The player camera stays off until ResetCamera turns it back on.
				GameManager.Instance.PlayerCamera.enabled = false;
			}
			else
            {
				if (PlayerManager.Instance.Debugging)
				{
					Debug.Log("StartNextDay");
				}
				StartCoroutine(StartNextDay());
			}
		}
	}

	public void ResetCamera()
    {
		if (PlayerManager.Instance.Debugging)
		{
			Debug.Log("ResetCamera: " + GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Name, GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject);
		}
		// Drops whatever camera is active to 0, then sets the player camera to 20 at the top of
		// its subqueue so that it takes over.
		GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority = 0;

		var playerCamera = GameManager.Instance.PlayerCamera;
		playerCamera.enabled = true;  
		playerCamera.Priority = 20;
		playerCamera.MoveToTopOfPrioritySubqueue();

		if (PlayerManager.Instance.Debugging)
		{
			Debug.Log("Enable Camera: " + playerCamera.Name, playerCamera.VirtualCameraGameObject);
		}
	}

	/// <summary>
	/// Finishes in its first step. It advances the flow, clears EveningEventActive, then
	/// deactivates this object, which disables it until something re-enables it.
	/// </summary>
	public IEnumerator StartNextDay()
    {
		GameManager.Instance.FlowHandler.Continue(FlowHandler.State.NextDay);

		EveningEventActive = false;

		this.gameObject.SetActive(false);
		yield break;
    }
}

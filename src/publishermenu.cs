/*
 * A jump-to-conversation menu shown and hidden with ToggleKey, pausing the game while open. While
 * open, it shows each button only when its input matches a registered teleport's "Conversation,
 * Day" and that teleport's handler is active. Choosing one unpauses the game, raises a curtain,
 * and puts the player on foot. SetScene then sets the clock to 8:00 on that day and moves vehicles
 * and player to the teleport's spots, lifting the curtain afterwards.
 */
using Lanmevia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PublisherMenu : MonoBehaviour
{
	public GameObject Container;
	public KeyCode ToggleKey = KeyCode.P;
	public GameObject curtain;

	public bool catQuestStart;

	public List<ConversationTeleportButtonID> Buttons = new List<ConversationTeleportButtonID>();
	/// <summary>
	/// Static, so it is shared across instances and scenes; Awake clears it, so teleports must be
	/// added after this Awake runs.
	/// </summary>
	public static List<ConversationTeleport> Teleports = new List<ConversationTeleport>();

	public float delay = 0.5f;

	private void Awake()
	{
		Teleports.Clear();
	}

	public void Update()
	{
		if (Input.GetKeyUp(ToggleKey))
		{
			Container.SetActive(!Container.activeSelf);

			// check if game should be paused or unpaused
			if (Container.activeInHierarchy)
			{
				Singleton<GameManager>.Instance.PauseGame(false);
			}
			else
			{
				Singleton<GameManager>.Instance.UnpauseGame(false);
			}
		}

		if (Container.activeInHierarchy)
		{
			foreach (ConversationTeleport new_name in Teleports)
			{
				foreach (ConversationTeleportButtonID item in Buttons)
				{
					// Buttons match by exact text with comma and space, for example "Intro, 3".
					if (item.input == new_name.Conversation + ", " + new_name.Day.ToString())
					{
						if (new_name.ConversationHandler != null)
							item.gameObject.SetActive(new_name.ConversationHandler.gameObject.activeInHierarchy);
					}
				}
			}
		}
	}

	public void SetBool()
	{
		catQuestStart = true;
	}

	public void TeleportToConversation(string input)
	{
		// unpause game
		Singleton<GameManager>.Instance.UnpauseGame(false);

		Container.SetActive(false);

		curtain.SetActive(true);

		var worldTransition = FindObjectOfType<WorldTransition>();

		// put player onfoot
		if (!Singleton<GameManager>.Instance.playerIsOnFoot && worldTransition != null)
		{
			worldTransition.TransitionToPlayer(false, false, false, false, false);
			Singleton<GameManager>.Instance.playerIsOnFoot = true;
		}

		StartCoroutine(SetScene(input));
	}

	public IEnumerator SetScene(string input)
	{
		// Splits on the comma only, so "Intro, 3" yields " 3", which int.Parse accepts. The
		// conversation part is not trimmed, and input without a comma throws on str[1].
		string[] str = input.Split(new[] { ',' });
		var conversation = str[0];
		var day = int.Parse(str[1]);
		bool matched = false;

		foreach (ConversationTeleport c in Teleports)
		{
			if (c.Conversation == conversation && c.Day == day)
			{
				matched = true;
				var prevDay = Singleton<TimeManager>.Instance.Timer.GameTime.Day;
				// Jumps the clock to 8:00 on the chosen day before testing for a new day.
				Singleton<TimeManager>.Instance.Timer.SetCurrentTime(day, 8, 0);
				Singleton<TimeManager>.Instance.Timer.TestNewDay();

				yield return new WaitForSeconds(delay);

				// The driven vehicle and the static mail truck are both placed on the teleport's
				// parked location.
				Singleton<GameManager>.Instance.VehicleController.transform.position = c.vehicleParkedLocation.transform.position;

				Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position = c.vehicleParkedLocation.transform.position;

				yield return new WaitForSeconds(delay);

				if (!c.isExterior)
				{
					// inside is forced false for the teleport and set true afterwards, so the
					// interior flag ends up set whatever it was before.
					c.InteriorTransition.inside = false;
					c.InteriorTransition.TeleportPlayer();
					c.InteriorTransition.UpdateUI();
					c.InteriorTransition.inside = true;
				}

				Singleton<PlayerManager>.Instance.PlayerController.transform.position = c.playerInteractableLocation.transform.position;
				Singleton<PlayerManager>.Instance.PlayerController.transform.rotation = c.playerInteractableLocation.transform.rotation;

				// The cat flag is consumed by one teleport and reset.
				if (catQuestStart)
				{
					Singleton<PlayerManager>.Instance.PlayerController.isHoldingCat = true;
					catQuestStart = false;
				}

				// The curtain stays up three seconds, then is lifted.
				StartCoroutine(WaitForSeconds(3, () =>
				{
					curtain.SetActive(false);
				}));
			}
		}

		// With no teleport for the conversation, the curtain raised by TeleportToConversation is
		// lifted here.
		if (!matched)
			curtain.SetActive(false);
	}

	IEnumerator WaitForSeconds(float seconds, Action callback)
	{
		yield return Yielders.Get(seconds);
		// Waits one extra frame after the delay before running the callback.
		yield return null;
		callback?.Invoke();
	}
}

/*
 * Tracks whether a sliding cargo door is open, drives the Animator's "Open" bool, plays FMOD open
 * and close sounds, and raises OnOpen and OnClose. Open and Close each act only on a real state
 * change, so repeated calls do nothing, and disabling the component always closes the door. If no
 * Animator is assigned, both methods look for an object named "DoorB" and take its Animator.
 */
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class CargoDoor : MonoBehaviour
{
	private const string animatorKey_OpenClose = "Open";
	public Animator Animator;
	[HideInInspector]
	public UnityEvent OnOpen = new UnityEvent();
	[HideInInspector]
	public UnityEvent OnClose = new UnityEvent();
	public List<Address> Addresses = new List<Address>();
	private bool m_isOpen;
	public bool IsOpen => m_isOpen;
	/// <summary>
	/// True when the player's truck holds no mail.
	/// </summary>
	public bool IsEmpty => Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count == 0;
	private void OnEnable()
	{
		// Fills the address list only when it is empty, from every Mailbox that
		// Resources.FindObjectsOfTypeAll returns, skipping duplicates.
		if (Addresses.Count != 0)
		{
			return;
		}
		Mailbox[] array = Resources.FindObjectsOfTypeAll<Mailbox>();
		foreach (Mailbox mailbox in array)
		{
			if (!Addresses.Contains(mailbox.Address))
			{
				Addresses.Add(mailbox.Address);
			}
		}
	}
	private void OnDisable()
	{
		Close();
	}
	public void ToggleOpenClosed()
	{
		if (m_isOpen)
		{
			Close();
		}
		else
		{
			Open();
		}
	}
	public void Open()
	{
		if (m_isOpen)
		{
			return;
		}
		if (Animator == null)
		{
			GameObject gameObject = GameObject.Find("DoorB");
			if (gameObject != null)
			{
				Animator = gameObject.GetComponent<Animator>();
			}
		}
		m_isOpen = true;
		Animator.SetBool("Open", m_isOpen);
		FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Truck/slidedoorOpen", base.transform.gameObject);
		OnOpen?.Invoke();
	}
	public void Close()
	{
		if (m_isOpen)
		{
			if (Animator == null)
			{
				GameObject gameObject = GameObject.Find("DoorB");
				if (gameObject != null)
				{
					Animator = gameObject.GetComponent<Animator>();
				}
			}
			m_isOpen = false;
			Animator.SetBool("Open", m_isOpen);
			// When the application is quitting, the close sound and the passenger item update are
			// skipped.
			if (!Singleton<GameManager>.applicationIsQuitting)
			{
				FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Truck/slidedoorClose", base.transform.gameObject);
			}
			OnClose?.Invoke();
			if (Singleton<PlayerManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting)
			{
				Singleton<PlayerManager>.Instance.UpdatePassengerItem();
			}
		}
	}
}

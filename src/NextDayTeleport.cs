/*
 * Subscribes OnNextDay to GameTimer.OnNextDay while enabled and unsubscribes on disable.
 */
using UnityEngine;

public class NextDayTeleport : MonoBehaviour
{
	public PlayerTeleport Teleport;
	public int Day = 2;

	public void OnEnable()
	{
		GameTimer.OnNextDay += OnNextDay;
	}

	void OnDisable()
	{
		GameTimer.OnNextDay -= OnNextDay;
	}

	void OnNextDay(int day, bool kek)
	{

	}
}

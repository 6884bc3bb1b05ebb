/*
 * Hands its virtual camera to GameManager's end-day event script on enable and clears the
 * reference on destroy. The clear is skipped while the application is quitting.
 */
using Cinemachine;
using Lanmevia;
using UnityEngine;

public class RegisterHUBCamera : MonoBehaviour
{
	public CinemachineVirtualCamera Camera;

	private void OnEnable()
	{
		if (Singleton<GameManager>.HasInstance && Camera != null)
		{
			Singleton<GameManager>.Instance.EndDayEventScript.CameraHUB = Camera;
		}
	}

	private void OnDestroy()
	{
		if (Singleton<GameManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting)
		{
			Singleton<GameManager>.Instance.EndDayEventScript.CameraHUB = null;
		}
	}
}

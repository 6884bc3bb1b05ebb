/*
 * Makes this object trail a target in the chosen update loop. Each call eases its position toward
 * the target plus Offset plus the vertical gap captured on enable. It also eases its yaw toward
 * the player's nested child, the icon's vehicle, or the target itself, keeping its own pitch and
 * roll. An optional view cone eases its yaw toward the active Cinemachine virtual camera.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
	[Tooltip("Object to follow.")]
	public GameObject Object;
	public Vector3 Offset = Vector3.zero;
	public float FollowSpeed = 1f;

	public UpdateMode Mode = UpdateMode.LateUpdate;

	/// <summary>
	/// Vertical gap recorded in OnEnable; with this object at y 50 and the target at y 2, 48 is
	/// added to the target height every update.
	/// </summary>
	private float followOffset;
	public GameObject ViewCone;

	MinimapPlayerIcon mIcon;
	Cinemachine.CinemachineBrain mCameraBrain;

	public MinimapPlayerIcon Icon
	{
		get
		{
			if (mIcon == null)
			{
				mIcon = GetComponent<MinimapPlayerIcon>();
			}
			return mIcon;
		}
	}

	/// <summary>
	/// Tries the main camera first, then any CinemachineBrain including those on inactive objects.
	/// If both fail, the search repeats on the next access.
	/// </summary>
	private Cinemachine.CinemachineBrain CameraBrain
	{
		get
		{
			if (mCameraBrain == null)
			{
				mCameraBrain = Camera.main.GetComponent<Cinemachine.CinemachineBrain>();
			}
			if (mCameraBrain == null)
			{
				mCameraBrain = FindObjectOfType<Cinemachine.CinemachineBrain>(true);
			}
			return mCameraBrain;
		}
	}

	void OnEnable()
	{
		// Object must be assigned before this component is enabled, because its position is read
		// here.
		followOffset = transform.position.y - Object.transform.position.y;
	}

	void Update()
	{
		if (Mode == UpdateMode.Update)
		{
			UpdatePosition();
		}
	}

	void FixedUpdate()
	{
		if (Mode == UpdateMode.FixedUpdate)
		{
			UpdatePosition();
		}
	}

	void LateUpdate()
	{
		if (Mode == UpdateMode.LateUpdate)
		{
			UpdatePosition();
		}
	}

	public void UpdatePosition()
	{
		var oldPosition = transform.position;
		var oldRotation = transform.rotation;

		// Captured before this transform turns, so the cone eases from its pose at the start of
		// the call.
		var oldConeRotation = Quaternion.identity;
		if (ViewCone)
		{
			oldConeRotation = ViewCone.transform.rotation;
		}

		if (Icon != null)
		{
			// For the player, the yaw comes from the first child of the player's first child. For
			// any other Object, it comes from Icon.Vehicle rather than from Object itself.
			if (Object == Icon.Player)
			{
				transform.rotation = Quaternion.Lerp(oldRotation, Quaternion.Euler(oldRotation.eulerAngles.x, Icon.Player.transform.GetChild(0).GetChild(0).eulerAngles.y, oldRotation.eulerAngles.z), Time.deltaTime * FollowSpeed);
			}
			else
			{
				transform.rotation = Quaternion.Lerp(oldRotation, Quaternion.Euler(oldRotation.eulerAngles.x, Icon.Vehicle.transform.eulerAngles.y, oldRotation.eulerAngles.z), Time.deltaTime * FollowSpeed);
			}
		}
		else
		{
			transform.rotation = Quaternion.Lerp(oldRotation, Quaternion.Euler(oldRotation.eulerAngles.x, Object.transform.rotation.eulerAngles.y, oldRotation.eulerAngles.z), Time.deltaTime * FollowSpeed);
		}

		// The lerp factor is deltaTime times FollowSpeed, so FollowSpeed 1 at 60 fps closes about
		// 1.7% of the gap each frame, and a factor of 1 or more snaps straight to the target.
		transform.position = Vector3.Lerp(oldPosition, Object.transform.position + Offset + new Vector3(0, followOffset, 0), Time.deltaTime * FollowSpeed);

		if (ViewCone != null && CameraBrain != null && CameraBrain.ActiveVirtualCamera != null)
		{
			ViewCone.transform.rotation = Quaternion.Lerp(oldConeRotation, Quaternion.Euler(oldConeRotation.eulerAngles.x, CameraBrain.ActiveVirtualCamera.VirtualCameraGameObject.transform.eulerAngles.y, oldConeRotation.eulerAngles.z), Time.deltaTime * FollowSpeed);
		}
	}
}

using UnityEngine;

public class RotateWithMinimap : MonoBehaviour
{
	[SerializeField]
	private float rotationOffset = 90f;

	MinimapBehaviour _minimap;
	MinimapBehaviour Minimap {
		get {
			if(_minimap == null)
			{
				_minimap = FindObjectOfType<MinimapBehaviour>();
			}

			return _minimap;
		}
	}

	void Update()
	{
		if (Minimap == null)
		{
			return;
		}

		if (Minimap.RotatePinIcons)
		{
			// Lays the icon flat with 90 on x and counter-rotates by the map's yaw; a map at 30
			// degrees with offset 90 gives a z angle of 60.
			transform.localRotation = Quaternion.Euler(90, 0, -Minimap.transform.rotation.eulerAngles.y + rotationOffset);
		}
	}
}

/*
 * Marks a parking spot and decides whether a car may spawn there. A spawn is refused near the
 * camera, near the player or, when the player is on foot, near the mail truck, or when the spot is
 * in the camera's view.
 */
using UnityEngine;
using Lanmevia;

public class ParkingNode : DestinationNode {
	public bool isAvailable = true;
	[Tooltip("The amount of time in minutes a car waits here before leaving")]
	public Vector2 TimeRange;


	public bool isTargetedByAutoPilot;
	public bool SpawnableWhenVisible;

	protected override void Awake() {
		base.Awake();
	}

	#region MonobehaviourFunc
	protected override void OnDrawGizmos() {
		if(Manager == null) {
			Manager = GetComponentInParent<NodeManager>();
		}
	}

	#endregion

	public bool IsSpawnUsable(Camera RenderCamera) {
		if(RenderCamera != null) {
			// Spots that allow visible spawning return before the bound-car check below is
			// reached.
			if(SpawnableWhenVisible) { return true; }
			if(NextNode.AmountOfCarsBoundToThisNode != 0) {
				return false;
			}
			float SQRDist = Vector3.SqrMagnitude(transform.position - RenderCamera.transform.position);
			SQRDist = Mathf.Min(Vector3.SqrMagnitude(transform.position - Singleton<PlayerManager>.Instance.ActivePlayer.transform.position), SQRDist);
			if(!Singleton<PlayerManager>.Instance.IsInVehicle) {
				SQRDist = Mathf.Min(Vector3.SqrMagnitude(transform.position - Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position), SQRDist);
			}
			// 2500 is 50 squared, so anything within 50 units of the nearest reference point
			// refuses the spawn.
			if(SQRDist < 2500) {
				return false;
			}
			return !SimpleSingleton<NodeManager>.Instance.CheckIfObjectIsInView(RenderCamera, gameObject);
		}
		return true;
	}
}

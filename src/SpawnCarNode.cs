/*
 * Road node where cars may spawn, using the same distance and view test as parking spots but with
 * a configurable minimum range and the bound-car check applied first.
 */
using UnityEngine;

public class SpawnCarNode : AINode {
	public PathPrio SpawnPriority = PathPrio.MEDIUM;
	public bool SpawnableWhenVisible;
	public bool SpawnableForTrucks;
	public float MinSpawnRangeOverride;

	#region MonobehaviourFunc
	protected override void OnDrawGizmos() {
		if(Manager == null) {
			Manager = GetComponentInParent<NodeManager>();
		}
	}
	#endregion
	public bool IsSpawnUsable(Camera RenderCamera) {
		if(RenderCamera != null) {
			// A car bound to the next node blocks spawning here even when SpawnableWhenVisible is
			// set.
			if(NextNode.AmountOfCarsBoundToThisNode != 0) {
				return false;
			} else {
				if(SpawnableWhenVisible) { return true; }
				float SQRDist = Vector3.SqrMagnitude(transform.position - RenderCamera.transform.position);
				SQRDist = Mathf.Min(Vector3.SqrMagnitude(transform.position - Lanmevia.Singleton<PlayerManager>.Instance.ActivePlayer.transform.position), SQRDist);
				if(!Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle) {
					SQRDist = Mathf.Min(Vector3.SqrMagnitude(transform.position - Lanmevia.Singleton<PlayerManager>.Instance.MailTruckStatic.transform.position), SQRDist);
				}

				// Distances are compared squared; for example, an override of 30 refuses anything
				// closer than 900 squared units, that is 30 units.
				float MinDist = MinSpawnRangeOverride == 0 ? 50 : MinSpawnRangeOverride;
				if(SQRDist < (MinDist) * MinDist) {
					return false;
				}
				return !SimpleSingleton<NodeManager>.Instance.CheckIfObjectIsInView(RenderCamera, gameObject);
			}
		}
		return true;
	}
}

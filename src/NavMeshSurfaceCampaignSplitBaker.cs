/*
 * Bakes the nav mesh for this object's campaign only. It deactivates every active object tagged
 * with a different campaign, builds the surface, then reactivates exactly those objects.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshSurface))]
[RequireComponent(typeof(CampaignSplitIdentifier))]
public class NavMeshSurfaceCampaignSplitBaker : MonoBehaviour
{
	[SerializeField]
	private NavMeshSurface navMeshSurface;
	[SerializeField]
	private CampaignSplitIdentifier campaignSplitIdentifier;

	private Campaign campaign => campaignSplitIdentifier.Campaign;

	public void BakeNavmesh()
	{
		// Passing false returns only active objects, so objects that were already inactive stay
		// inactive after the bake.
		CampaignSplitIdentifier[] campaignSplitIdentifiers = GameObject.FindObjectsOfType<CampaignSplitIdentifier>(false);

		for (int i = 0; i < campaignSplitIdentifiers.Length; i++)
		{
			if (campaignSplitIdentifiers[i].Campaign != campaign)
			{
				campaignSplitIdentifiers[i].gameObject.SetActive(false);
			}
		}

		navMeshSurface.BuildNavMesh();

		for (int i = 0; i < campaignSplitIdentifiers.Length; i++)
		{
			if (campaignSplitIdentifiers[i].Campaign != campaign)
			{
				campaignSplitIdentifiers[i].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor; it fills both
	/// references from this GameObject.
	/// </summary>
	void Reset()
	{
		navMeshSurface = GetComponent<NavMeshSurface>();
		campaignSplitIdentifier = GetComponent<CampaignSplitIdentifier>();
	}
}

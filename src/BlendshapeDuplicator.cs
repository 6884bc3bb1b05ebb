/*
 * Every LateUpdate it copies each blend shape weight from the main renderer onto the other listed
 * renderers. The copy goes by index, so the meshes must list their shapes in the same order.
 */
using UnityEngine;

public class BlendshapeDuplicator : MonoBehaviour
{
    public SkinnedMeshRenderer MainSkinnedMeshRenderer;
    [SerializeField] private SkinnedMeshRenderer[] renderersToUpdate;

    /// <summary>
    /// True if any listed mesh has a different number of blend shapes than the main mesh.
    /// </summary>
    private bool isRenderersToUpdateInvalid
    {
        get
        {
            foreach (SkinnedMeshRenderer renderer in renderersToUpdate)
            {
                if (renderer.sharedMesh.blendShapeCount != MainSkinnedMeshRenderer.sharedMesh.blendShapeCount)
                {
                    return true;
                }
            }

            return false;
        }
    }

    private void LateUpdate()
    {
        for (int i = 0; i < MainSkinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
        {
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in renderersToUpdate)
            {
                // Skips inactive objects, and skips the main renderer if it is also in the list.
                if (skinnedMeshRenderer.gameObject.activeSelf && skinnedMeshRenderer != MainSkinnedMeshRenderer)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(i, MainSkinnedMeshRenderer.GetBlendShapeWeight(i));
                }
            }
        }
    }
}

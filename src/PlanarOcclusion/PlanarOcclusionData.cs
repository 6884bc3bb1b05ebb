/*
 * Describes flat occluder volumes for an occlusion system. PlanarOccluder is a serializable record
 * of a box, a world matrix and a mesh. PlanarOccluderComponent runs in the editor, fills that
 * record from its own transform and a child MeshFilter each time it is validated, and draws it as
 * a gizmo. While enabled, it stays registered in PlanarOcclusionRenderer's static component list.
 * PlanarOcclusionData is an asset that stores an array of such records.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace PlanarOcclusion
{
    [System.Serializable]
    public class PlanarOccluder
    {
        public Bounds bounds;
        public Matrix4x4 worldMatrix;
        public Mesh mesh;
    }

    [ExecuteInEditMode]
    public class PlanarOccluderComponent : MonoBehaviour
    {
        public PlanarOccluder occluder;
        public Mesh mesh;
        MeshFilter meshFilter;

        void OnValidate()
        {
            if (occluder == null) 
            {
                occluder = new PlanarOccluder();
            }

            // Unity strips objects tagged EditorOnly from player builds, so the occluder object
            // exists only in the editor.
            if (!gameObject.CompareTag("EditorOnly"))
            {
                gameObject.tag = "EditorOnly";
            }

            // The child MeshFilter is searched only when no mesh is assigned, so a mesh set by
            // hand is kept and copied into the record.
            if (!mesh)
            {
                meshFilter = GetComponentInChildren<MeshFilter>();
                if (meshFilter)
                {
                    mesh = meshFilter.sharedMesh;
                }
            }
            if (mesh)
            {
                occluder.mesh = mesh;
            }
            UpdateOccluder();
        }

        void OnDrawGizmos()
        {
            // Scale is left at one here because the cube size already comes from the local scale
            // stored in the bounds.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Gizmos.color = new Color(1, 1, 1, 0.25f);
            Gizmos.DrawWireCube(Vector3.zero, occluder.bounds.size);
        }

        public void UpdateOccluder() 
        {
            occluder.worldMatrix = transform.localToWorldMatrix;
            // The box size is the local scale and its center is the world position. For example, a
            // local scale of (2, 1, 4) gives a 2×1×4 box at the object's position, and any parent
            // scale is ignored.
            occluder.bounds.size = transform.localScale;
            occluder.bounds.center = transform.position;

            // This could be expensive to run this every time the transform updates!
            // Might need a better workflow.
            if (!meshFilter)
            {
                meshFilter = GetComponentInChildren<MeshFilter>();
            }
            if (meshFilter)
            {
                // This refreshes only the component's mesh field; OnValidate is what copies it
                // into occluder.mesh.
                mesh = meshFilter.sharedMesh;
            }
        }

        void OnEnable()
        {
            // The component is listed only while enabled and is removed again in OnDisable.
            PlanarOcclusionRenderer.occluderComponents.Add(this);
        }

        void OnDisable()
        {
            PlanarOcclusionRenderer.occluderComponents.Remove(this);
        }
    }

    [CreateAssetMenu(fileName = "New planar occlusion data", menuName = "Atmos/Planar occlusion data")]
    public class PlanarOcclusionData : ScriptableObject
    {
        public PlanarOccluder[] occluders;
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace PlanarOcclusion
{
    /// <summary>
    /// Renders the registered occluders from above into an occlusion texture. The engine here
    /// draws nothing, so the target keeps what it holds.
    /// </summary>
    public class PlanarOcclusionRenderer : MonoBehaviour
    {
        public static PlanarOcclusionRenderer Instance { get; private set; }

        public static List<PlanarOccluderComponent> occluderComponents = new List<PlanarOccluderComponent>();

        private readonly List<PlanarOccluder> batch = new List<PlanarOccluder>();

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Collects the occluders that have a mesh into the batch that Render draws.
        /// </summary>
        public void CreateRenderingBatches()
        {
            batch.Clear();
            foreach (PlanarOccluderComponent component in occluderComponents)
            {
                if (component != null && component.occluder != null && component.occluder.mesh != null)
                    batch.Add(component.occluder);
            }
        }

        public void Render(RenderTexture target, Vector3 center, float halfSize, int size)
        {
            Matrix4x4 projection = Matrix4x4.Ortho(-halfSize, halfSize, -halfSize, halfSize, -1000f, 1000f);
            foreach (PlanarOccluder occluder in batch)
            {
                if (occluder.bounds.Intersects(new Bounds(center, new Vector3(halfSize * 2f, 2000f, halfSize * 2f))))
                    Graphics.DrawMesh(occluder.mesh, projection * occluder.worldMatrix, null, 0);
            }
        }
    }
}

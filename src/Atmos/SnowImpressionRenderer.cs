/*
 * Hands a renderer to the snow imprint pass. While the component is enabled, normal drawing is
 * switched off and the renderer is listed in the shared static list the pass draws. Disabling or
 * destroying the component restores normal rendering and removes the renderer.
 */
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class SnowImpressionRenderer : MonoBehaviour
    {
        public Renderer renderer;
        
        private void Reset()
        {
            renderer = GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            if (renderer)
            {
                renderer.forceRenderingOff = true;
                SnowImprintRenderPass.Renderers.Add(renderer);
            }
        }

        private void OnDisable()
        {
            if (renderer)
            {
                renderer.forceRenderingOff = false;
            }
            // Removal runs even when renderer is missing; List.Remove returns false when the item
            // is absent.
            SnowImprintRenderPass.Renderers.Remove(renderer);
        }

        private void OnDestroy()
        {
            if (renderer)
            {
                renderer.forceRenderingOff = false;
            }
            SnowImprintRenderPass.Renderers.Remove(renderer);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = renderer.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(1, 0, 1));
        }
    }
}

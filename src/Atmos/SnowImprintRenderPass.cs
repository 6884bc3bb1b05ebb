/*
 * On enable it creates a square render target, publishes it as a global texture and hooks every
 * camera's pre-render. For the scene camera outside play mode, or a MainCamera-tagged camera, it
 * places a pivot ahead of the camera and snaps it through ProjectionUtils. It then redraws all
 * listed renderers into the target, optionally culled to the top-down frustum.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Atmos
{
    /// <summary>
    /// Renders all snow impression quads top-down in a reasonable radius around the camera into a global buffer.
    /// </summary>
    [ExecuteInEditMode]
    public class SnowImprintRenderPass : MonoBehaviour
    {
        /// <summary>
        /// Pulls the pivot back, so it sits renderDistance minus this many units ahead of the
        /// camera.
        /// </summary>
        const float frustumBackwardsOffset = 1f;

        [System.NonSerialized]
        public RenderTexture renderTarget;

        public bool culling = true;
        public int renderResolution = 1024;
        [Min(2)]
        public float renderDistance = 5f;

        public bool debugRT;

        readonly int _SnowImprintCoords = Shader.PropertyToID("_SnowImprintCoords");
        readonly int _SnowImprintBuffer = Shader.PropertyToID("_SnowImprintBuffer");

        CommandBuffer cmd;
        Vector4 coords;
        Bounds frustumBounds;
        Rect viewPortRect;
        Matrix4x4 view, projection;

        public static readonly System.Collections.Generic.List<Renderer> Renderers = new System.Collections.Generic.List<Renderer>();
        /// <summary>
        /// Filled in place by CalculateFrustumPlanes and shared by all instances.
        /// </summary>
        static readonly Plane[] frustrumPlanes = new Plane[6];

        private void OnEnable()
        {
            // The size is fixed from renderResolution at enable time.
            renderTarget = new RenderTexture(renderResolution, renderResolution, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            renderTarget.name = "SnowImprintBuffer";
            Shader.SetGlobalTexture(_SnowImprintBuffer, renderTarget);

            cmd = new CommandBuffer();
            cmd.name = "Snow Imprint Buffer";

            Camera.onPreRender += RenderCallback;
        }

        private void OnDisable()
        {
            Camera.onPreRender -= RenderCallback;

            Shader.SetGlobalVector(_SnowImprintCoords, Vector4.zero);
            DestroyImmediate(renderTarget);
        }

        private void RenderCallback(Camera targetCamera)
        {
            // && binds tighter than ||, so this matches the scene view outside play mode, or any
            // MainCamera-tagged camera.
            if (targetCamera.cameraType == CameraType.SceneView && !Application.isPlaying || 
                targetCamera.CompareTag("MainCamera"))
            {
                Vector3 pivot = targetCamera.transform.position + (targetCamera.transform.forward * (renderDistance - frustumBackwardsOffset));
                pivot = ProjectionUtils.GetStabilizedProjectionPosition(pivot, renderDistance, renderResolution);
                Render(renderTarget, pivot, renderDistance, renderResolution);
            }
        }

        void Render(RenderTexture renderTarget, Vector3 pivot, float areaSize, int resolution)
        {
            frustumBounds = new Bounds(pivot, Vector3.one * areaSize);

            view = ProjectionUtils.GetTopDownView(pivot);
            projection = ProjectionUtils.GetTopDownProjection(areaSize);
            cmd.SetViewProjectionMatrices(view, projection);

            if (culling)
            {
                // Planes are refreshed only when culling is on, which is also the only time they
                // are tested.
                GeometryUtility.CalculateFrustumPlanes(projection * view, frustrumPlanes);
            }

            // For example, pivot x 10, z 4 and areaSize 5 give coords (-5, 1, 10, 1).
            coords.x = 1f - pivot.x - frustumBackwardsOffset + areaSize;
            coords.y = 1f - pivot.z - frustumBackwardsOffset + areaSize;
            coords.z = areaSize * 2;
            coords.w = 1;

            cmd.SetGlobalVector(_SnowImprintCoords, coords);
            viewPortRect.width = resolution;
            viewPortRect.height = resolution;

            cmd.SetViewport(viewPortRect);
            cmd.SetRenderTarget(renderTarget);
            // Clears colour but not depth.
            cmd.ClearRenderTarget(false, true, new Color(0f, 0.5f, 0.5f, 0f));

            foreach (Renderer r in Renderers)
            {
                if (!culling || GeometryUtility.TestPlanesAABB(frustrumPlanes, r.bounds))
                {
                    // Each renderer draws with its shared material, submesh 0 and pass 0.
                    cmd.DrawRenderer(r, r.sharedMaterial, 0, 0);
                }
            }

            // Runs immediately inside the callback, then clears, so the next camera starts from an
            // empty buffer.
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireCube(frustumBounds.center, frustumBounds.size);
        }
    }
}

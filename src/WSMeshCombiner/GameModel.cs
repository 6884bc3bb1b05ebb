/*
 * Plain data record for one renderable: its source object, batch ID, bounds, matrix, transform,
 * naming, layer, mesh, material and shadow mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace WSMeshCombiner
{
    public class GameModel
    {
        public GameObject source;
        public int batchID = -1;
        public Bounds bounds;
        public Matrix4x4 matrix;
        public Transform transform;
        public string name, tag;
        public int layer;

        public Mesh mesh;
        public Material material;
        public UnityEngine.Rendering.ShadowCastingMode shadowMode;
    }
}

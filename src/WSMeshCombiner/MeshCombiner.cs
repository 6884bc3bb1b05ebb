/*
 * Turns each Batch into a new static GameObject that holds one combined mesh drawn with the
 * batch's material, tag, layer and shadow mode. CreateObjectFromBatch merges every model's mesh,
 * placed by its world matrix, into a single submesh. CenterPivot then moves the object to the
 * mesh's bounds center and shifts the vertices back so the geometry keeps its world position.
 * TransformToMatrix builds those world matrices, and MatrixToTransform writes a matrix back into a
 * Transform.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WSMeshCombiner
{
    /// <summary>
    /// Mesh Combiner class.
    /// </summary>
    public class MeshCombiner
    {
        public List<Batch> batches = new List<Batch>();

        public List<GameObject> ProcessBatches()
        {
            List<GameObject> outBatches = new List<GameObject>();

            foreach (Batch b in batches)
            {
                outBatches.Add(CreateObjectFromBatch(b));
            }

            return outBatches;
        }

        public static GameObject CreateObjectFromBatch(Batch batch)
        {
            GameObject outObject = new GameObject();

            outObject.tag = batch.tag;
            outObject.layer = batch.layer;

            outObject.isStatic = true;
            Mesh mesh = null;

            int len = batch.models.Count;

            CombineInstance[] combines = new CombineInstance[len];

            for (int i = 0; i < combines.Length; i++)
            {
                combines[i].mesh = batch.models[i].mesh;
                combines[i].transform = batch.models[i].matrix;
            }

            mesh = new Mesh();
            // CreateGameModels skips any object whose name contains _Combined, so this suffix
            // keeps combined objects from being batched again.
            mesh.name = batch.material.name + "_Combined";
            // Merging submeshes leaves one submesh for the batch's single material, and applying
            // the matrices bakes each model into world space. AddToBatch keeps each batch below
            // 65534 vertices, which fits 16-bit indices.
            mesh.CombineMeshes(combines, true, true, false);

            mesh = CenterPivot(outObject.transform, mesh);
            
            outObject.name = mesh.name;
            
            //Check for the pre-defined naming
            if (batch.shadowMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
            {
                outObject.name = "ShadowCaster";
            }

            MeshFilter filter = outObject.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;

            MeshRenderer renderer = outObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = batch.material;
            renderer.shadowCastingMode = batch.shadowMode;

            return outObject;
        }

        public static Mesh CenterPivot(Transform t, Mesh m)
        {
            Mesh myMesh = m;

            Bounds b = m.bounds;
            // Example: the new object starts at the origin and the bounds center is (4,0,2), so
            // the offset is (4,0,2). Vertex (5,0,2) becomes (1,0,2), which is still (5,0,2) in
            // world space because the object has no rotation or scale.
            Vector3 offset2 = b.center - t.position;
            t.transform.position = b.center;

            Vector3[] verticies = m.vertices;
            for (int i = 0; i < m.vertexCount; i++)
            {
                verticies[i] = verticies[i] - offset2;
            }

            myMesh.vertices = verticies;
            myMesh.RecalculateBounds();

            return myMesh;
        }

        public static Matrix4x4 TransformToMatrix(Transform t)
        {
            Matrix4x4 m = new Matrix4x4();
            m.SetTRS(t.position, t.rotation, t.lossyScale);
            return m;
        }

        public static void MatrixToTransform(Matrix4x4 m, Transform t)
        {
            t.position = new Vector3(m.m03, m.m13, m.m23);

            t.forward = new Vector3(m.m02, m.m12, m.m22);
            t.up = new Vector3(m.m01, m.m11, m.m21);

            t.rotation = Quaternion.LookRotation(t.forward, t.up);

            Vector3 localScale = new Vector3();
            localScale.x = new Vector4(m.m00, m.m10, m.m20, m.m30).magnitude;
            localScale.y = new Vector4(m.m01, m.m11, m.m21, m.m31).magnitude;
            localScale.z = new Vector4(m.m02, m.m12, m.m22, m.m32).magnitude;

            t.localScale = localScale;
        }
    }
}

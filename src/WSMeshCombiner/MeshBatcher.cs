using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WSMeshCombiner
{
    /// <summary>
    /// Batcher class which runs the batching process, and populates several fragments of information 
    /// including separating batches based upon material instances, and meshes with many sub meshes.
    /// </summary>
    public class MeshBatcher
    {
        private static bool Debug = false;

        /// <summary>
        /// Returns a particular submesh. Queries the cache first to avoid doing
        /// the work again.
        /// </summary>
        public static Mesh GetSubMesh(Mesh source, int idx)
        {
            Mesh submesh = null;

            SubMesh prospect = new SubMesh();

            bool foundSubmesh = false;

            // Loop through the cache and see if we have already extracted the requested submesh
            // if we have, return the Mesh. Otherwise, add the submesh to the cache and return the Mesh.
            foreach (SubMesh m in submeshCache)
            {
                if (m.mainMesh == source && m.index == idx)
                {
                    foundSubmesh = true;
                    prospect = m;
                    submesh = m.mesh;
                }
            }

            if (!foundSubmesh)
            {
                prospect.index = idx;
                prospect.mainMesh = source;
                prospect.mesh = source.GetSubmesh(idx); //Fill The Data
                submeshCache.Add(prospect);

                submesh = prospect.mesh;
            }

            return submesh;
        }

        /// <summary>
        /// Flattens the per-object results into one list; objects that yield null are skipped.
        /// </summary>
        public static List<GameModel> CreateGameModels(GameObject[] objects)
        {
            List<GameModel> output = new List<GameModel>();

            for (int i = 0; i < objects.Length; i++)
            {
                GameModel[] output2 = CreateGameModels(objects[i]);

                if (output2 != null)
                {
                    for (int c = 0; c < output2.Length; c++)
                    {
                        output.Add(output2[c]);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns one model per submesh, or null when the object is skipped or lacks an enabled
        /// renderer with a filter.
        /// </summary>
        public static GameModel[] CreateGameModels(GameObject go)
        {
            // Combined output is named with _Combined and marked static, so these checks keep a
            // rerun from batching it again.
            if (go.name.Contains("_Combined")) return null;

            if (go.isStatic) return null;

            if (go.scene != SceneManager.GetActiveScene()) return null;

            GameModel[] batchModels = null;
            GameModel batchModel = null;

            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            MeshFilter mf = go.GetComponent<MeshFilter>();

            if ((mr && mf) && mr.enabled)
            {
                batchModels = new GameModel[Mathf.Min(mf.sharedMesh.subMeshCount, mr.sharedMaterials.Length)];

                for (int s = 0; s < batchModels.Length; s++)
                {
                    batchModel = new GameModel();
                    batchModel.source = go;

                    batchModel.name = go.name;
                    batchModel.tag = go.tag;
                    batchModel.layer = go.layer;

                    batchModel.transform = go.transform;
                    batchModel.matrix = WSMeshCombiner.MeshCombiner.TransformToMatrix(batchModel.transform);

                    batchModel.bounds = mr.bounds;
                    batchModel.shadowMode = mr.shadowCastingMode;

                    // Single-submesh meshes are used as they are; only multi-submesh meshes go
                    // through the submesh cache.
                    batchModel.mesh = (mf.sharedMesh.subMeshCount > 1) ? MeshBatcher.GetSubMesh(mf.sharedMesh, s) : mf.sharedMesh;
                    // The material index follows the submesh index.
                    batchModel.material = mr.sharedMaterials[s];

                    batchModels[s] = batchModel;
                }
            }

            return batchModels;
        }

        public static void BatchModels(List<Batch> batches, List<GameModel> models)
        {
            foreach (GameModel model in models)
            {
                AddToBatch(batches, model);
            }
        }

        public static void ClearBatches(List<Batch> batches)
        {
            // The cache is cleared together with the batches so cached submeshes do not carry over
            // into the next batch run.
            submeshCache.Clear();
            batches.Clear();
            return;
        }

        private static void AddToBatch(List<Batch> batches, GameModel model)
        {
            bool added = false;

            // A positive batchID marks a model that is already in a batch.
            if (model.batchID > 0)
            {
                UnityEngine.Debug.LogError("<color=red>" + model.name + " already batched!</color>");
                return;
            }

            foreach (Batch batch in batches)
            {
                // Add model to the first compatible batch
                added = 
                       ((batch.material == model.material)
                    && (batch.shadowMode == model.shadowMode)
                    && (batch.tag == model.tag)
                    && (batch.layer == model.layer)
                    && (batch.vertexCount + model.mesh.vertexCount) < 65534);

                if (added)
                {
                    batch.AddModel(model);
                    return;
                }
            }

            // Create a new batch, ran if adding the model failed above.
            if (!added)
            {
                // Reached only when no existing batch matched all four keys within the vertex cap.
                Batch batch = Batch.New(model);
                batches.Add(batch);

                batch.AddModel(model);
            }
        }

        public static List<SubMesh> submeshCache = new List<SubMesh>();

        public class SubMesh
        {
            //The identifier for the submesh.
            public int index;

            // The actual technical mesh.
            public Mesh mesh;

            // The master mesh which was parent.
            public Mesh mainMesh;

            // The number of vertices in the submesh.
            public int vertexCount;
        }
    }
}

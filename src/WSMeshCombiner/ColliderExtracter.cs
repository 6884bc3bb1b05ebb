/*
 * Builds standalone collider objects that mirror the colliders on static scene meshes and records
 * them in a list. ExtractFromMeshes filters its input and skips sources that AlreadyExtracted
 * finds unchanged. It then asks CreateCollisionObject for copies of the rest. Each WorldCollider
 * records its source's transform and dimensions, then creates a new object with the same collider
 * type under a shared "ExtractedColliders" parent. DestroyColliders removes every generated object
 * and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace WSMeshCombiner
{
    public class ColliderExtracter : MonoBehaviour
    {
        public const string colliderParentName = "ExtractedColliders";
        static GameObject colliderParent;

        public List<WorldCollider> colliders = new List<WorldCollider>();

        public void ExtractFromMeshes(List<GameObject> objects)
        {
            Scene activeScene = SceneManager.GetActiveScene();
            for (int i = 0; i < objects.Count; i++)
            {
                // Generated objects carry the "_Collider" suffix, so this check stops copies from
                // being copied again.
                if ((objects[i] == null) ||
                  !objects[i].isStatic || !objects[i].activeInHierarchy ||
                  (objects[i].scene != activeScene) ||
                  objects[i].name.Contains("_Collider"))
                    continue;

                if (objects[i].GetComponent<MeshRenderer>())
                {
                    // The list starts empty, so a source that is already extracted adds nothing. A
                    // null result from CreateCollisionObject is skipped below.
                    List<WorldCollider> wc = new List<WorldCollider>();
                    if (!AlreadyExtracted(objects[i]))
                        wc = CreateCollisionObject(objects[i]);

                    if (wc != null)
                    {
                        foreach (WorldCollider w in wc)
                        {
                            if (w != null)
                                colliders.Add(w);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a record for go exists whose stored position and rotation still match
        /// the source. If the source has moved, the generated object is destroyed and false lets
        /// the caller rebuild it. With several records, the last matching record decides the
        /// result.
        /// </summary>
        bool AlreadyExtracted(GameObject go)
        {
            bool clear = false;
            foreach (WorldCollider w in colliders)
            {
                if (w.source == null)
                    continue;

                if (w.source == go)
                {
                    clear = true;

                    if (w.position != w.source.transform.position || w.rotation != w.source.transform.rotation)
                    {
                        DestroyImmediate(w.gameObject);
                        clear = false;
                    }
                }
            }

            return clear;
        }

        public void DestroyColliders()
        {
            foreach (WorldCollider w in colliders)
            {
                DestroyImmediate(w.gameObject);
            }
            colliders.Clear();
        }

        public static List<WorldCollider> CreateCollisionObject(GameObject go)
        {
            Collider[] colliders = go.GetComponentsInChildren<Collider>();
            List<WorldCollider> worldColliders = new List<WorldCollider>();

            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    // GetComponentsInChildren also returns child colliders, but only colliders on
                    // go itself are copied.
                    if (colliders[i].gameObject == go)
                    {
                        // A single trigger or disabled collider on go abandons the whole object.
                        // Copies made so far are destroyed and null is returned.
                        if (colliders[i].isTrigger || !colliders[i].enabled)
                        {
                            foreach (WorldCollider made in worldColliders)
                                DestroyImmediate(made.gameObject);
                            return null;
                        }

                        WorldCollider wc = new WorldCollider(colliders[i]);
                        worldColliders.Add(wc);
                    }
                }
            }
            return worldColliders;
        }


        [System.Serializable]
        public class WorldCollider
        {
            public GameObject source;
            public GameObject gameObject;
            public System.Type type;
            public Vector3 position;
            public Quaternion rotation;
            public float radius;
            public Vector3 center, size;

            public WorldCollider(Collider c)
            {
                source = c.gameObject;
                type = c.GetType();
                position = c.gameObject.transform.position;
                rotation = c.gameObject.transform.rotation;
                BoxCollider bc = c.gameObject.GetComponent<BoxCollider>();
                // The radius is half the world-space bounds width along x.
                radius = c.bounds.extents.x;
                // A BoxCollider supplies its local center and size. Other collider types use world
                // bounds, with each size axis multiplied by the local scale; for example, a bounds
                // size of 2 with a scale of 2 gives 4.
                center = bc ? bc.center : c.bounds.center;
                size = new Vector3(
                    bc ? bc.size.x : c.bounds.size.x * c.gameObject.transform.localScale.x,
                    bc ? bc.size.y : c.bounds.size.y * c.gameObject.transform.localScale.y,
                    bc ? bc.size.z : c.bounds.size.z * c.gameObject.transform.localScale.z);

                gameObject = new GameObject();
                gameObject.transform.position = position;
                gameObject.transform.rotation = rotation;
                // The new object copies the source's local scale so that the box size in local
                // units keeps the same meaning.
                gameObject.transform.localScale = c.gameObject.transform.localScale;
                gameObject.name = c.name + "_Collider";
                gameObject.tag = "Streamer_Collision";
                gameObject.layer = c.gameObject.layer;
                gameObject.isStatic = true;
                // The parent is cached in a static field, found by name, or created once, and
                // renamed on every call.
                if (!colliderParent)
                    colliderParent = GameObject.Find(colliderParentName);
                if (!colliderParent)
                    colliderParent = new GameObject();
                colliderParent.name = colliderParentName;
                if (colliderParent)
                    gameObject.transform.parent = colliderParent.transform;
                // Adds a fresh collider of the source's concrete type to the generated object.
                gameObject.AddComponent(type);
            }
        }
    }
}

/*
 * Reuses prefab instances instead of instantiating new ones each time. Three collections share the
 * state: a queue of parked instances per prefab, a map from every instance this manager created to
 * its prefab, and the set of instances currently parked. SpawnObject takes from the queue or
 * creates a new instance, then places and activates it. Store parks instances and deactivates
 * them. The static wrappers fall back to plain Instantiate and Destroy when no manager exists, so
 * callers need not check.
 */
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;

namespace ObjectPooling
{
    /// <summary>
    /// Keeps inactive copies of prefabs under root and hands them out again instead of
    /// instantiating. Released objects go back to their prefab's pool; objects that no pool made
    /// are destroyed.
    /// </summary>
    public class ObjectPoolManager : Singleton<ObjectPoolManager>
    {
        public Transform root;

        /// <summary>
        /// A queue can still hold instances that were destroyed while parked; SpawnObject skips
        /// them.
        /// </summary>
        private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
        /// <summary>
        /// Filled by Create for every instance it makes. This map is how ReleaseObject tells that
        /// an instance belongs to a pool.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Instances sitting in a queue. This keeps one instance from being queued twice, and
        /// SpawnObject removes it on the way out.
        /// </summary>
        private readonly HashSet<GameObject> pooled = new HashSet<GameObject>();

        private void Awake()
        {
            // Without a root set in the inspector, parked instances go under this manager's own
            // transform.
            if (root == null)
                root = transform;
        }

        public void WarmPool(GameObject prefab, int count)
        {
            // A count of zero or less does nothing. Every call adds new instances, so warming
            // twice doubles the stock.
            for (int i = 0; i < count; i++)
                Store(Create(prefab));
        }

        public bool IsPrewarmed(GameObject prefab)
        {
            // True only while at least one parked instance waits, so a pool whose instances are
            // all handed out reads as not warmed.
            return pools.TryGetValue(prefab, out Queue<GameObject> pool) && pool.Count > 0;
        }

        public GameObject SpawnObject(GameObject prefab)
        {
            // Uses the prefab asset's own position and rotation, with no parent.
            return SpawnObject(prefab, prefab.transform.position, prefab.transform.rotation, null);
        }

        public GameObject SpawnObject(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject instance = null;
            if (pools.TryGetValue(prefab, out Queue<GameObject> pool))
            {
                // A destroyed instance compares equal to null in Unity, so the loop drops
                // destroyed instances until it finds a live one or the queue runs out.
                while (instance == null && pool.Count > 0)
                    instance = pool.Dequeue();
            }
            if (instance == null)
                instance = Create(prefab);

            // Taking the instance out of the parked set lets a later release queue it again.
            pooled.Remove(instance);
            // SetParent with false keeps local values; SetPositionAndRotation then sets the world
            // pose. The result is the given pose whatever the parent, and the object is activated
            // only after it is placed.
            instance.transform.SetParent(parent, false);
            instance.transform.SetPositionAndRotation(position, rotation);
            instance.SetActive(true);
            return instance;
        }

        public void ReleaseObject(GameObject instance)
        {
            // Instances that Create did not make, such as plain Instantiate copies, are destroyed
            // instead of pooled.
            if (!prefabOfInstance.ContainsKey(instance))
            {
                Destroy(instance);
                return;
            }
            Store(instance);
        }

        public static GameObject StaticSpawnObject(GameObject prefab)
        {
            return HasInstance ? Instance.SpawnObject(prefab) : Instantiate(prefab);
        }

        public static void StaticReleaseObject(GameObject instance)
        {
            if (HasInstance)
                Instance.ReleaseObject(instance);
            else
                Destroy(instance);
        }

        public static void StaticWarmPool(GameObject prefab, int count = 1)
        {
            // With no manager, warming does nothing.
            if (HasInstance)
                Instance.WarmPool(prefab, count);
        }

        private GameObject Create(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab, root);
            prefabOfInstance[instance] = prefab;
            return instance;
        }

        /// <summary>
        /// Deactivating an object with an ObjectPoolRelease releases it again, which the pooled
        /// set turns away.
        /// </summary>
        private void Store(GameObject instance)
        {
            if (!pooled.Add(instance))
                return;
            // The indexer throws for an unknown instance. ReleaseObject checks for this first, and
            // WarmPool passes only instances fresh from Create.
            GameObject prefab = prefabOfInstance[instance];
            if (!pools.TryGetValue(prefab, out Queue<GameObject> pool))
                pools[prefab] = pool = new Queue<GameObject>();
            pool.Enqueue(instance);
            instance.SetActive(false);
            instance.transform.SetParent(root, false);
        }
    }
}

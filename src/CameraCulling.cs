/*
 * Keeps one static CullingGroup for the render camera over a fixed array of 16000 bounding
 * spheres, and hands out sphere slots to SceneSplitManager objects through a list of free indices.
 * Initialize, run from Start, creates the array and fills the free list with every index from 0 to
 * 15999. Register takes the index at the front of that list and writes the split's radius and
 * bounds center into that slot. UnRegister puts the index back at the end. Because all state is
 * static, Register assigns a slot only after Initialize has filled the free list.
 */
using System.Collections.Generic;
using UnityEngine;
 
/// <summary>
/// Keeps a CullingGroup with a pool of bounding spheres, one for each registered SceneSplitManager.
/// SceneSplitManagers Register themselves to get a sphere and UnRegister to give it back.
/// </summary>
public class CameraCulling : MonoBehaviour
{
    public static List<SceneSplitManager> sceneSplitManagers = new List<SceneSplitManager>();
    /// <summary>
    /// Free sphere slots are taken from the front and returned at the back, so a released index is
    /// reused only after every index queued ahead of it.
    /// </summary>
    public static List<int> indexPool = new List<int>();
 
    public static CullingGroup CullingGroup;
    public static BoundingSphere[] spheres;
 
    public static CameraCulling Instance;
    public Camera renderCamera;
    const int POOL_SIZE = 16000;
 
    public static void Register(SceneSplitManager split)
    {
        sceneSplitManagers.Add(split);
 
        // When all 16000 slots are taken, an error is logged and no sphere is assigned.
        if(indexPool.Count == 0)
        {
            Debug.LogError("CameraCulling, max pool size of " + POOL_SIZE + " reached!");
            return;
        }
 
        split.cullingSphereIndex = indexPool[0];
        indexPool.RemoveAt(0);
        // The slot is written in place in the array the CullingGroup was given, so the group sees
        // it without another SetBoundingSpheres call.
        spheres[split.cullingSphereIndex].radius = split.radius;
 
        spheres[split.cullingSphereIndex].position = split.bounds.center;
    }
    public static void UnRegister(SceneSplitManager split)
    {
        sceneSplitManagers.Remove(split);
        indexPool.Add(split.cullingSphereIndex);
    }
 
    void Start()
    {
        Instance = this;
        renderCamera = GetComponent<Camera>();
        Initialize();
    }
    void OnEnable()
    {
        CullingGroup = new CullingGroup();
        CullingGroup.targetCamera = renderCamera;
        CullingGroup.SetBoundingSpheres(spheres);
        // The count is the full pool size, so the group tests all 16000 spheres, including
        // unassigned ones.
        CullingGroup.SetBoundingSphereCount(POOL_SIZE);
    }
    void OnDisable()
    {
        CullingGroup.Dispose();
    }
    void Initialize()
    {
        CullingGroup = new CullingGroup();
        CullingGroup.targetCamera = renderCamera;
        spheres = new BoundingSphere[POOL_SIZE];
        CullingGroup.SetBoundingSpheres(spheres);
        CullingGroup.SetBoundingSphereCount(POOL_SIZE);
 
        indexPool.Clear();
        for (int i = 0; i < POOL_SIZE; i++)
        {
            indexPool.Add(i);
        }
    }
}

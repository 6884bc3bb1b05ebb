using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AddressablePreloader : MonoBehaviour
{
    // Reference to the asset that needs to be preloaded
    public List<AssetReference> assetsToPreload;

    // List to store operation handles for loaded assets
    private List<AsyncOperationHandle<GameObject>> operationHandles = new List<AsyncOperationHandle<GameObject>>();

    // Start is called before the first frame update
    public IEnumerator Start()
    {
        // Survives scene loads, so OnDestroy runs only when this object itself goes away.
        DontDestroyOnLoad(this);
        // Start preloading the asset as soon as the scene starts
        foreach(var asset in assetsToPreload)
        {
            var opHandle = Addressables.LoadAssetAsync<GameObject>(asset);
            // Assets load one at a time. A failure is logged and the loop moves on to the next
            // asset.
            yield return opHandle;
            if (opHandle.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError("Failed to load AssetReference " + asset.RuntimeKey);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (var opHandle in operationHandles)
        {
            Addressables.Release(opHandle);
        }
    }
}

/*
 * Loads a prefab through an Addressables reference when ManualLoad is called. Once the load
 * succeeds, it instantiates the prefab as a child of this object, keeping local placement. On
 * destroy, the reference's asset is released.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AddressableInstantiator : MonoBehaviour
{
    public AssetReference asset;

    public bool isDLC = false;
    /// <summary>
    /// True when isDLC matches whether the current campaign is SeasonsGreetings: isDLC true with
    /// SeasonsGreetings, or isDLC false with any other campaign.
    /// </summary>
    public bool ShouldLoad => isDLC == (GameManager.CurrentCampaign == Campaign.SeasonsGreetings);

    private AsyncOperationHandle<GameObject> opHandle;

    private void Start()
    {
    }

    private void Handle_Completed(AsyncOperationHandle obj)
    {
        Debug.Log($"HANDLE COMPLETED -- {Time.frameCount}");
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            Instantiate(asset.Asset, transform, false);
        }
        else
            Debug.LogError($"AssetReference failed to load.");
    }

    private void OnDestroy()
    {
        asset.ReleaseAsset();

        if (opHandle.IsValid())
        {
            Addressables.Release(opHandle);
        }
    }

    internal AsyncOperationHandle ManualLoad()
    {
        AsyncOperationHandle opHandle = asset.LoadAssetAsync<GameObject>();
        opHandle.Completed += Handle_Completed;
        return opHandle;
    }
}

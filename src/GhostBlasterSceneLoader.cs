/*
 * Coroutines that load the game prefab from Addressables, instantiate it under this object and
 * invoke the callback one frame later. Unloading waits two frames, then releases the asset and
 * handle and destroys the instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GhostBlasterSceneLoader : MonoBehaviour
{
    [SerializeField] private AssetReference GamePrefab;
    private UnityEngine.Object spawnedGameObject;
    private AsyncOperationHandle asyncOperationHandle;


    public IEnumerator LoadScene(Action callback)
    {
        asyncOperationHandle = GamePrefab.LoadAssetAsync<GameObject>();
        // Blocks until loading finishes, so the WaitUntil below passes at once when the load
        // succeeded.
        asyncOperationHandle.WaitForCompletion();

        yield return new WaitUntil(() => asyncOperationHandle.Status == AsyncOperationStatus.Succeeded);
        spawnedGameObject = Instantiate(GamePrefab.Asset, transform, false);

        yield return null;
        callback?.Invoke();
    }

    public IEnumerator UnloadScene()
    {
        yield return null;
        yield return null;
        GamePrefab.ReleaseAsset();
        if (asyncOperationHandle.IsValid())
        {
            Addressables.Release(asyncOperationHandle);
        }
        Destroy(spawnedGameObject);
    }
}

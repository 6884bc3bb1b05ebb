/*
 * On Start, loads the DLC models bundle from the streaming assets folder, stores it in dlcBundle
 * and logs each asset name. AssetBundleInstantiator waits on dlcBundle before it instantiates
 * anything.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using Lanmevia;

public class AssetBundleLoader : Singleton<AssetBundleLoader>
{
    public AssetBundle dlcBundle;

    public IEnumerator LoadDLCBundle()
    {
        string assetPath = Path.Combine(Application.streamingAssetsPath, "AssetBundles/dlc/models");
        var bundleRequest = AssetBundle.LoadFromFileAsync(assetPath);
        yield return bundleRequest;

        // A failed load leaves assetBundle null, and stopping here keeps dlcBundle null, so
        // waiting instantiators go on waiting.
        if (bundleRequest.assetBundle == null)
        {
            Debug.LogError("Failed to load bundle!");
            yield break;
        }
        
        if (bundleRequest.isDone)
        {
            dlcBundle = bundleRequest.assetBundle;
            var assetNames = dlcBundle.GetAllAssetNames();
            foreach (var assetName in assetNames)
            {
                Debug.Log("Loaded asset: " + assetName);
            }
        }
    }

    private IEnumerator Start()
    {
        yield return LoadDLCBundle();
    }
}

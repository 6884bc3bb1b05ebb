/*
 * Polls each frame until the loader's DLC bundle is set, then loads assetPath from it and
 * instantiates the result under this object.
 */
using System.Collections;
using UnityEngine;
using Lanmevia;

public class AssetBundleInstantiator : MonoBehaviour
{
    public string assetPath;

    private IEnumerator Start()
    {
        // Wait until AssetBundle is loaded
        yield return new WaitUntil(() => AssetBundleLoader.Instance.dlcBundle != null);

        // Instantiate asset
        Instantiate(AssetBundleLoader.Instance.dlcBundle.LoadAsset(assetPath), transform, false);
    }
}

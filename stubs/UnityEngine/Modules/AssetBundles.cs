// Stand-in for Unity's AssetBundle: no bundle format is read here, so loading never yields a bundle
// (the request completes with assetBundle null, which callers treat as "not installed").
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.Complete();
            return request;
        }

        public string[] GetAllAssetNames() { return new string[0]; }
        public Object LoadAsset(string name) { return null; }
    }
}

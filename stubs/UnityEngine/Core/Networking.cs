// Stand-in for UnityEngine.Networking as src uses it (loading a local image through UnityWebRequestTexture):
// file:// URLs are read from disk; any other URL fails (no network here).
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        internal byte[] data;
        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public long responseCode { get; private set; }

        internal UnityWebRequest(string url) { this.url = url; }

        /// <summary>
        /// The request finishes before this call returns, so isDone is already true, whereas
        /// Unity's request runs asynchronously and completes in a later frame.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            try
            {
                var uri = new Uri(url);
                if (!uri.IsFile) { isNetworkError = true; error = "Cannot connect to destination host"; }
                else if (!File.Exists(uri.LocalPath)) { isHttpError = true; responseCode = 404; error = "HTTP/1.1 404 Not Found"; }
                else { data = File.ReadAllBytes(uri.LocalPath); responseCode = 200; }
            }
            catch (Exception e) { isNetworkError = true; error = e.Message; }
            isDone = true;
            op.Finish();
            return op;
        }

        public void Dispose() { data = null; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() { Complete(); }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri); }
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www.data == null) throw new InvalidOperationException("The web request has no texture data.");
            var tex = new Texture2D(2, 2);
            tex.LoadImage(www.data);
            return tex;
        }
    }
}

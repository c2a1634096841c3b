// A plain stand-in for the Unity engine (not Unity): WWW fetches at once, from disk or over http.
// A bundle here is the raw bytes of one asset, named as its file.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string url;
        private AssetBundle bundle;

        /// file:// URLs and plain paths are read from disk, their query dropped; http(s) with HttpClient.
        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    HttpResponseMessage response = http.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        bytes = response.Content.ReadAsByteArrayAsync().Result;
                    }
                    else
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                else
                {
                    string path = url.Split('?')[0];
                    bytes = File.ReadAllBytes(path.StartsWith("file://") ? path.Substring(7) : path);
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        /// null on success, else the reason.
        public string error { get; private set; }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && error == null)
                {
                    bundle = new AssetBundle(Path.GetFileName(url.Split('?')[0]), bytes);
                }
                return bundle;
            }
        }

        /// <summary>
        /// Unity's Dispose aborts a download in progress. This fetch has already finished, so
        /// Dispose only drops the bytes and the bundle.
        /// </summary>
        public void Dispose()
        {
            bytes = null;
            bundle = null;
        }
    }

    public class AssetBundle : Object
    {
        private byte[] bytes;

        internal AssetBundle(string name, byte[] bytes)
        {
            this.name = name;
            this.bytes = bytes;
        }

        public string[] GetAllAssetNames()
        {
            return new string[] { name };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return name == this.name ? LoadAllAssets<T>()[0] : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return new T[] { (T)(Object)new TextAsset(bytes) };
        }

        /// <summary>
        /// unloadAllLoadedObjects is ignored: only the bundle's bytes are dropped, and TextAssets
        /// already loaded keep theirs. Unity's Unload(true) also destroys the assets loaded from
        /// the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            bytes = null;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }
}

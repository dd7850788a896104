// Stand-in for Unity's assets and asset bundles, written for OpenWorldExplorer because Unity can't
// run here. A bundle is a folder and each file in it one asset, found by its file name with or
// without the extension; the extension gives the asset's type, and the file named
// AssetBundleManifest holds one line per bundle: "name hash dependency...".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.AI;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset(string _text)
        {
            text = _text;
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int _width, int _height)
        {
            width = _width;
            height = _height;
        }
    }

    public class Material : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are ignored in this stub; Unity's Sprite.Create uses them for the
        /// sprite's area and origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite() { texture = texture };
        }
    }

    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> openBundles = new List<AssetBundle>();
        private readonly string folder;

        private AssetBundle(string _folder)
        {
            folder = _folder;
            openBundles.Add(this);
        }

        internal static AssetBundle Open(string folder)
        {
            return Directory.Exists(folder) ? new AssetBundle(folder) : null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest() { assetBundle = Open(path) };
        }

        /// <summary>
        /// Only forgets the open bundles here, and unloadAllObjects is ignored; Unity, when it is
        /// true, also destroys the assets loaded from them.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            openBundles.Clear();
        }

        /// <summary>
        /// An unloaded bundle gives no assets.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            // The flag is ignored here; Unity, when it is true, also destroys the bundle's loaded
            // assets.
            openBundles.Remove(this);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name) as T;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest() { asset = LoadAsset<T>(name) };
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return new AssetBundleRequest() { asset = LoadAsset(name) };
        }

        private Object LoadAsset(string name)
        {
            string path = openBundles.Contains(this) ? Directory.GetFiles(folder).FirstOrDefault(file =>
                Path.GetFileName(file) == name || Path.GetFileNameWithoutExtension(file) == name) : null;
            if (path == null)
            {
                return null;
            }
            Object asset;
            switch (Path.GetExtension(path))
            {
                case ".xml":
                    asset = new TextAsset(File.ReadAllText(path));
                    break;
                case ".png":
                    // The PNG header holds the width and height as big-endian numbers at 16 and 20.
                    byte[] png = File.ReadAllBytes(path);
                    asset = new Texture2D(png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19],
                        png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
                    break;
                case ".mat":
                    asset = new Material();
                    break;
                case ".shader":
                    asset = new Shader();
                    break;
                case ".obj":
                    asset = new Mesh();
                    break;
                case ".navmesh":
                    asset = new NavMeshData();
                    break;
                default:
                    asset = Path.GetFileName(path) == "AssetBundleManifest" ? new AssetBundleManifest(File.ReadAllLines(path)) : null;
                    break;
            }
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(path);
            }
            return asset;
        }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> bundles = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string[] lines)
        {
            foreach (string line in lines)
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2)
                {
                    bundles[words[0]] = words.Skip(1).ToArray();
                }
            }
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            string[] words;
            return bundles.TryGetValue(assetBundleName, out words) ? Hash128.Parse(words[0]) : new Hash128();
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            string[] words;
            return bundles.TryGetValue(assetBundleName, out words) ? words.Skip(1).ToArray() : new string[0];
        }
    }

    /// <summary>
    /// Asset loads finish at once.
    /// </summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }

        internal AssetBundleCreateRequest() : base(true)
        {
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }

        internal AssetBundleRequest() : base(true)
        {
        }
    }

    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and is done at once here; Unity frees unused assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(true);
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
    }

    public static class NavMesh
    {
        /// <summary>
        /// What was added, for the host to read.
        /// </summary>
        public static readonly List<NavMeshData> addedData = new List<NavMeshData>();

        /// <summary>
        /// Unity returns a NavMeshDataInstance that is used to remove the data later; this stub
        /// returns nothing and only records the data.
        /// </summary>
        public static void AddNavMeshData(NavMeshData navMeshData)
        {
            addedData.Add(navMeshData);
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Reads a file:// URI as the folder bundles above; any other address is a network error,
    /// since there is no network here.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private readonly string url;
        internal AssetBundle bundle;

        public bool isHttpError { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        internal UnityWebRequest(string _url)
        {
            url = _url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsFile)
            {
                isNetworkError = true;
                error = "Cannot connect to destination host";
            }
            else if ((bundle = AssetBundle.Open(uri.LocalPath)) == null)
            {
                isHttpError = true;
                responseCode = 404;
                error = "HTTP/1.1 404 Not Found";
            }
            else
            {
                responseCode = 200;
            }
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() : base(true)
        {
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri);
        }

        /// <summary>
        /// Hash and crc are ignored here; Unity uses the hash to pick a cached version and the crc
        /// to check the download.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri);
        }
    }

    public static class DownloadHandlerAssetBundle
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return www.bundle;
        }
    }
}

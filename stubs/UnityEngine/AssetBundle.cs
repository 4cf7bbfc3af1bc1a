// Stand-in for UnityEngine's AssetBundle and the UnityEngine.Networking namespace (the engine can't be
// had here). A bundle is a UTF-8 text file, one asset a line: "<TypeName> <assetName> [Component ...]",
// e.g. "GameObject WoodShelf MeshFilter MeshRenderer BoxCollider" or "Sprite WoodShelfIcon". Loading an
// asset makes an object of that type and name (a GameObject gets the listed components); the same
// asset is returned on later loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        private readonly string m_Path;
        private readonly List<Entry> m_Entries;
        private readonly Dictionary<Entry, Object> m_Assets = new Dictionary<Entry, Object>();

        private sealed class Entry
        {
            public string TypeName;
            public string Name;
            public string[] Components;
        }

        private AssetBundle(string path, List<Entry> entries)
        {
            m_Path = path;
            m_Entries = entries;
            name = Path.GetFileName(path);
        }

        /// <summary>
        /// This stub always gives false, even for a bundle of scenes; in Unity the value is true
        /// for a bundle built from scenes.
        /// </summary>
        public bool isStreamedSceneAssetBundle => false;

        #region Loading bundles

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.ToArray();

        /// <summary>Reads a bundle file; null when it is missing, unreadable, not a bundle text or already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            var full = path is null ? null : Path.GetFullPath(path);
            if (full is null || !File.Exists(full))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            // The stub treats a bundle as already loaded only when its full path matches one that
            // is loaded, ignoring case, so a copy of the same file under another path loads again.
            // Unity detects the same bundle contents whatever the path.
            if (s_Loaded.Any(b => string.Equals(b.m_Path, full, StringComparison.OrdinalIgnoreCase)))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var entries = Parse(full);
            if (entries is null)
            {
                Debug.LogError($"Unable to read header from archive file: {path}");
                return null;
            }
            var bundle = new AssetBundle(full, entries);
            s_Loaded.Add(bundle);
            return bundle;
        }

        /// <summary>Starts reading a bundle file; the request completes on the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(() => LoadFromFile(path));

        private static List<Entry> Parse(string path)
        {
            string text;
            try
            {
                var bytes = File.ReadAllBytes(path);
                if (Array.IndexOf(bytes, (byte)0) >= 0) return null;
                text = new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or DecoderFallbackException)
            {
                return null;
            }
            var entries = new List<Entry>();
            foreach (var line in text.Split('\n'))
            {
                var parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts.Length < 2) return null;
                entries.Add(new Entry { TypeName = parts[0], Name = parts[1], Components = parts.Skip(2).ToArray() });
            }
            return entries;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in s_Loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                foreach (var asset in m_Assets.Values) Destroy(asset);
            m_Assets.Clear();
            m_Destroyed = true;
        }

        #endregion

        #region Loading assets

        public string[] GetAllAssetNames() => m_Entries.Select(e => e.Name).ToArray();

        public bool Contains(string name) => m_Entries.Any(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The asset of that name whose type is <paramref name="type"/> or derives from it; null otherwise.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (name is null) throw new ArgumentNullException(nameof(name));
            foreach (var entry in m_Entries.Where(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                var asset = Materialize(entry);
                if (asset is not null && type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();

        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));

        public Object[] LoadAllAssets(Type type) => m_Entries.Select(Materialize).Where(type.IsInstanceOfType).ToArray();

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            if (name is null) throw new ArgumentNullException(nameof(name));
            return new AssetBundleRequest(() => { var a = LoadAsset(name, type); return a is null ? Array.Empty<Object>() : new[] { a }; });
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() => LoadAllAssetsAsync(typeof(T));

        public AssetBundleRequest LoadAllAssetsAsync(Type type) => new AssetBundleRequest(() => LoadAllAssets(type));

        public AssetBundleRequest LoadAllAssetsAsync() => LoadAllAssetsAsync(typeof(Object));

        private Object Materialize(Entry entry)
        {
            if (m_Destroyed) return null;
            if (m_Assets.TryGetValue(entry, out var existing)) return existing;
            var type = ResolveType(entry.TypeName, typeof(Object));
            Object asset;
            if (type is null)
            {
                Debug.LogWarning($"AssetBundle '{name}': unknown asset type '{entry.TypeName}' for '{entry.Name}'.");
                asset = null;
            }
            else if (type == typeof(GameObject))
            {
                var components = entry.Components.Select(c => ResolveType(c, typeof(Component))).Where(t => t is not null && !t.IsAbstract).ToArray();
                asset = new GameObject(entry.Name, true, components);
            }
            else if (type == typeof(Sprite))
            {
                asset = Sprite.CreateAsset(entry.Name);
            }
            else if (type.IsAbstract || type.IsSubclassOf(typeof(Component)))
            {
                asset = null;
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = entry.Name;
            }
            m_Assets[entry] = asset;
            return asset;
        }

        /// <summary>
        /// Finds a type by full or simple name: the engine's own namespaces first, then every loaded
        /// assembly (the plugin's and the game's included).
        /// </summary>
        private static Type ResolveType(string typeName, Type baseType)
        {
            var own = typeof(Object).Assembly;
            foreach (var ns in new[] { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.Video.", "TMPro." })
            {
                var t = own.GetType(ns + typeName);
                if (t is not null && baseType.IsAssignableFrom(t)) return t;
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != own && !a.IsDynamic).ToArray();
            foreach (var assembly in assemblies)
            {
                var t = assembly.GetType(typeName);
                if (t is not null && baseType.IsAssignableFrom(t)) return t;
            }
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t is not null).ToArray();
                }
                var t = types.FirstOrDefault(x => x.Name == typeName && baseType.IsAssignableFrom(x));
                if (t is not null) return t;
            }
            return null;
        }

        #endregion
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly Func<AssetBundle> m_Load;

        internal AssetBundleCreateRequest(Func<AssetBundle> load) : base(null) => m_Load = load;

        public AssetBundle assetBundle { get; private set; }

        private protected override bool Advance()
        {
            assetBundle = m_Load();
            return true;
        }
    }

    public class AssetBundleRequest : ResourceRequest
    {
        private readonly Func<Object[]> m_Load;
        private Object[] m_Assets = Array.Empty<Object>();

        internal AssetBundleRequest(Func<Object[]> load) : base(null) => m_Load = load;

        public Object[] allAssets => m_Assets;

        private protected override bool Advance()
        {
            m_Assets = m_Load();
            return true;
        }

        protected override Object GetResult() => m_Assets.FirstOrDefault();
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Named by a using directive only; nothing here downloads.</summary>
    public class UnityWebRequest
    {
        public UnityWebRequest(string url) => this.url = url;

        public string url { get; set; }
    }
}

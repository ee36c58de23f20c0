// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest and AssetBundleCreateRequest; plain: a bundle holds the assets the host registers under its name, and art asked for but not registered comes back as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly Dictionary<string, List<RegisteredAsset>> Registry = new Dictionary<string, List<RegisteredAsset>>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<AssetBundle> Loaded = new List<AssetBundle>();

        private readonly List<Object> placeholders = new List<Object>();

        private AssetBundle(string bundleName)
        {
            name = bundleName;
        }

        /// <summary>
        /// For the host: puts an asset into the bundle of that name (a bundle file's name without extension), under
        /// its asset name. The engine reads bundles from their files; here their content is what the host gives.
        /// </summary>
        public static void Register(string bundleName, string assetName, Object asset)
        {
            if (!Registry.TryGetValue(bundleName, out List<RegisteredAsset> assets))
            {
                assets = new List<RegisteredAsset>();
                Registry.Add(bundleName, assets);
            }
            assets.RemoveAll(a => string.Equals(a.name, assetName, StringComparison.OrdinalIgnoreCase) && a.asset.GetType() == asset.GetType());
            assets.Add(new RegisteredAsset(assetName, asset));
        }

        /// <summary>The bundle named after the file; null when neither the file nor registered content exists.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string bundleName = Path.GetFileNameWithoutExtension(path);
            if (!File.Exists(path) && !Registry.ContainsKey(bundleName))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle = new AssetBundle(bundleName);
            Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        public static AssetBundle[] GetAllLoadedAssetBundles()
        {
            return Loaded.ToArray();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in Loaded.ToArray())
            {
                bundle.Unload(unloadAllObjects);
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        /// <summary>The registered asset of that name and type (names match whole, or as a path's file name, in any case); for art a blank placeholder; else null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (RegisteredAsset registered in Contents())
            {
                if (type.IsInstanceOfType(registered.asset) && registered.Matches(name))
                {
                    return registered.asset;
                }
            }
            Object placeholder = placeholders.Find(p => type.IsInstanceOfType(p) && string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            if (placeholder == null)
            {
                placeholder = Placeholder.Create(type, name);
                if (placeholder != null)
                {
                    placeholders.Add(placeholder);
                }
            }
            return placeholder;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object asset = LoadAsset(name, type);
            return new AssetBundleRequest(asset == null ? new Object[0] : new[] { asset });
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> assets = new List<T>();
            foreach (RegisteredAsset registered in Contents())
            {
                if (registered.asset is T asset)
                {
                    assets.Add(asset);
                }
            }
            return assets.ToArray();
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets<Object>();
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest(LoadAllAssets());
        }

        public string[] GetAllAssetNames()
        {
            return Contents().ConvertAll(a => a.name.ToLowerInvariant()).ToArray();
        }

        /// <summary>
        /// The bundle can be loaded again. With true, the placeholders it made are destroyed; the host's
        /// registered assets stay, since they are the bundle's content for the next load.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            Loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (Object placeholder in placeholders)
                {
                    DestroyImmediate(placeholder);
                }
                placeholders.Clear();
            }
        }

        private List<RegisteredAsset> Contents()
        {
            return Registry.TryGetValue(name, out List<RegisteredAsset> assets) ? assets : new List<RegisteredAsset>();
        }

        private readonly struct RegisteredAsset
        {
            public RegisteredAsset(string name, Object asset)
            {
                this.name = name;
                this.asset = asset;
            }

            public readonly string name;
            public readonly Object asset;

            public bool Matches(string assetName)
            {
                return string.Equals(name, assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(name), assetName, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>Finished as soon as it is made: the bundle is opened at once.</summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            Complete();
        }

        public AssetBundle assetBundle { get; }
    }

    /// <summary>Finished as soon as it is made: the assets are loaded at once.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
            Complete();
        }

        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; }
    }
}

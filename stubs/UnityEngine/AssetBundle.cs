// Stand-in for the Unity engine's AssetBundle, AssetBundleManifest, their requests and TextAsset:
// a bundle file is a zip archive of named assets. A .png/.jpg entry loads as a Texture2D, a .wav
// entry as an AudioClip, an entry named AssetBundleManifest as the manifest (JSON: "bundles" maps
// each bundle to its dependencies, "variants" lists the bundles with a variant), anything else as
// a TextAsset. Loads run at once; their requests are done when made.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = FromBytes(binary, null), isDone = true, progress = 1f };
        }

        /// <summary>The bundle in a zip archive's bytes; null (with an error logged) when they are not one.</summary>
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            var bundle = new AssetBundle { name = name };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (var s = entry.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.m_Entries[entry.FullName] = m.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + name + "'.");
                return null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        /// <summary>
        /// An asset by its path in the bundle, its file name or its file name without extension,
        /// of the given type; null when absent. A second load gives the same object.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            string key = null;
            if (m_Entries.ContainsKey(name)) key = name;
            foreach (string k in m_Entries.Keys)
            {
                if (key != null) break;
                if (string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)) key = k;
            }
            if (key == null) return null;
            Object asset;
            if (!m_Loaded.TryGetValue(key, out asset))
            {
                asset = Decode(m_Entries[key], key);
                m_Loaded[key] = asset;
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true, progress = 1f };
        }

        /// <summary>Frees the bundle; with unloadAllLoadedObjects the assets taken from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded.Values)
                    if (o != null) o.DestroyNow();
            m_Loaded.Clear();
            m_Entries.Clear();
            DestroyNow();
        }

        /// <summary>An asset of a file's bytes, by the file's extension (also used for the Resources folder).</summary>
        internal static Object Decode(byte[] data, string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (name == "AssetBundleManifest") return AssetBundleManifest.FromJson(Encoding.UTF8.GetString(data));
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return Texture2D.Decode(data, name);
            if (ext == ".wav") return AudioClip.FromWav(data, name);
            return new TextAsset(data) { name = name };
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();
        string[] m_Variants = new string[0];

        internal static AssetBundleManifest FromJson(string json)
        {
            JObject o = JObject.Parse(json);
            var manifest = new AssetBundleManifest { name = "AssetBundleManifest" };
            if (o["bundles"] is JObject bundles)
                foreach (var p in bundles)
                    manifest.m_Dependencies[p.Key] = p.Value.ToObject<string[]>();
            if (o["variants"] is JArray variants) manifest.m_Variants = variants.ToObject<string[]>();
            return manifest;
        }

        /// <summary>The bundle's dependencies and theirs, each once; a new array on every call.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var pending = new Queue<string>();
            pending.Enqueue(assetBundleName);
            while (pending.Count > 0)
            {
                string[] deps;
                if (!m_Dependencies.TryGetValue(pending.Dequeue(), out deps)) continue;
                foreach (string d in deps)
                {
                    if (d == assetBundleName || all.Contains(d)) continue;
                    all.Add(d);
                    pending.Enqueue(d);
                }
            }
            return all.ToArray();
        }

        public string[] GetAllAssetBundlesWithVariant() { return (string[])m_Variants.Clone(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

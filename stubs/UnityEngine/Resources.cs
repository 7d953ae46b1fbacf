// Stand-in for the Unity engine's Resources: assets under Assets/Resources, found by their path
// without extension and read as a bundle's entries are (text as TextAsset, .png/.jpg as Texture2D,
// .wav as AudioClip); a .prefab file loads as a GameObject (Prefab.cs). LoadAsync
// loads at once; its request is done when made.
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Application.dataPath, "Resources", path));
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                return file.EndsWith(".prefab") ? Prefab.Load(file) : AssetBundle.Decode(File.ReadAllBytes(file), file);
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest { asset = Load(path), isDone = true, progress = 1f };
        }

        /// <summary>Nothing is held beyond its users, so this is done at once; the call is logged.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            Debug.Log("Resources.UnloadUnusedAssets");
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }
}

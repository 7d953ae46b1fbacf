// Stand-in for the Unity engine's Resources: assets under Assets/Resources, found by their path
// without extension. Only files load (text and .bytes as TextAsset); there are no prefab files,
// so a GameObject path loads as null.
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
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>Nothing is held beyond its users, so this is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }
}

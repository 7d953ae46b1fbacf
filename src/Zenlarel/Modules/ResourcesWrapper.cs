namespace Zenlarel.Modules
{
    /// <summary>
    /// Synchronous loads of the assets under a Resources folder, for ResourceManager.
    /// </summary>
    public static class ResourcesWrapper
    {
        /// <summary>The asset at path (relative to Resources, without extension), or null.</summary>
        public static UnityEngine.Object Load(string path)
        {
            return UnityEngine.Resources.Load(path);
        }
    }
}

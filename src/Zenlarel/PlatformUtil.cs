using UnityEngine;

namespace Zenlarel
{
    /// <summary>
    /// Platform folder and key names, as GameSettings maps them.
    /// </summary>
    public static class PlatformUtil
    {
        public static string GetOS()
        {
            return GameSettings.GetOS();
        }

        /// <summary>
        /// "Android", "iOS" or "Win"; an empty string for other platforms.
        /// </summary>
        public static string GetOS(RuntimePlatform platform)
        {
            return GameSettings.GetOS(platform);
        }

        /// <summary>
        /// "TV" for the TV edition, else "Android": the key of the per-OS version URL.
        /// </summary>
        public static string GetOS2()
        {
            return GameSettings.GetOS2();
        }
    }
}

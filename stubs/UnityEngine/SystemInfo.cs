// Stand-in for the Unity engine's SystemInfo: the machine's memory as .NET sees it.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }
}

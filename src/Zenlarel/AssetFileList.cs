using System;
using System.Collections.Generic;

namespace Zenlarel
{
    /// <summary>
    /// An asset manifest: its version and the files it lists.
    /// </summary>
    [Serializable]
    public class AssetFileList
    {
        public string version;
        public List<AssetFileItem> items = new List<AssetFileItem>();
    }
}

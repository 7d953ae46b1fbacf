using System;

namespace Zenlarel
{
    /// <summary>
    /// One file of an asset manifest. The fields are the columns of asset_download_files, which
    /// records the files already downloaded.
    /// </summary>
    [Serializable]
    public class AssetFileItem
    {
        public string name;
        public string hash;
        public int size;
        public string group_;
    }
}

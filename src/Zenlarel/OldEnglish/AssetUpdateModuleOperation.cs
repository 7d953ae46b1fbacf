using UnityEngine;

namespace Zenlarel.OldEnglish
{
    /// <summary>
    /// Updates a single module's asset versions with an empty manifest version file name, always
    /// skipping the manifest version compare.
    /// </summary>
    public class AssetUpdateModuleOperation:AssetUpdateOperation
    {
        private AssetLoadFileOperation m_LoadTemporaryAssetVersionOp;
        private bool m_SkipVersionCompare;

        public AssetUpdateModuleOperation(string assetVersionFileName, string url, string temporaryPath = "", string installPath = "", string resourcePath = "",bool skipVersionCompare = false) : 
            base(string.Empty,assetVersionFileName, url, temporaryPath, installPath,resourcePath)
        {
            // The manifest version compare is skipped because no manifest version file name is
            // passed to the base class.
            m_IgnoreCompareManifestVersion = true;
        }
    }
}

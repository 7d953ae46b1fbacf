/*
 * Updates a module's files by comparing version lists and then moving the new files into the
 * resource folder. Start begins loading the local, temporary and remote version files together;
 * Update waits for all three, runs CompareAssetVersion, hands states it does not handle to the
 * base class, and at AfterUnzip moves files itself. Update returns false once the state is Done or
 * a stop was requested, so the caller can poll it each frame until then.
 */
using System;
using System.IO;
using UnityEngine;

namespace Zenlarel.Old
{
    public class AssetUpdateModuleOperation : AssetUpdateOperation
    {
        private AssetLoadFileOperation m_LoadTemporaryAssetVersionOp;
        private bool m_SkipVersionCompare;

        /// <summary>
        /// The base gets an empty first argument; skipVersionCompare forces an update even when the
        /// local version is not lower.
        /// </summary>
        public AssetUpdateModuleOperation(string assetVersionFileName, string url, string temporaryPath = "", string installPath = "", string resourcePath = "", bool skipVersionCompare = false)
            : base(string.Empty, assetVersionFileName, url, temporaryPath, installPath, resourcePath)
        {
            m_SkipVersionCompare = skipVersionCompare;
        }

        /// <summary>
        /// Without network the operation is Done at once with NetworkUnreachable; otherwise Update
        /// takes over the three loads.
        /// </summary>
        public void Start(){
            if (!CheckNetwork())
            {
                m_Error = NetworkUnreachable;
                m_State = State.Done;
                return;
            }
            m_State = State.LoadAssetVersion;
            m_LoadLocalAssetVersionOp = FileHelper.Instance.LoadFile(m_AssetVersionFileName, string.Empty);
            m_LoadTemporaryAssetVersionOp = FileHelper.Instance.LoadFile(m_AssetVersionFileName, m_TemporaryPath);
            m_LoadRemoteAssetVersionOp = FileHelper.Instance.LoadRemoteFile(m_DownloadUrl + m_AssetVersionFileName, 6f);
        }

        public override bool Update()
        {
            // Checked before any state work; it also asks a running upgrade operation to stop and
            // returns false without setting Done.
            if (m_ShouldStop)
            {
                if (m_UpgradeOp != null)
                {
                    m_UpgradeOp.RequestStop();
                }
                m_Error = Stop;
                return false;
            }

            if (m_State == State.LoadAssetVersion)
            {
                // A remote error ends the operation at once, even while the other two loads are
                // still running.
                if(!string.IsNullOrEmpty(m_LoadRemoteAssetVersionOp.Error))
                {
                    m_Error = NotFound;
                    m_Message = "fail to load remote asset version for " + m_LoadRemoteAssetVersionOp.Error;
                    m_State = State.Done;
                }
                else if (m_LoadRemoteAssetVersionOp.IsDone() && m_LoadLocalAssetVersionOp.IsDone() && m_LoadTemporaryAssetVersionOp.IsDone())
                {
                    // Reached only after all three loads have finished.
                    m_State = State.CompareAssetVersion;
                    CompareAssetVersion();
                }
            }
            else if (m_State == State.AfterUnzip)
            {
                try
                {
                    for (int i = 0; i < m_FileListToDownload.Count; i++)
                    {
                        AssetVersionItem item = m_FileListToDownload[i];
                        // An archive's contents sit in a folder named after it, so e.g. "ui.zip"
                        // moves the folder "ui" and then deletes the archive from the install
                        // path.
                        if (item.name.EndsWith(".zip"))
                        {
                            MoveDirectory(item.name.Replace(".zip", string.Empty), m_InstallPath, m_ResourcePath);
                            string unzipFilePath = Path.Combine(m_InstallPath, item.name);
                            if (File.Exists(unzipFilePath))
                            {        
                                File.Delete(unzipFilePath);
                            }
                        }
                        else
                        {
                            MoveFile(item.name, m_InstallPath, m_ResourcePath);
                        }
                    }
                    // The version file moves last, so the new version is recorded only after every
                    // listed file has moved.
                    MoveFile(m_AssetVersionFileName, m_TemporaryPath, m_ResourcePath);
                }
                catch (Exception ex)
                {
                    // A failed move ends with Fail and the exception text; files moved before it
                    // stay where they are.
                    m_Message = ex.ToString();
                    m_Error = Fail;
                }
                m_State = State.Done;
            }
            else
            {
                base.Update();
            }
            return m_State != State.Done;
        }

        /// <summary>
        /// A remote list that fails to parse or lacks a version ends as Invalid; a bad local or
        /// temporary list counts as absent.
        /// </summary>
        protected void CompareAssetVersion()
        {
            AssetVersionList localAssetVersionList = null; 
            AssetVersionList remoteAssetVersionList = null;
            AssetVersionList tmpAssetVersionList = null;

            try
            {
                remoteAssetVersionList = JsonUtility.FromJson<AssetVersionList>(m_LoadRemoteAssetVersionOp.RequestTxt);
            }
            catch (ArgumentException)
            {
                remoteAssetVersionList = null;
            }
            if (remoteAssetVersionList == null || remoteAssetVersionList.version == null)
            {
                m_Error = Invalid;
                m_Message = "Invalid format of remote asset version";
                m_State = State.Done;
                return;
            }

            try
            {
                localAssetVersionList = JsonUtility.FromJson<AssetVersionList>(m_LoadLocalAssetVersionOp.WWW.text);
            }
            catch (ArgumentException)
            {
                localAssetVersionList = null;
            }
            // An absent local list compares as an empty version.
            string localVersion = localAssetVersionList != null ? localAssetVersionList.version : string.Empty;
            // Per the message below, a result of zero or more means nothing to update, which ends
            // Done with no error.
            if (!m_SkipVersionCompare && MiscUtil.CompareVersion(localVersion, remoteAssetVersionList.version) >= 0)
            {
                m_Message = "The local module version is not lower than the version of remote module";
                m_State = State.Done;
                return;
            }

            try
            {
                tmpAssetVersionList = JsonUtility.FromJson<AssetVersionList>(m_LoadTemporaryAssetVersionOp.WWW.text);
            }
            catch (ArgumentException)
            {
                tmpAssetVersionList = null;
            }
            if (tmpAssetVersionList != null)
            {
                // A temporary list from a different version sets m_IsOverwrite; a missing or
                // matching one leaves it unchanged.
                if (remoteAssetVersionList.version != tmpAssetVersionList.version)
                {
                    m_IsOverwrite = true;
                }
            }
            // Only the local and remote lists are compared; the third argument is null.
            ExtractDiff(localAssetVersionList, remoteAssetVersionList, null);
        }
    }
}

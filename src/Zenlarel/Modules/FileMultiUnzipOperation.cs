/*
 * Unzips several archives as one queued operation. Files are collected with AddFile, and Start
 * creates, starts and queues a FileUnzipOperation as pending for each archive that exists on disk,
 * skipping missing ones without an error. Progress averages over every operation the queue holds.
 */
using System.Collections.Generic;
using System.IO;
using Zenlarel.Utilities;
using UnityEngine;

namespace Zenlarel.Modules
{
	public class FileMultiUnzipOperation : QueueOperation 
	{       
        List<ZipFileItem> m_FileList = new List<ZipFileItem>();

        #region override functions
        public override float Progress
        {
            get {
                // Completed operations count as 1 each, e.g. one completed and pending ones at 0.5
                // and 0 out of three give (1 + 0.5) / 3 = 0.5; an empty queue reports 1.
                float sumProgress = this.completedOperations.Count; ;
                foreach (Operation op in this.pendingOperations)
                {
                    sumProgress += op.Progress;
                }
                int total = mPendingList.Count + mRunningList.Count + mFailedList.Count + mFinishedList.Count;
                return total == 0 ? 1f : sumProgress / total;
            }
        }
        #endregion

        /// <summary>
        /// Describes one archive: its path, size, target folder, password and whether to delete it
        /// after extraction.
        /// </summary>
        public struct ZipFileItem { 
            public string fileName;
            public int fileSize;
            public string unzippedFolder;
            public string password;
            public bool removeAfterUnzip;
        }

        public FileMultiUnzipOperation() { mEarlyStop = true; }

        /// <summary>
        /// Add file to be unzipped. Must call Start after all files are added.
        /// </summary>
        /// <param name="fileItem"></param>
        public void AddFile(ZipFileItem fileItem) {
            m_FileList.Add(fileItem);
        }
        public void Start()
        {
            foreach (var file in m_FileList)
            {
                if (File.Exists(file.fileName))
                {
                    FileUnzipOperation unzipOp = new FileUnzipOperation(file.fileName, file.unzippedFolder, file.password, file.removeAfterUnzip);
                    unzipOp.Start();
                    this.addOperation(unzipOp, State.Pending);
                }
            }
        }

    }
}

/*
 * Starts file loads and multi-file unzip jobs and hands the operation back to the caller, who can
 * watch its progress. Each operation is kept in m_InProgressOperations and advanced once per frame
 * from Update until its own Update returns false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Modules {
    /// <summary>
    /// FileManager管理类，负责加载与解压文件
    /// </summary>
    public class FileManager : Module {
        /// <summary>
        /// Holds each operation until it finishes; removal happens only in Update.
        /// </summary>
        List<Operation> m_InProgressOperations = new List<Operation>();

        public static FileManager Instance{
            get {
                return AppFacade.Instance.GetModule<FileManager>();
            }
        }
        
        /// <summary>
        /// 加载文件
        /// </summary>
        /// <returns>The load file operation.</returns>
        /// <param name="fileName">file name.</param>
        /// <param name="filePrefixDir">prefix folder.</param>
        public AssetLoadFileOperation LoadFile(string fileName, string filePrefixDir = "", bool searchInStreamingAssets = false) {
            // 创建文件加载操作对象
            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, filePrefixDir);
            // With searchInStreamingAssets set, neither resource path is added, so the lookup is
            // left to the operation's own defaults.
            if (!searchInStreamingAssets) {
                operation.AddSearchPath(SettingManager.Instance.mainResourcePath);
                operation.AddSearchPath(SettingManager.Instance.moduleResourcePath);
            }
            // 直接加载文件
            operation.Start();
            // 把文件加载操作对象保存到进度中的操作列表中(每迭代一帧调用一次update方法)
            m_InProgressOperations.Add(operation);
            // 返回
            return operation;
        }

        /// <summary>
        /// Unlike the first overload, this one always adds both resource paths and passes deepin to
        /// the operation's constructor.
        /// </summary>
        public AssetLoadFileOperation LoadFile(string fileName, bool deepin) {
            // 创建文件加载操作对象
            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, deepin);
            // 直接加载文件
            operation.AddSearchPath(SettingManager.Instance.mainResourcePath);
            operation.AddSearchPath(SettingManager.Instance.moduleResourcePath);
            operation.Start();
            // 把文件加载操作对象保存到进度中的操作列表中(每迭代一帧调用一次update方法)
            m_InProgressOperations.Add(operation);
            // 返回
            return operation;
        }
        
        /// <summary>
        /// 多线程优化：解压多文件
        /// </summary>
        /// <param name="fileList">file name list.</param>
        public FileMultiUnzipOperation MultiUnzipFile(FileMultiUnzipOperation.ZipFileItem[] fileList) 
        {
            // Every item is added before Start. An empty array still starts and tracks an
            // operation with no files.
            FileMultiUnzipOperation operation = new FileMultiUnzipOperation();
            for (int i = 0; i < fileList.Length; i++)
            {
                operation.AddFile(fileList[i]);
            }
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// 更新所有进行中的操作
        /// </summary>
        void Update() {
            // update all in progress operations
            for (var i = 0; i < m_InProgressOperations.Count; ) {
                // 判定当前资源加载操作是否已自动销毁:
                if (!m_InProgressOperations[i].Update()) {
                    // 删除当前资源加载的操作队列
                    m_InProgressOperations.RemoveAt(i);
                } else {
                    // The index moves on only when the operation is kept, because RemoveAt shifts
                    // the next operation into slot i.
                    i++;
                }
            }
        }
    }
}

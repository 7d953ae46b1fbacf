/*
 * Loads textures from the main and module resource directories and caches them by file name.
 * LoadTextureInternal starts one file load per name. Update turns each finished load into a cached
 * texture or an error message. GetLoadedTexture reports three states to pollers: loading, failed
 * or ready. LoadTextureAsync wraps this in an AssetLoadTextureOperation, which Update also
 * advances each frame until it reports finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Modules
{
    /// <summary>
    /// 资源加载管理模块，支持直接从安装目录加载资源
    /// </summary>
    public class ResourceLoader : Module
    {
        public static ResourceLoader Instance { get { return AppFacade.Instance.GetModule<ResourceLoader>(); } }


        private List<AssetLoadOperation> m_InProgressOperations = new List<AssetLoadOperation>();

        private Dictionary<string, Texture2D> m_LoadedTextures = new Dictionary<string, Texture2D>();
        private Dictionary<string, AssetLoadFileOperation> m_LoadingTextureOps = new Dictionary<string, AssetLoadFileOperation>();
        /// <summary>
        /// Error per file name. It outlives later load attempts and is cleared only by
        /// UnloadTexture.
        /// </summary>
        private Dictionary<string, string> m_LoadingTextureErrors = new Dictionary<string, string>();

        #region Public Methods

        /// <summary>
        /// 根据文件名获取已加载的图片，如果未加载会返回NULL
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Texture2D GetLoadedTexture(string fileName, out string error)
        {
            // A recorded error takes priority, then an in-flight load returns null with error left
            // null, then the cache is read. The null check also catches a cached texture that was
            // destroyed, since destroyed Unity objects compare equal to null.
            if (m_LoadingTextureErrors.TryGetValue(fileName, out error))
            {
                return null;
            }

            if (m_LoadingTextureOps.ContainsKey(fileName))
            {
                return null;
            }

            Texture2D tex = null;
            m_LoadedTextures.TryGetValue(fileName, out tex);
            if (tex == null)
            {
                error = string.Format("Missing texture {0}", fileName);
                return null;
            }
            return tex;
        }

        public AssetLoadTextureOperation LoadTextureAsync(string fileName)
        {
            LoadTextureInternal(fileName);
            AssetLoadTextureOperation operation = new AssetLoadTextureOperation(fileName);            
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public bool UnloadTexture(string fileName)
        {
            // Only forgets the texture and its error. The texture object is not destroyed here,
            // and a load in flight keeps running.
            bool ret = m_LoadedTextures.Remove(fileName);
            m_LoadingTextureErrors.Remove(fileName);
            return ret;
        }

        /// <summary>
        /// 加载图片到内存
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadTextureInternal(string fileName)
        {
            Texture2D tex = null;
            // Errors are not consulted, so a name that failed can start a fresh load while
            // GetLoadedTexture keeps reporting the old error until UnloadTexture clears it.
            m_LoadedTextures.TryGetValue(fileName, out tex);
            if (tex != null)
            {
                return true;
            }

            if (m_LoadingTextureOps.ContainsKey(fileName))
            {
                return true;
            }

            var request = new AssetLoadFileOperation(fileName, false);
            // Search paths are added main first, then module.
            request.AddSearchPath(SettingManager.Instance.mainResourcePath, false);
            request.AddSearchPath(SettingManager.Instance.moduleResourcePath, false);
            request.Start();
            m_LoadingTextureOps.Add(fileName, request);
            return false;
        }
        #endregion

        #region Internal Methods
        void Update()
        {
            List<string> finishedRequests = new List<string>();
            foreach (var item in m_LoadingTextureOps)
            {
                string key = item.Key;
                AssetLoadFileOperation request = item.Value;

                request.Update();
                if (!string.IsNullOrEmpty(request.Error))
                {
                    // Only the first read error for a name is kept, while the invalid-texture case
                    // below overwrites the entry instead.
                    if (!m_LoadingTextureErrors.ContainsKey(item.Key))
                    {
                        m_LoadingTextureErrors.Add(item.Key, string.Format("Failed loading texture {0}: {1}", item.Key, request.Error));
                    }
                    finishedRequests.Add(key);
                }
                else if (request.IsDone())
                {
                    Texture2D tex = request.WWW.texture;
                    // A null texture is recorded as an error rather than cached.
                    if(tex == null)
                    {
                        m_LoadingTextureErrors[item.Key] = string.Format("{0} is not a valid texture.", item.Key);
                        finishedRequests.Add(key);
                        continue;
                    }
                    
                    // The indexer, because a cached texture that was destroyed stays under its key
                    // while LoadTextureInternal starts a new load for it.
                    m_LoadedTextures[item.Key] = tex;
                    finishedRequests.Add(key);
                }
            }

            foreach (var key in finishedRequests)
            {
                // Each finished load is disposed once it leaves the table, after the loop above
                // has taken its texture.
                AssetLoadFileOperation request = m_LoadingTextureOps[key];
                m_LoadingTextureOps.Remove(key);
                request.Dispose();
            }

            int i = 0;
            // Same removal pattern as the load table: the index moves on only for operations whose
            // Update returns true.
            while (i < m_InProgressOperations.Count) {
                if (!m_InProgressOperations[i].Update())
                {
                    m_InProgressOperations.RemoveAt(i);
                }
                else
                    i++;
            }
        }
        #endregion
    }
}

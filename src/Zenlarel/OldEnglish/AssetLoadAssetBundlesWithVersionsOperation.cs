/*
 * Loads the AssetBundles listed in a version index file, optionally limited to one group and
 * filtered by a callback. Start begins loading the index file. Update waits for it, parses it as
 * JSON into an AssetVersionList, collects the matching bundle names and starts an
 * AssetLoadMultipleAssetBundlesOperation for them. It then forwards Update calls to that operation
 * until it finishes or reports an error. Progress and LoadedAssetBundles come from the inner
 * operation and stay 0 and null before it exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 加载AssetBundle资源组操作（可以自动加载依赖资源）
  /// </summary>
  public class AssetLoadAssetBundlesWithVersionsOperation : AssetLoadOperation
  {
    // AssetLoadOperation状态
    private enum State
    {
      None,
      LoadingAssetVersionFile,
      ProcessingAssetVersionFile,
      LoadingAssetBundles,
      Done
    }
    // 委托
    public delegate bool WillLoadDelegate(string assetBundleName);

    // 私有成员
    private AssetLoadMultipleAssetBundlesOperation m_loadAssetBundlesOperation;    // 当前运行的资源加载操作
    private AssetLoadFileOperation m_loadAssetVersionFileOperation;                // 资源索引文件操作
    private string m_assetVersionFileName;                                         // 资源版本索引文件名
    /// <summary>
    /// Null or empty means items from every group are loaded.
    /// </summary>
    private string m_assetGroupNameToLoad;                                         // 需要加载的资源组名称
    /// <summary>
    /// Must be set before the index finishes loading. Returning false skips the named bundle, and
    /// it is asked only about items that passed the group filter.
    /// </summary>
    public WillLoadDelegate willLoad;                                              // 加载资源时回调

    // 构造体
    public AssetLoadAssetBundlesWithVersionsOperation(string assetVersionFileName, string assetGroupNameToLoad)
    {
      m_assetVersionFileName = assetVersionFileName;
      m_assetGroupNameToLoad = assetGroupNameToLoad;
      // Until Start runs, Update matches no state and returns true, and IsDone stays false.
      m_state = State.None;
    }

    // 异常信息
    private string m_error;
    public string Error
    {
      get
      {
        return m_error;
      }
    }

    // 加载进度
    private float m_Progress;
    /// <summary>
    /// Covers only the bundle-loading phase, so index loading and parsing report 0.
    /// </summary>
    public float Progress
    {
      get
      {
        if(m_loadAssetBundlesOperation == null)
        {
          return 0.0f;
        }
        return m_loadAssetBundlesOperation.Progress;
      }
    }

    // 已加载的AssetBundles
    public Dictionary<string, AssetBundle> LoadedAssetBundles
    {
      get
      {
        if(m_loadAssetBundlesOperation != null)
        {
          return m_loadAssetBundlesOperation.LoadedAssetBundles;
        }
        return null;
      }
    }

    // 开始运行资源操作
    public void Start()
    {
      // 加载资源索引文件
      m_loadAssetVersionFileOperation = FileHelper.Instance.LoadFile(m_assetVersionFileName, string.Empty);

      // 切换该状态
      m_state = State.LoadingAssetVersionFile;
    }

    // 运行过程中所处状态
    private State m_state;

    /// <summary>
    /// 更新运行状态
    /// </summary>
    /// <returns></returns>
    public override bool Update()
    {
      // Error is checked before IsDone so that a failed index is not parsed.
      if(m_state == State.LoadingAssetVersionFile)
      {
        if(!string.IsNullOrEmpty(m_loadAssetVersionFileOperation.Error))
        {
          m_error = m_loadAssetVersionFileOperation.Error;
          m_state = State.Done;
          return false;
        }

        // 下载成功，继续开始处理资源索引文件      
        if(m_loadAssetVersionFileOperation.IsDone())
        {
          m_state = State.ProcessingAssetVersionFile;
          // Parsing runs synchronously in this call and leaves the state at LoadingAssetBundles or
          // Done.
          ProcessAssetVersionFile();
        }
      }
      else if(m_state == State.LoadingAssetBundles)
      {
        // The inner operation is advanced from here, one Update per call.
        m_loadAssetBundlesOperation.Update();
        if(!string.IsNullOrEmpty(m_loadAssetBundlesOperation.Error))
        {
          m_error = m_loadAssetBundlesOperation.Error;
          m_state = State.Done;
          return false;
        }

        if(m_loadAssetBundlesOperation.IsDone())
        {
          m_state = State.Done;
        }
      }
      else if(m_state == State.Done)    // 最终状态
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// 处理资源文件
    /// </summary>
    private void ProcessAssetVersionFile()
    {
      global::AssetVersionList assetVersionList;
      try
      {
        // Invalid JSON puts the parse error in Error, and the operation ends with no bundles.
        assetVersionList = JsonUtility.FromJson<global::AssetVersionList>(m_loadAssetVersionFileOperation.WWW.text);
      } catch(Exception e)
      {
        m_error = e.Message;
        assetVersionList = null;
      }

      List<string> filesToLoad = new List<string>();
      if(assetVersionList != null)
      {
        // 资源版本列表
        List<global::AssetVersionItem> items = assetVersionList.items;
        for(int i = 0; i < items.Count; i++)
        {
          global::AssetVersionItem item = items[i];

          // 运行指定组件
          if(!string.IsNullOrEmpty(m_assetGroupNameToLoad) && item.group_ != m_assetGroupNameToLoad)
          {
            continue;
          }

          if(willLoad != null && !willLoad(item.name))
          {
            continue;
          }

          filesToLoad.Add(item.name);
        }
      }

      // 加载版本索引中有效的资源
      if(filesToLoad.Count > 0)
      {
        // Passes the collected names together with the current luaEncryptMode setting and starts
        // loading at once.
        m_loadAssetBundlesOperation = new AssetLoadMultipleAssetBundlesOperation(filesToLoad, 10, SettingManager.Instance.luaEncryptMode);
        m_loadAssetBundlesOperation.Start();
        
        m_state = State.LoadingAssetBundles;     // 更新资源Bundle加载状态
      }
      else
      {
        // Nothing to load finishes here.
        m_state = State.Done;
      }
    }

    public override bool IsDone()
    {
      return (m_state == State.Done);
    }
  }
}

using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 加载AssetBundle资源操作
  /// </summary>
  public class AssetLoadAssetBundleOperation : AssetLoadOperation
  {
    /// <summary>
    /// AssetLoadOperation状态
    /// </summary>
    public enum State
    {
      None,       // 无状态
      Loading,    // 加载
      Decrypting, // 解密
      Done        // 加载完成
    }

    protected string m_AssetBundleName;
    protected AssetBundle m_AssetBundle;
    protected bool m_IsEncrypted;
    protected WWW m_WWW;

    protected AssetBundleCreateRequest m_Request;
    protected AssetBundleManifest m_AssetBundleManifest;
    protected State m_State;

    protected string m_Error;
    protected float m_Progress;
    protected float m_ProgressRatioForDecrypt;

    protected List<string> m_SearchPaths = new List<string>();

    public AssetLoadAssetBundleOperation(string assetBundleName, AssetBundleManifest assetBundleManifest = null, bool isEncrypted = false)
    {
      m_AssetBundleName = assetBundleName;
      m_AssetBundleManifest = assetBundleManifest;
      m_IsEncrypted = isEncrypted;
      m_Progress = 0.0f;
      // Share of Progress reserved for the decrypt phase: 0.3 when encrypted and 0 otherwise, so
      // loading alone spans 0 to 1.
      m_ProgressRatioForDecrypt = m_IsEncrypted ? 0.3f : 0;
      m_State = State.None;
    }

    public string Error
    {
      get
      {
        return m_Error;
      }
    }

    public float Progress
    {
      get
      {
        return m_Progress;
      }
    }

    public UnityEngine.AssetBundle AssetBundle
    {
      get
      {
        return m_AssetBundle;
      }
    }

    public string AssetBundleName
    {
      get
      {
        return m_AssetBundleName;
      }
    }

    public void Start()
    {
      string fileUrl = "file://";

      // 在优先目录查找文件
      string fullFilePath = SearchFile(m_AssetBundleName);

      // 找不到则使用默认目录文件路径
      if(string.IsNullOrEmpty(fullFilePath))
      {
        fullFilePath = string.Format("{0}{1}", global::GameSettings.OsAppContentPath, m_AssetBundleName);
				if(Application.platform == RuntimePlatform.Android)
        {
          fileUrl = string.Empty;
        }
      }

      m_WWW = new WWW(fileUrl + fullFilePath);
      m_State = State.Loading;
    }

    public override bool Update()
    {
      if(m_State == State.Loading)
      {
        // Loading fills the first part of Progress. For example, an encrypted bundle with WWW at
        // 0.5 gives 0.5 × 0.7 = 0.35.
        m_Progress = m_WWW.progress * (1 - m_ProgressRatioForDecrypt);
        if(!string.IsNullOrEmpty(m_WWW.error))
        {
          m_Error = m_WWW.error;
          m_State = State.Done;
          return false;
        }

        if(m_WWW.isDone)
        {
          // Unencrypted bundles take the bundle straight from the WWW and finish in this same
          // call. Encrypted ones are decrypted synchronously here and continue in the Decrypting
          // state on later calls.
          m_State = State.Decrypting;
          if(m_IsEncrypted)
          {
            var bytes = m_WWW.bytes;
            var decryptedBytes = global::CryptoUtil.Decrypt(bytes, "AES_KEY_PLACEHOLDER");
            m_Request = UnityEngine.AssetBundle.LoadFromMemoryAsync(decryptedBytes);
          }
          else
          {
            m_AssetBundle = m_WWW.assetBundle;
            m_State = State.Done;
            return false;
          }
        }
      }
      else if(m_State == State.Decrypting)
      {
        // The decrypt phase covers the rest of the range. For example, a request at 0.5 gives 0.7
        // + 0.3 × 0.5 = 0.85.
        m_Progress = (1 - m_ProgressRatioForDecrypt) + m_ProgressRatioForDecrypt * m_Request.progress;
        if(m_Request.isDone)
        {
          m_AssetBundle = m_Request.assetBundle;
          m_State = State.Done;
          return false;
        }
      }

      return true;
    }

    public override bool IsDone()
    {
      return (m_State == State.Done);
    }

    /// <summary>
    /// Releases only the WWW and does not unload the loaded AssetBundle.
    /// </summary>
    public void Dispose()
    {
      if(m_WWW != null)
      {
        m_WWW.Dispose();
      }
    }

    /// <summary>
    /// Returns the first search path, in list order, where path plus fileName exists, or null if
    /// none does or no paths were added. The strings are joined directly, so each path needs its
    /// own trailing separator.
    /// </summary>
    public string SearchFile(string fileName)
    {
      string fullFilePath = null;

      for(int i = 0; i < m_SearchPaths.Count; i++)
      {
        fullFilePath = string.Format("{0}{1}", m_SearchPaths[i], fileName);
        if(File.Exists(fullFilePath))
        {
          return fullFilePath;
        }
      }

      return null;
    }

    /// <summary>
    /// Rejects duplicates with false. With front, the path is searched before all others.
    /// </summary>
    public bool AddSearchPath(string path, bool front = false)
    {
      int index = m_SearchPaths.IndexOf(path);
      if(index >= 0)
      {
        return false;
      }

      if(front)
      {
        m_SearchPaths.Insert(0, path);
      }
      else
      {
        m_SearchPaths.Add(path);
      }

      return true;
    }

    public bool RemoveSearchPath(string path)
    {
      int index = m_SearchPaths.IndexOf(path);
      if(index >= 0)
      {
        m_SearchPaths.RemoveAt(index);
        return true;
      }

      return false;
    }
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 文件操作基础类
  /// </summary>
  public class AssetLoadFileOperation : AssetLoadOperation
  {
    protected WWW m_WWW;
    protected string m_FileName;
    protected string m_FilePath;
    protected string m_Error;
    protected string m_FilePrefixDir;
    protected bool m_Deepin;
    protected List<string> m_SearchPaths = new List<string>();

    public AssetLoadFileOperation(string fileName, string filePrefixDir = "")
    {
      m_FileName = fileName;
      m_FilePrefixDir = filePrefixDir;
      // Deep lookup is used only when no prefix is given, so a prefix bypasses the search paths.
      m_Deepin = string.IsNullOrEmpty(m_FilePrefixDir);
    }

    /// <summary>
    /// This overload sets no prefix, so with deepin false the path is just the bare file name.
    /// </summary>
    public AssetLoadFileOperation(string fileName, bool deepin)
    {
      m_FileName = fileName;
      m_Deepin = deepin;
    }

    /// <summary>
    /// 操作异常
    /// </summary>
    public string Error
    {
      get
      {
        // Copies the WWW error on first read. Before Start there is no WWW and the value stays
        // null.
        if(string.IsNullOrEmpty(m_Error) && m_WWW != null)
        {
          m_Error = m_WWW.error;
        }
        return m_Error;
      }
    }

    /// <summary>
    /// WWW对象
    /// </summary>
    public WWW WWW
    {
      get
      {
        return m_WWW;
      }
    }

    /// <summary>
    /// 文件名
    /// </summary>
    public string FileName
    {
      get
      {
        return m_FileName;
      }
    }

    public void Start()
    {
      // 深度目录需要检查文件是否存在
      if(m_Deepin)
      {
        // Search paths are tried in order and must be added before Start. With no hit, the app
        // content path is used.
        m_FilePath = SearchFile(m_FileName);
        if(string.IsNullOrEmpty(m_FilePath))
        {
          m_FilePath = PathUtil.osAppContentPath + m_FileName;
        }
      }
      else  // 非深度目录可直接加载
      {
        m_FilePath = m_FilePrefixDir + m_FileName;
      }

      // 若使用Unity的WWW类，则添加URL头
      m_FilePath = PathUtil.WrapWWWPath(m_FilePath);
      Debug.Log(m_FilePath);
      m_WWW = new WWW(m_FilePath);
    }

    public override bool Update()
    {
      if(!string.IsNullOrEmpty(m_WWW.error))
      {
        m_Error = m_WWW.error;
        return false;
      }

      if(m_WWW.isDone)
      {
        return false;
      }

      return true;
    }

    public override bool IsDone()
    {
      return m_WWW.isDone;
    }

    public void Dispose()
    {
      if(m_WWW != null)
      {
        m_WWW.Dispose();
      }
    }

    /// <summary>
    /// 查找完整文件路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public string SearchFile(string fileName)
    {
      // Returns the first existing path in list order, or null. Each path is joined to the name
      // with no separator added.
      string fullFilePath = null;

      for(int i = 0; i < m_SearchPaths.Count; i ++)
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
    /// 添加文件解析目录
    /// </summary>
    /// <param name="path"></param>
    /// <param name="front"></param>
    /// <returns></returns>
    public bool AddSearchPath(string path, bool front = false)
    {
      // Rejects duplicates with false. With front, the path is searched before all others.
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

    /// <summary>
    /// 移除搜索路径
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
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

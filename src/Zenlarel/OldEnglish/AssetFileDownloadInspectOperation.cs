/*
 * Polled operation that waits for a named file with an expected hash to become available through
 * ResourceDownloader. Each Update asks the downloader for a verified local copy. An error or a
 * found file ends the operation, and a found file sets Progress to 1 and takes its size. Otherwise
 * progress and size are mirrored from any in-flight download of that file name.
 */
using System;
using UnityEngine;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 附带文件校验的资源下载操作
  /// </summary>
  public class AssetFileDownloadInspectOperation : AssetLoadOperation
  {
    private bool m_IsDone;
    private string m_Error;
    private float m_Progress;
    private long m_DownloadSize;
    private string m_FileName;
    private string m_FileHash;

    public AssetFileDownloadInspectOperation(string fileName, string fileHash)
    {
      m_FileName = fileName;
      m_FileHash = fileHash;
      m_Progress = 0;
      m_IsDone = false;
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

    public long DownloadSize
    {
      get
      {
        return m_DownloadSize;
      }
    }

    public AssetFileItem AssetFileItem { get; set; }

    /// <summary>
    /// Returns true while still waiting, and false once finished by either an error or a verified
    /// file.
    /// </summary>
    public override bool Update()
    {
      var downloader = ResourceDownloader.Instance;

      // 检查本地文件是否完整
      AssetFileItem assetFileToInstall = downloader.GetDownloadedFile(m_FileName, m_FileHash, out m_Error);

			// An error from the check ends the operation with Progress and DownloadSize left at
			// their last mirrored values.
			if(!string.IsNullOrEmpty(m_Error))
			{
				m_IsDone = true;
				return false;
			}
			
      // 文件存在且校验有效
      if(assetFileToInstall != null)
      {
        m_Progress = 1.0f;
        m_DownloadSize = assetFileToInstall.size;
        m_IsDone = true;
        return false;
      }
      else
      {
        // 等待文件下载
        var operation = downloader.GetDownloadOperation(m_FileName);
        if(operation != null)
        {
          m_Progress = operation.Progress;
          m_DownloadSize = operation.DownloadSize;
        }
      }

      return true;
    }

    public override bool IsDone()
    {
      if(!string.IsNullOrEmpty(m_Error))
      {  
        return true;
      }

      return m_IsDone;
    }
  }
}

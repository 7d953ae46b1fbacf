/*
 * Downloads one URL on a background task, resuming from a partial temp file when present. It
 * copies the finished file to an install path and can also keep the bytes in memory. Start resets
 * state and, when writing is enabled, finishes at once if the install file exists; otherwise it
 * launches Download via Task.Run while the caller polls Update, IsDone, progress, speed and Error.
 * Download sends a HEAD request for the total size, then a GET that is ranged when resuming, and
 * streams 8192-byte chunks. RequestStop sets a flag that the read loop checks between chunks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using UnityEngine;
using Zenlarel.OldEnglish;
using U3D.Threading.Tasks;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 资源下载操作
  /// </summary>
  public class AssetHttpDownloadOperation : AssetLoadOperation
  {
    // 调试
    protected bool m_IsDebug = true;

    // 变量
    private const int MAX_PACKET_SIZE = 8192;
    protected string m_DownloadUrl;
    protected string m_TmpFilePath;
    protected string m_InstallFilePath;
    protected string m_Error;
    protected int m_Timeout;
    protected long m_DownloadSize;
    protected long m_TotalFileSize;
    protected bool m_Overwrite;
    // 完成标识
    private bool m_IsDone;
    // 内存缓存
    private byte[] m_Data;
    /// <summary>
    /// Must be set before Start, so that Download also gathers the bytes in m_Data for text to
    /// decode.
    /// </summary>
    private bool m_RetainData;
    // 下载完成仅留在内存中
    private bool m_IgnoreWrite;
    // 速度计算
    private float m_LastCalcSpeedDownloadSize = 0f;   // 上次计算速度时下载量
    private float m_CalcSpeedTimer = 0f;              // 上次计算计时器
    private float m_DownloadSpeed = 0f;               // 下载速度
    // 低速相关
    private float m_LowSpeedDuration = 0f;            // 低速下载持续时间
    /// <summary>
    /// Volatile because RequestStop writes it on the caller's thread while the download task reads
    /// it between chunks.
    /// </summary>
    private volatile bool m_ShouldStop;               // 停止下载请求
    private float m_CalcSpeedPeriod = 0.2f;           // 计算速度周期（0.2 --> 5次/s）
    private float m_LowSpeedThreshold = 2048.0f;      // 低速判断阈值（B/s）

    // 构造体
    public AssetHttpDownloadOperation(string url, string tmpFilePath = "", string installFilePath = "", int timeout = 5000, bool overwrite = false)
    {
      m_DownloadUrl = url;
      m_TmpFilePath = tmpFilePath;
      m_InstallFilePath = installFilePath;
      m_Timeout = timeout;
      m_Overwrite = overwrite;
    }

    public string Error
    {
      get
      {
        return m_Error;
      }
    }

    public bool Debug
    {
      set
      {
        m_IsDebug = value;
      }
    }

    public long DownloadSize
    {
      get
      {
        return m_DownloadSize;
      }
    }

    public long FileSize
    {
      get
      {
        return m_TotalFileSize;
      }
    }

    public string DownloadUrl
    {
      get
      {
        return m_DownloadUrl;
      }
    }

    public float Progress
    {
      get
      {
        // Counts resumed bytes too, so 300 of 1200 bytes gives 0.25. Returns 0 while the HEAD size
        // is unknown, non-positive, or the HEAD request failed.
        if(m_TotalFileSize <= 0)
        {
          return 0;
        }

        return (1.0f * m_DownloadSize) / (1.0f * m_TotalFileSize);
      }
    }

    public bool RetainData
    {
      set
      {
        m_RetainData = value;
      }
    }

    public string text
    {
      get
      {
        if(m_Data != null && m_Data.Length > 0)
        {
          System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
          return utf8Encoding.GetString(m_Data, 0, m_Data.Length);
        }
        return string.Empty;
      }
    }

    public bool IgnoreWrite
    {
      set
      {
        m_IgnoreWrite = value;
      }
    }

    /// <summary>
    /// Only when true does Update sample speed and low-speed duration. Otherwise DownloadSpeed
    /// keeps its last value.
    /// </summary>
    public bool EvaluateSpeed { get; set; }

    public float DownloadSpeed
    {
      get
      {
        return m_DownloadSpeed;
      }
    }

    public float LowSpeedThreshold
    {
      set
      {
        m_LowSpeedThreshold = value;
      }
    }

    public float LowSpeedDuration
    {
      get
      {
        return m_LowSpeedDuration;
      }
    }

    /// <summary>
    /// 开始下载
    /// </summary>
    public void Start()
    {
      // Clears stop, done and Error and restarts speed sampling, so a stopped operation can be
      // started again and resume from its temp file.
      m_ShouldStop = false;
      m_IsDone = false;
      m_Error = string.Empty;
      m_CalcSpeedTimer = 0;
      m_LastCalcSpeedDownloadSize = 0;

      // With IgnoreWrite set, no files are checked or created, and the data exists only in m_Data
      // if RetainData is also set.
      if(!m_IgnoreWrite)
      {
        // 检查安装文件是否已经安装
        if(File.Exists(m_InstallFilePath))
        {
          m_IsDone = true;
          return;
        }

        PathUtil.CreateDirectoryIfNotExists(m_TmpFilePath);
        PathUtil.CreateDirectoryIfNotExists(m_InstallFilePath);
      }

      // 开始异步下载
      Task.Run(Download);
    }

    public override bool Update()
    {
      if(EvaluateSpeed)
      {
        m_CalcSpeedTimer += global::UnityEngine.Time.deltaTime;
        if(m_CalcSpeedTimer >= m_CalcSpeedPeriod)
        {
          long downloadSize = this.DownloadSize;
          // Bytes since the last sample are divided by the nominal period and averaged
          // half-and-half with the previous speed. For example, 1000 new bytes gives 5000 B/s, and
          // a previous 4000 B/s becomes 4500 B/s.
          float calcSpeed = (downloadSize - m_LastCalcSpeedDownloadSize) / m_CalcSpeedPeriod;
          m_DownloadSpeed = m_DownloadSpeed * 0.5f + calcSpeed * 0.5f;
          m_LastCalcSpeedDownloadSize = downloadSize;

          // While the smoothed speed is under the threshold (2048 B/s unless set), elapsed sample
          // time accumulates in LowSpeedDuration. Any faster sample resets it to 0.
          if(m_DownloadSpeed < m_LowSpeedThreshold)
          {
            m_LowSpeedDuration += m_CalcSpeedTimer;
          }
          else
          {
            m_LowSpeedDuration = 0;
          }

          m_CalcSpeedTimer = 0;
        }
      }

      if(!m_IsDone)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// 下载进行中
    /// </summary>
    /// <returns></returns>
    public override bool IsDone()
    {
      return m_IsDone;
    }

    /// <summary>
    /// 下载函数
    /// </summary>
    private void Download()
    {
      FileStream localFileStream = null;
      Stream netStream = null;
      string downloadingFilePath = m_TmpFilePath;

      try
      {
        long offset = 0;
        if(!m_IgnoreWrite)
        {
          // Without Overwrite, an existing temp file is reopened and its length becomes the resume
          // offset. For example, 4096 bytes on disk starts the count at 4096 and requests bytes
          // from 4096 onward.
          if(!m_Overwrite && File.Exists(downloadingFilePath))
          {
            localFileStream = new FileStream(downloadingFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // 断点下载文件长度
            offset = localFileStream.Length;
            // 设置本地文件流的起始位置
            localFileStream.Seek(offset, SeekOrigin.Begin);
          }
          else
          {
            // FileMode.Create truncates any existing temp file, so Overwrite restarts from byte 0.
            localFileStream = new FileStream(downloadingFilePath, FileMode.Create);
            // 为空从头开始
            offset = 0;
          }
        }

        // 已下载长度
        m_DownloadSize = offset;

        // 下载文件总大小
        m_TotalFileSize = GetDownLoadFileSize();

        // 创建数据缓存
        if(m_RetainData)
        {
          // Sized to the larger of the HEAD size and the resume offset, so a failed HEAD (size 0)
          // still holds the resumed bytes. Chunks beyond that size grow the array.
          m_Data = new byte[Math.Max(m_TotalFileSize, offset)];
          // A resumed download starts with the part already in the temp file.
          if(offset > 0)
          {
            // Copies the bytes already on disk into m_Data so the in-memory copy covers the whole
            // file, not just the new part.
            localFileStream.Seek(0, SeekOrigin.Begin);
            localFileStream.Read(m_Data, 0, (int)offset);
          }
        }

        // 打开网络连接
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(m_DownloadUrl);
        if(offset > 0)
        {
          httpWebRequest.AddRange((int)offset);
        }

        if(m_Timeout >= 0)
        {
          httpWebRequest.Timeout = m_Timeout;
        }

        // 获取网络流
        netStream = httpWebRequest.GetResponse().GetResponseStream();

        // 下载数据
        Byte[] buffer = new Byte[MAX_PACKET_SIZE];
        int readSize = 0;
        while(true)
        {
          if(m_ShouldStop)
          {
            break;
          }

          // 读取数据
          readSize = netStream.Read(buffer, 0, MAX_PACKET_SIZE);
          if(readSize <= 0)
          {
            break;
          }

          // 内存缓存处理
          if(m_RetainData)
          {
            // 创建更大的数组来存储
            if(m_Data.Length < m_DownloadSize + readSize)
            {
              // Grows the array to exactly the needed length when more bytes arrive than the HEAD
              // size announced.
              Array.Resize(ref m_Data, (int)m_DownloadSize + readSize);
            }

            Array.Copy(buffer, 0, m_Data, m_DownloadSize, readSize);
          }

          // 写入文件
          if(localFileStream != null)
          {
            localFileStream.Write(buffer, 0, readSize);
          }

          // 累积下载量
          m_DownloadSize = m_DownloadSize + readSize;
        }

        // 释放网络资源
        netStream.Close();
        netStream.Dispose();
        netStream = null;
        
        // 释放文件资源
        if(localFileStream != null)
        {
          localFileStream.Close();
          localFileStream.Dispose();
          localFileStream = null;
        }

        // Complete only when not stopped and the byte count reaches the HEAD size; otherwise the
        // temp file stays for a later resume.
        bool isDone = !m_ShouldStop && (m_DownloadSize >= m_TotalFileSize);
        // 下载完成
        if(isDone)
        {
          // 资源写到本地
          if(!m_IgnoreWrite)
          {
            // The finished temp file replaces any existing install file and is then deleted. A
            // copy or delete failure puts the exception text in Error.
            if(File.Exists(downloadingFilePath))
            {
              try
              {
                File.Copy(downloadingFilePath, m_InstallFilePath, true);
                if(File.Exists(downloadingFilePath))
                {
                  File.Delete(downloadingFilePath);
                }
              }
              catch(Exception e)
              {
                m_Error = e.ToString();
              }
            }
            else
            {
              m_Error = "missing";
            }
          }
        }
        else if(m_ShouldStop)
        {
          m_Error = "stop";
        }
        else
        {
          // Error "stop" marks a requested stop, while a stream that ended short of the HEAD size
          // without one gives this message.
          m_Error = "unexpected error";
        }
      }
      catch(Exception e)
      {
        // Exceptions from file access, the GET (which throws for HTTP error statuses) or reads are
        // stored as Error text.
        m_Error = e.ToString();
      }
      finally
      {
        if(localFileStream != null)
        {
          localFileStream.Dispose();
          localFileStream = null;
        }

        if(netStream != null)
        {
          netStream.Dispose();
          netStream = null;
        }

        // Set in finally, so completed, stopped and failed runs all end with IsDone true, and
        // Error is what tells them apart.
        m_IsDone = true;
      }
    }

    /// <summary>
    /// 请求停止
    /// </summary>
    public void RequestStop()
    {
      // Takes effect at the next chunk boundary, and the run then ends with Error "stop" unless an
      // exception occurs first.
      m_ShouldStop = true;
    }

    /// <summary>
    /// 获取下载文件大小
    /// </summary>
    /// <returns></returns>
    public long GetDownLoadFileSize()
    {
      // Returns 0 on failure; the GET that follows decides Error.
      long fileSize = 0;
      HttpWebResponse response = null;
      try
      {
        HttpWebRequest httpWebRequest = WebRequest.Create(m_DownloadUrl) as HttpWebRequest;
        // HEAD fetches only the headers. ContentLength is -1 when the server sends no length,
        // which Progress treats like an unknown size.
        httpWebRequest.Method = "HEAD";
        // 若m_Timeout >= 0, 设置超时时间
        // 若m_Timeout < 0, 默认使用CLR超时时间（100秒）
        if(m_Timeout >= 0)
        {
          httpWebRequest.Timeout = m_Timeout;
        }
        response = httpWebRequest.GetResponse() as HttpWebResponse;
        fileSize = response.ContentLength;
      }
      catch(Exception)
      {
      }
      finally
      {
        if(response != null)
        {
          response.Close();
          response = null;
        }
      }

      return fileSize;
    }
  }
}

/*
 * HTTP download that fills a temp file and then installs it to a final path, with a settable
 * AssetFileItem carried alongside.
 */
using UnityEngine;

namespace Zenlarel.OldEnglish
{
  /// <summary>
  /// 文件下载资源操作
  /// </summary>
  public class AssetFileDownloadOperation : AssetHttpDownloadOperation
  {
    public AssetFileDownloadOperation(string url, string tmpFilePath, string installFilePath, int timeout = 5000, bool overwrite = false)
      : base(url, tmpFilePath, installFilePath, timeout, overwrite)
    {

    }

    public AssetFileItem AssetFileItem { get; set; }
  }
}

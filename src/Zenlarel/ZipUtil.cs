/*
 * Extracts a zip archive into the folder that contains it, inside a coroutine, and then deletes
 * the archive and calls a Lua callback. UnzipWithPath walks the entries in order and hands each
 * one to the static UnzipFile. That method writes the entry, skipping any whose resolved path lies
 * outside the folder. After every indicatorStep entries the coroutine waits for the end of the
 * frame. doneCount is an instance field shared by every extraction this module runs.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using LuaInterface;

namespace Zenlarel
{
	public class ZipUtil : Module
	{
	    private int totalCount = 0;
	    private int doneCount = 0;
	    private int indicatorStep = 1;

		void Start ()
		{
		}
		
		void Update ()
		{
		}

		public void UnzipFile(string path, LuaFunction finish)
		{
			StartCoroutine(UnzipWithPath(path, finish));
		}

		public IEnumerator UnzipWithPath(string path,LuaFunction finish)
		{	
			// Keeps everything before the last '/': "a/b/data.zip" gives "a/b". A path without '/'
			// makes LastIndexOf return -1, and Substring then throws.
			string dirPath = path.Substring(0, path.LastIndexOf('/'));

			ZipEntry entry = null;
			ZipInputStream zipInStream = null;

			zipInStream = new ZipInputStream(File.OpenRead(path));

			using (zipInStream)
			while ((entry = zipInStream.GetNextEntry()) != null)
			{
				UnzipFile(entry, zipInStream, dirPath);
				doneCount += 1;
				// With indicatorStep 1 every entry is followed by a frame wait; with 10 the wait
				// would come after entries 10, 20 and so on.
				if((doneCount % indicatorStep) == 0)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			try
			{
				zipInStream.Close();
			}
			catch(Exception ex)
			{
				throw ex;
			}

			// The archive is removed only after all entries are written; finish runs last.
			FileInfo fileInfo = new FileInfo(path);
			if(fileInfo != null)
			{
				fileInfo.Delete();
			}

			finish.Call();
		}

		private static void UnzipFile(ZipEntry entry, ZipInputStream zipInStream, string dirPath)
		{
			try
			{
				if(string.IsNullOrEmpty(entry.Name) == false)
				{
					string fileName = dirPath;
					fileName += "/" + entry.Name;

					// An entry such as "../x" resolves above dirPath and is skipped without error.
					if(!IsInsideDirectory(dirPath, fileName))
					{
						return;
					}

					if(IsDirectory(fileName))
					{
						if(!Directory.Exists(fileName))
						{
							Directory.CreateDirectory(fileName);
						}
					}
					else
					{
						// Rebuilds the parent folder from every segment except the last:
						// "a/b/c.txt" gives "a/b/".
						string[] slices = fileName.Split('/');
						string directory = string.Empty;
						for(int i=0; i<slices.Length-1;i++)
						{
							directory += slices[i] + "/";
						}	

						directory.Trim('/');
						
						if(!Directory.Exists(directory))
						{						
							Directory.CreateDirectory(directory);
						}
						
						FileStream fs = null;							
						
						// An existing file is deleted first, so the entry replaces it.
						if(File.Exists(fileName))
						{
							File.Delete(fileName);
							
						}
						fs = File.Create(fileName);

						int size = 2048;
						byte[] data = new byte[2048];
						
						using (fs)
						while(true)
						{
							// Read returns only bytes of the current entry and returns 0 at its
							// end, which ends the copy.
							size = zipInStream.Read(data, 0, data.Length);
							if(size > 0)
							{
								fs.Write(data, 0, size);
							}
							else
							{
								break;
							}
						}

						fs.Close();	
					}									


				}	
			}
			catch(Exception ex)
			{
				throw;
			}
		}
		
		private static bool IsInsideDirectory(string dirPath, string fileName)
		{
			// An empty dirPath is treated as the filesystem root.
			string basePath = Path.GetFullPath(dirPath.Length == 0 ? "/" : dirPath);
			char last = basePath[basePath.Length - 1];
			// The trailing separator stops "/data/x" from matching a sibling such as "/data/xy" in
			// the prefix test.
			if(last != Path.DirectorySeparatorChar && last != Path.AltDirectorySeparatorChar)
			{
				basePath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(fileName);
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		private static bool IsDirectory(string path)
		{
			// Zip directory entries end in '/', which is the only test used here.
			if(path[path.Length - 1] == '/')
			{
				return true;
			}
			return false;
		}
	}
}

/*
 * Extracts one zip archive into a folder on a background task, and a caller polls it for progress
 * and completion. Start checks the archive and the target folder, then runs UnZip through the task
 * library. UnZip streams each entry into a file and updates m_Progress as it goes. It sets
 * m_IsDone in its finally block whether or not extraction failed. Update and IsDone only read the
 * flags UnZip sets.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using Zenlarel.Utilities;
using CAT = U3D.Threading.Tasks;
using UnityEngine;

namespace Zenlarel.Modules
{
	public class FileUnzipOperation : Operation 
	{
        /// <summary>
        /// Chunk size for copying entries; the buffer is allocated on first use and reused for
        /// every entry.
        /// </summary>
        const int MAX_PACKET_SIZE = 8 * 1024;

        bool m_IsDone;
        protected string m_Error;
		protected string m_FileToUnzip;
        protected string m_UnzippedFolder;
        protected string m_Password;
        protected bool m_RemoveAfterUnzip;


        private byte[] m_Buffer = null;
        protected byte[] Buffer
        {
            get
            {
                if (m_Buffer == null)
                {
                    m_Buffer = new byte[MAX_PACKET_SIZE];
                }
                return m_Buffer;
            }
        }

        protected float m_Progress;

        /// <param name="fileToUnzip">[in]Full path of file building from name and hash</param>
        /// <param name="unzippedFolder">[in]Folder directory containing the unzipped content</param>
        public FileUnzipOperation(string fileToUnzip, string unzippedFolder, string password, bool removeAfterUnzip = false)
        {
			m_FileToUnzip = fileToUnzip;
            m_UnzippedFolder = unzippedFolder;
            m_Password = password;
            m_RemoveAfterUnzip = removeAfterUnzip;
		}
		
		public override string Error
		{
			get 
			{
				return m_Error;
			}
		}

        public string FileToUnzip
        {
            get
            {
                return m_FileToUnzip;
            }
        }

		public override float Progress
		{
			get {
				return m_Progress;
			}
		}
		
		public void Start()
		{
            // A missing archive finishes at once with an error, and no task is started.
            if (!File.Exists(m_FileToUnzip))
            {
                m_Error = "missing file to unzip";
                m_IsDone = true;
                return;
            }
            if (!Directory.Exists(m_UnzippedFolder))
            {
                Directory.CreateDirectory(m_UnzippedFolder);
            }
            CAT.Task.Run(UnZip);
        }

		public override bool Update()
		{
            if (m_IsDone)
                return false;
            if (!string.IsNullOrEmpty(m_Error))
                return false;
            return true;
        }
		
		public override bool IsDone() 
		{
            return m_IsDone || !string.IsNullOrEmpty(m_Error);
        }

        private void UnZip()
        {
            ZipFile zipFile = null;
            ZipInputStream streamZip = null;
            try
            {
                // The ZipFile supplies only the entry count used as the progress denominator; the
                // entries are read through the stream, which carries the password.
                zipFile = new ZipFile(m_FileToUnzip);
                streamZip = new ZipInputStream(File.OpenRead(m_FileToUnzip));
                streamZip.Password = m_Password;

                // A trailing separator makes the prefix check exact, e.g. root /data/out/ does not
                // match /data/outside/a.
                string rootFolder = Path.GetFullPath(m_UnzippedFolder);
                if (!rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    && !rootFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    rootFolder += Path.DirectorySeparatorChar;
                }

                int index = 0;

                ZipEntry zipEntry;
                while ((zipEntry = streamZip.GetNextEntry()) != null)
                {
                    if (string.IsNullOrEmpty(zipEntry.Name))
                    {
                        index++;
                        m_Progress = index / (zipFile.Count * 1f);
                        continue;
                    }

                    string filename = Path.Combine(m_UnzippedFolder, zipEntry.Name);
                    string fullFilename = Path.GetFullPath(filename);
                    // Rejects entries that resolve outside the target folder; the second clause
                    // admits an entry that resolves to the root itself.
                    if (!fullFilename.StartsWith(rootFolder, StringComparison.Ordinal)
                        && !string.Equals(fullFilename + Path.DirectorySeparatorChar, rootFolder, StringComparison.Ordinal))
                    {
                        throw new IOException("zip entry is outside of the unzipped folder: " + zipEntry.Name);
                    }
                    // folder
                    if (filename[filename.Length - 1] == '/')
                    {
                        if (!Directory.Exists(filename))
                        {
                            Directory.CreateDirectory(filename);
                        }
                        continue;
                    }

                    // file
                    
                    PathUtil.CreateDirectoryIfNotExists(filename);
                    // An existing file is replaced, not appended to.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    using (FileStream fsLocalFile = File.Create(filename))
                    {
                        long lengthCompressedFile = zipEntry.CompressedSize;
                        byte[] bufferFile = Buffer;
                        while (true)
                        {
                            // Reads until the stream returns 0 at the end of the current entry.
                            int size = streamZip.Read(bufferFile, 0, bufferFile.Length);
                            if (lengthCompressedFile > 0)
                            {
                                // Within an entry, progress uses the latest chunk against the
                                // compressed size, e.g. index 2 of 4 entries and 8192 of 16384
                                // bytes gives (2 + 0.5) / 4 = 0.625.
                                m_Progress = (index + Mathf.Clamp01(size * 1f / lengthCompressedFile)) / (zipFile.Count * 1f);
                            }
                            if (size > 0)
                            {
                                fsLocalFile.Write(bufferFile, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    index++;
                    m_Progress = index / (zipFile.Count * 1f);
                }

                if(m_RemoveAfterUnzip && File.Exists(m_FileToUnzip))
                {
                    // Both readers hold the archive open, so they are closed before it is deleted;
                    // the finally block closes them again.
                    streamZip.Close();
                    zipFile.Close();
                    File.Delete(m_FileToUnzip);
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes Error, which also makes IsDone true.
                m_Error = ex.ToString();
            }
            finally
            {
                if (streamZip != null)
                {
                    streamZip.Close();
                    streamZip.Dispose();
                }
                if (zipFile != null)
                {
                    zipFile.Close();
                }
                m_IsDone = true;
            }
        }
	}
}

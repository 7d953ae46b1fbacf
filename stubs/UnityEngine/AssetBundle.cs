// Stand-in for the Unity engine's AssetBundle and TextAsset: a bundle file is a zip archive of
// named assets; a text or .bytes entry loads as a TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using (var s = entry.Open())
                    using (var m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        bundle.m_Entries[entry.FullName] = m.ToArray();
                    }
                }
            }
            return bundle;
        }

        /// <summary>An asset by its path in the bundle or by its file name; null when absent.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            byte[] data;
            if (!m_Entries.TryGetValue(name, out data))
            {
                foreach (var e in m_Entries)
                    if (string.Equals(Path.GetFileName(e.Key), name, StringComparison.OrdinalIgnoreCase)) data = e.Value;
            }
            if (data == null) return null;
            return new TextAsset(data) { name = Path.GetFileNameWithoutExtension(name) } as T;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenlarel
{
    /// <summary>
    /// Path and file helpers shared by the loaders, the update code and Lua. Paths use '/' and a
    /// folder path ends with '/'.
    /// </summary>
    public static class PathUtil
    {
        /// <summary>
        /// The folder that holds Assets, with its trailing slash.
        /// </summary>
        static string projectPath
        {
            get { return Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/') + 1); }
        }

        public static string appContentPath
        {
            get { return GameSettings.AppContentPath; }
        }

        public static string osAppContentPath
        {
            get { return GameSettings.OsAppContentPath; }
        }

        /// <summary>
        /// The Lua folder that LuaFileUtils searches.
        /// </summary>
        public static string luaPath
        {
            get { return Application.dataPath + "/Lua/"; }
        }

        public static string tmpLuaPath
        {
            get { return Application.dataPath + "/TmpLua/"; }
        }

        public static string toLuaLuaPath
        {
            get { return Application.dataPath + "/ToLua/Lua/"; }
        }

        public static string extraAssetsPath
        {
            get { return Application.dataPath + "/Extra/"; }
        }

        public static string extraLuaPath
        {
            get { return extraAssetsPath + "Lua/"; }
        }

        public static string buildAssetBundlesPath
        {
            get { return projectPath + "AssetBundles/"; }
        }

        public static string toolsPath
        {
            get { return projectPath + "Tools/"; }
        }

        public static string videoSimulationPath
        {
            get { return projectPath + "Simulation/Video/"; }
        }

        public static string pocketsphinxSimulationPath
        {
            get { return projectPath + "Simulation/Pocketsphinx/"; }
        }

        /// <summary>
        /// A local path as a URL for WWW: "file://" in front, unless it is already a URL or a jar:
        /// path.
        /// </summary>
        public static string WrapWWWPath(string path)
        {
            if (path.Contains("://") || path.StartsWith("jar:"))
            {
                return path;
            }
            return "file://" + path;
        }

        /// <summary>
        /// Makes the folder of a file path.
        /// </summary>
        public static void CheckDirectory(string filePath)
        {
            CreateDirectoryIfNotExists(filePath);
        }

        /// <summary>
        /// Makes the folder of a file path ("a/b/c.txt" makes "a/b"; "a/b/" makes "a/b").
        /// </summary>
        public static void CreateDirectoryIfNotExists(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Adds every file under root to files and every folder to folders, as root + relative
        /// path, in name order. A null list is made here, so Lua can pass nil for both.
        /// </summary>
        public static void TraverseR(string root, ref List<string> files, ref List<string> folders)
        {
            if (files == null)
            {
                files = new List<string>();
            }
            if (folders == null)
            {
                folders = new List<string>();
            }
            string dir = root.EndsWith("/") ? root : root + "/";
            string[] names = Directory.GetFiles(dir);
            Array.Sort(names, StringComparer.Ordinal);
            foreach (string name in names)
            {
                files.Add(dir + Path.GetFileName(name));
            }
            names = Directory.GetDirectories(dir);
            Array.Sort(names, StringComparer.Ordinal);
            foreach (string name in names)
            {
                string folder = dir + Path.GetFileName(name);
                folders.Add(folder);
                TraverseR(folder, ref files, ref folders);
            }
        }

        /// <summary>
        /// "a/b/c.txt" gives "a/b"; a trailing slash is ignored.
        /// </summary>
        public static string GetParentPath(string path)
        {
            path = path.TrimEnd('/');
            int index = path.LastIndexOf('/');
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        /// <summary>
        /// "a/b/c.txt" gives "c.txt"; a trailing slash is ignored.
        /// </summary>
        public static string GetPathLeaf(string path)
        {
            path = path.TrimEnd('/');
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Copies the folder with its subfolders into dest, replacing files there when overwrite
        /// is set.
        /// </summary>
        public static void CopyDir(string source, string dest, bool overwrite)
        {
            Directory.CreateDirectory(dest);
            foreach (string file in Directory.GetFiles(source))
            {
                string target = Path.Combine(dest, Path.GetFileName(file));
                if (overwrite || !File.Exists(target))
                {
                    File.Copy(file, target, true);
                }
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyDir(dir, Path.Combine(dest, Path.GetFileName(dir)), overwrite);
            }
        }

        /// <summary>
        /// Moves the folder's files and subfolders into dest, merging with what is there and
        /// replacing files of the same name, then removes the source folder.
        /// </summary>
        public static void MoveDirectory(string source, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Move(file, Path.Combine(dest, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                MoveDirectory(dir, Path.Combine(dest, Path.GetFileName(dir)));
            }
            Directory.Delete(source, false);
        }

        /// <summary>
        /// Moves a file, making the destination folder and replacing a file there.
        /// </summary>
        public static void MoveFile(string source, string dest)
        {
            CreateDirectoryIfNotExists(dest);
            File.Move(source, dest, true);
        }

        /// <summary>
        /// Writes the text to a file, making its folder; an existing file is kept unless overwrite
        /// is set.
        /// </summary>
        public static void WriteToFile(string path, string text, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                return;
            }
            CreateDirectoryIfNotExists(path);
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// The name the update code uses for WriteToFile.
        /// </summary>
        public static void WriteFile(string path, string text, bool overwrite)
        {
            WriteToFile(path, text, overwrite);
        }

        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }
    }
}

/*
 * Reads a single file through WWW, either from a fixed directory prefix or by searching registered
 * directories with a fallback to the app content path. The constructors set the mode through
 * m_Deepin, Start builds the URL and opens the request, and Update and IsDone poll it. The raw WWW
 * is exposed so callers can read the result. Search paths count only if they are added before
 * Start.
 */
using UnityEngine;
using Zenlarel.Utilities;
using System.Collections.Generic;
using Zenlarel.Modules;

public class AssetLoadFileOperation : AssetLoadOperation {
    public string FileName {
        get {
            return m_FileName;
        }
    }
    protected WWW m_WWW;
    protected string m_FileName;
    protected string m_FilePath;
    protected string m_Error;
    protected string m_FilePrefixDir;
    protected bool m_Deepin;

    protected List<string> m_SearchPaths = new List<string>();

    public AssetLoadFileOperation(string fileName, string filePrefixDir = "") {
        m_FileName = fileName;
        m_FilePrefixDir = filePrefixDir;
        // An empty or omitted prefix switches to searching, so new AssetLoadFileOperation(name)
        // searches, while a directory prefix reads only from that directory.
        m_Deepin = string.IsNullOrEmpty(m_FilePrefixDir);
    }

    public AssetLoadFileOperation(string fileName, bool deepin) {
        m_FileName = fileName;
        // With deepin false, m_FilePrefixDir stays null, and Start's null + name concatenation
        // yields just the name.
        m_Deepin = deepin;
    }

    public override string Error {
        get {
            return m_Error;
        }
    }

    public WWW WWW {
        get {
            return m_WWW;
        }
    }

    public override void Start() {
        var prefixDir = "file://";

        if (m_Deepin) {
            m_FilePath = SearchFile(m_FileName);
            if (string.IsNullOrEmpty(m_FilePath)) {
                m_FilePath = GameSettings.OsAppContentPath + m_FileName;
                if (Application.platform == RuntimePlatform.Android) {
                    prefixDir = string.Empty;
                }
            }
        }
        else {
            m_FilePath = m_FilePrefixDir + m_FileName;
        }

        string www_url = m_FilePath.StartsWith(prefixDir) ? m_FilePath : (prefixDir + m_FilePath);
        m_WWW = new WWW(www_url);
    }

    public override bool Update() {
        // Returns false once the request fails or finishes, but Error is set only on failure.
        // IsDone follows isDone directly and keeps no state of its own.
        if (!string.IsNullOrEmpty(m_WWW.error)) {
            m_Error = m_WWW.error;
            return false;
        }
        if (m_WWW.isDone)
            return false;
        return true;
    }

    public override bool IsDone() {
        return m_WWW.isDone;
    }

    public void Dispose() {
        if (m_WWW != null)
            m_WWW.Dispose();
    }

    public string SearchFile(string fileName) {
        string path = null;

        for (int i = 0; i < m_SearchPaths.Count; i++) {
            path = string.Format("{0}{1}", m_SearchPaths[i], fileName);
            if (System.IO.File.Exists(path)) {
                return path;
            }
        }
        return null;
    }

    public bool AddSearchPath(string path, bool front = false) {
        int index = m_SearchPaths.IndexOf(path);
        if (index >= 0) {
            return false;
        }
        if (front) {
            m_SearchPaths.Insert(0, path);
        }
        else {
            m_SearchPaths.Add(path);
        }
        return true;
    }

    public bool RemoveSearchPath(string path) {
        int index = m_SearchPaths.IndexOf(path);
        if (index >= 0) {
            m_SearchPaths.RemoveAt(index);
            return true;
        }
        return false;
    }
}

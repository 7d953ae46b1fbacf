/*
 * Loads one asset bundle from disk through a WWW request and exposes it once the request finishes.
 * Start picks the path and opens the WWW: it uses the first registered search directory that holds
 * the file, and otherwise falls back to the app content path. Search paths therefore have to be
 * added before Start. Update polls the request, storing either the bundle or the WWW error and
 * moving the state to Done. IsDone reports that state, so callers keep calling Update while it
 * returns true.
 */
using UnityEngine;
using Zenlarel.Utilities;
using System.Collections.Generic;
using Zenlarel.Modules;

public class AssetLoadAssetBundleOperation : AssetLoadOperation {
    /// <summary>
    /// Load progress; Update moves from None straight to Done once the WWW request finishes or
    /// fails.
    /// </summary>
    public enum State {
        None,
        Downloaded,
        Done,
    }

    protected string m_AssetBundleName;
    protected AssetBundle m_AssetBundle;
    protected bool m_IsEncrypted;
    protected WWW m_WWW;
    protected AssetBundleCreateRequest m_Request;
    protected AssetBundleManifest m_AssetBundleManifest;
    protected State m_State;
    protected string m_Error;
    /// <summary>
    /// Directory prefixes that SearchFile tries in list order. Each is joined to the bundle name
    /// with no separator, so it should end with one.
    /// </summary>
    protected List<string> m_SearchPaths = new List<string>();

    public AssetLoadAssetBundleOperation(string assetBundleName, AssetBundleManifest assetBundleManifest = null, bool isEncrypted = false) {
        m_AssetBundleName = assetBundleName;
        m_AssetBundleManifest = assetBundleManifest;
        m_IsEncrypted = isEncrypted;
        m_State = State.None;
    }

    public override string Error {
        get {
            return m_Error;
        }
    }

    public AssetBundle AssetBundle {
        get {
            return m_AssetBundle;
        }
    }

    public string AssetBundleName {
        get {
            return m_AssetBundleName;
        }
    }

    public override void Start() {
        var prefixDir = "file://";

        var resPath = SearchFile(m_AssetBundleName);
        if (string.IsNullOrEmpty(resPath)) {
            resPath = string.Format("{0}{1}", GameSettings.OsAppContentPath, m_AssetBundleName);
            if (Application.platform == RuntimePlatform.Android) {
                prefixDir = string.Empty;
            }
        }

        m_WWW = new WWW(prefixDir + resPath);
    }

    public override bool Update() {
        if (m_State == State.None) {
            // The error is checked before isDone, so a failed request ends with Error set and
            // AssetBundle left null.
            if (!string.IsNullOrEmpty(m_WWW.error)) {
                m_Error = m_WWW.error;
                m_State = State.Done;
                return false;
            }
            else if (m_WWW.isDone) {
                m_State = State.Downloaded;
                m_AssetBundle = m_WWW.assetBundle;
                m_State = State.Done;
                return false;
            }
        }
        else if (m_State == State.Downloaded) {
            if (m_Request.isDone) {
                m_AssetBundle = m_Request.assetBundle;
                m_State = State.Done;
                return false;
            }
        }
        return true;
    }

    public override bool IsDone() {
        return m_State == State.Done;
    }

    public void Dispose() {
        if (m_WWW != null)
            m_WWW.Dispose();
    }

    public string SearchFile(string fileName) {
        string path = null;

        // The first existing match wins, so a path added with front = true takes priority. Returns
        // null when nothing matches or the list is empty.
        for (int i = 0; i < m_SearchPaths.Count; i++) {
            path = string.Format("{0}{1}", m_SearchPaths[i], fileName);
            if (System.IO.File.Exists(path)) {
                return path;
            }
        }
        return null;
    }

    public bool AddSearchPath(string path, bool front = false) {
        // A duplicate is rejected with false and leaves the order unchanged.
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

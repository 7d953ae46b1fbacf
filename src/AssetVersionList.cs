using System;
using System.Collections.Generic;

/// <summary>
/// An asset version file of the older update code: its version and the files it lists.
/// </summary>
[Serializable]
public class AssetVersionList
{
    public string version;
    public List<AssetVersionItem> items = new List<AssetVersionItem>();
}

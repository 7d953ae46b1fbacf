using System;

/// <summary>
/// One file of an asset version file.
/// </summary>
[Serializable]
public class AssetVersionItem
{
    public string name;
    public string hash;
    public int size;
    public string group_;
}

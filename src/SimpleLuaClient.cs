using System;

/// <summary>
/// A Lua client that makes its state and binds in Awake, raises onInit on its first frame, and runs
/// the entry file's Main only when OnLuaFilesLoaded is called, once the Lua files are in place.
/// </summary>
public class SimpleLuaClient : LuaClient
{
    public event Action onInit;

    protected override void LoadLuaFiles()
    {
    }

    void Start()
    {
        if (onInit != null)
        {
            onInit();
        }
    }

    public void OnLuaFilesLoaded()
    {
        OnLoadFinished();
    }
}

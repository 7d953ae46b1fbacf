using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// iOS advertising-identifier plugin on the GameMain object: SaveIDFA stores the identifier the
/// native side reports in PlayerPrefs "IDFA". The native call exists on iOS builds only.
/// </summary>
public class IDFAPlugin : MonoBehaviour
{
    [DllImport("__Internal")]
    private static extern string _getIDFA();

    public void SaveIDFA()
    {
#if UNITY_IPHONE && !UNITY_EDITOR
        PlayerPrefs.SetString("IDFA", _getIDFA());
#endif
    }
}

using UnityEngine;

/// <summary>
/// Startup tagging: GameMain calls Init once before the modules are added, and it logs which
/// platform the run is tagged with (SollaTraPlatform's name for it).
/// </summary>
public static class SollaTraTags
{
    public static void Init()
    {
        Debug.Log("[SollaTraTags] platform: " + SollaTraPlatform.CurrentPlatform());
    }
}

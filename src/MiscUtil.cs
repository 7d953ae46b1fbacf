using UnityEngine;

/// <summary>
/// Small helpers shared by the components and the update code.
/// </summary>
public static class MiscUtil
{
    /// <summary>
    /// RRGGBBAA without the leading '#', which callers add; each channel 0..1 becomes 00..FF.
    /// </summary>
    public static string ColorToHex(Color color)
    {
        Color32 c = color;
        return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }
}

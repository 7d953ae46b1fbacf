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

    /// <summary>
    /// Compares dotted numeric versions after trimming whitespace: above 0 when a is newer, 0 when
    /// equal ("1.2" equals "1.2.0"), below 0 when b is newer. An empty version is the oldest.
    /// </summary>
    public static int CompareVersion(string a, string b)
    {
        a = (a ?? string.Empty).Trim();
        b = (b ?? string.Empty).Trim();
        if (a.Length == 0 || b.Length == 0)
        {
            return a.Length.CompareTo(b.Length);
        }
        string[] partsA = a.Split('.');
        string[] partsB = b.Split('.');
        for (int i = 0; i < partsA.Length || i < partsB.Length; i++)
        {
            int numberA = 0, numberB = 0;
            if (i < partsA.Length) int.TryParse(partsA[i], out numberA);
            if (i < partsB.Length) int.TryParse(partsB[i], out numberB);
            if (numberA != numberB)
            {
                return numberA.CompareTo(numberB);
            }
        }
        return 0;
    }
}

namespace Zenlarel.Speech
{
    /// <summary>
    /// Base of the speech operations, which declare their own Error and Start: the older operations'
    /// base (abstract Update and IsDone, yielded until done).
    /// </summary>
    public abstract class Operation : OldEnglish.AssetLoadOperation
    {
    }
}

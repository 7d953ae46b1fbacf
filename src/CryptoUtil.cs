using System;

/// <summary>
/// Decoding of encrypted bundles. There is no decoder: encrypted content cannot be read, and the
/// shipped config keeps encryption off.
/// </summary>
public static class CryptoUtil
{
    /// <summary>
    /// Always refuses with NotSupportedException.
    /// </summary>
    public static byte[] Decrypt(byte[] bytes, string key)
    {
        throw new NotSupportedException("Encrypted content is not supported: no decoder is available.");
    }
}

using System;
using System.Collections.Generic;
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

    /// <summary>
    /// Interleaved samples (-1..1) as mono 16-bit little-endian PCM: the channels of each frame are
    /// averaged, and values outside -1..1 are clipped.
    /// </summary>
    public static byte[] ConvertToBytes(float[] samples, int channels)
    {
        int frames = samples.Length / channels;
        var bytes = new byte[frames * 2];
        for (int i = 0; i < frames; i++)
        {
            float sum = 0;
            for (int c = 0; c < channels; c++)
            {
                sum += samples[i * channels + c];
            }
            short value = (short)Math.Round(Mathf.Clamp(sum / channels, -1f, 1f) * 32767);
            bytes[i * 2] = (byte)value;
            bytes[i * 2 + 1] = (byte)(value >> 8);
        }
        return bytes;
    }

    /// <summary>
    /// The number of words to substitute, insert or delete to turn the hypothesis into the
    /// reference (the edit distance), comparing without case when ignoreCase.
    /// </summary>
    public static int WordErrorRate(List<string> reference, List<string> hypothesis, bool ignoreCase)
    {
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        var row = new int[hypothesis.Count + 1];
        for (int j = 0; j <= hypothesis.Count; j++)
        {
            row[j] = j;
        }
        for (int i = 1; i <= reference.Count; i++)
        {
            int diagonal = row[0];
            row[0] = i;
            for (int j = 1; j <= hypothesis.Count; j++)
            {
                int above = row[j];
                int cost = string.Equals(reference[i - 1], hypothesis[j - 1], comparison) ? 0 : 1;
                row[j] = Math.Min(Math.Min(above + 1, row[j - 1] + 1), diagonal + cost);
                diagonal = above;
            }
        }
        return row[hypothesis.Count];
    }

    /// <summary>
    /// The phones of a sentence's words from the decoder's dictionary, in order; punctuation around a
    /// word is dropped, the word is looked up in lower case when toLower, and a word missing from the
    /// dictionary is logged and left out.
    /// </summary>
    public static List<string> SentenceToPhonemes(Pocketsphinx.Decoder decoder, string sentence, bool toLower)
    {
        var phonemes = new List<string>();
        foreach (string token in sentence.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
            string word = token.Trim('.', ',', '!', '?', ';', ':', '"');
            string phones = decoder.LookupWord(toLower ? word.ToLowerInvariant() : word);
            if (string.IsNullOrEmpty(phones))
            {
                Debug.LogError("[MiscUtil] SentenceToPhonemes: lookup word failed - " + word);
                continue;
            }
            phonemes.AddRange(phones.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }
        return phonemes;
    }
}

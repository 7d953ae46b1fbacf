// Stand-in for the Pocketsphinx C# (SWIG) binding: Config, Decoder, Hypothesis and Segment, the
// members the speech code calls, handing on by P/Invoke to Debian's libpocketsphinx.so.3 and
// libsphinxbase.so.3 (packages libpocketsphinx3, libsphinxbase3; models in pocketsphinx-en-us).
// The binding's SWIGTYPE_* helper classes are the first commit's own copies in src/Pocketsphinx.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Pocketsphinx
{
    static class Native
    {
        const string PS = "libpocketsphinx.so.3";
        const string SB = "libsphinxbase.so.3";

        [DllImport(PS)] public static extern IntPtr ps_args();
        [DllImport(PS)] public static extern IntPtr ps_init(IntPtr config);
        [DllImport(PS)] public static extern int ps_free(IntPtr ps);
        [DllImport(PS)] public static extern int ps_start_utt(IntPtr ps);
        [DllImport(PS)] public static extern int ps_process_raw(IntPtr ps, byte[] data, UIntPtr nSamples, int noSearch, int fullUtt);
        [DllImport(PS)] public static extern int ps_end_utt(IntPtr ps);
        [DllImport(PS)] public static extern IntPtr ps_get_hyp(IntPtr ps, out int bestScore);
        [DllImport(PS)] public static extern IntPtr ps_seg_iter(IntPtr ps);
        [DllImport(PS)] public static extern IntPtr ps_seg_next(IntPtr seg);
        [DllImport(PS)] public static extern IntPtr ps_seg_word(IntPtr seg);
        [DllImport(PS)] public static extern IntPtr ps_lookup_word(IntPtr ps, string word);

        [DllImport(SB)] public static extern IntPtr cmd_ln_parse_r(IntPtr cmdln, IntPtr defn, int argc, IntPtr argv, int strict);
        [DllImport(SB)] public static extern int cmd_ln_free_r(IntPtr cmdln);
        [DllImport(SB)] public static extern int cmd_ln_exists_r(IntPtr cmdln, string name);
        [DllImport(SB)] public static extern IntPtr cmd_ln_str_r(IntPtr cmdln, string name);
        [DllImport(SB)] public static extern void cmd_ln_set_str_r(IntPtr cmdln, string name, string str);
        [DllImport(SB)] public static extern void cmd_ln_set_int_r(IntPtr cmdln, string name, IntPtr iv);
        [DllImport(SB)] public static extern void cmd_ln_set_float_r(IntPtr cmdln, string name, double fv);
        [DllImport(SB)] public static extern void ckd_free(IntPtr ptr);
    }

    /// <summary>The decoder's settings (a sphinxbase cmd_ln_t); a name the decoder does not know is ignored.</summary>
    public class Config
    {
        internal IntPtr m_Ptr;

        internal Config(IntPtr ptr) { m_Ptr = ptr; }

        ~Config() { Native.cmd_ln_free_r(m_Ptr); }

        public void SetString(string key, string val)
        {
            if (Native.cmd_ln_exists_r(m_Ptr, key) != 0) Native.cmd_ln_set_str_r(m_Ptr, key, val);
        }

        public void SetInt(string key, int val)
        {
            if (Native.cmd_ln_exists_r(m_Ptr, key) != 0) Native.cmd_ln_set_int_r(m_Ptr, key, (IntPtr)val);
        }

        public void SetFloat(string key, double val)
        {
            if (Native.cmd_ln_exists_r(m_Ptr, key) != 0) Native.cmd_ln_set_float_r(m_Ptr, key, val);
        }

        /// <summary>null when the setting is unset or not a string.</summary>
        public string GetString(string key)
        {
            return Native.cmd_ln_exists_r(m_Ptr, key) != 0 ? Marshal.PtrToStringUTF8(Native.cmd_ln_str_r(m_Ptr, key)) : null;
        }
    }

    public class Hypothesis
    {
        public string Hypstr { get; private set; }

        internal Hypothesis(string hypstr) { Hypstr = hypstr; }
    }

    /// <summary>One word of the best path.</summary>
    public class Segment
    {
        public string Word { get; internal set; }
    }

    public class Decoder
    {
        IntPtr m_Ptr;

        /// <summary>The library's default settings, its log (-logfn) going nowhere as in the player.</summary>
        public static Config DefaultConfig()
        {
            var config = new Config(Native.cmd_ln_parse_r(IntPtr.Zero, Native.ps_args(), 0, IntPtr.Zero, 0));
            config.SetString("-logfn", "/dev/null");
            return config;
        }

        public Decoder(Config config)
        {
            m_Ptr = Native.ps_init(config.m_Ptr);
            if (m_Ptr == IntPtr.Zero) throw new InvalidOperationException("Failed to initialize decoder");
        }

        ~Decoder() { if (m_Ptr != IntPtr.Zero) Native.ps_free(m_Ptr); }

        /// <summary>Frees the native decoder now instead of at finalization.</summary>
        public void Dispose() { if (m_Ptr != IntPtr.Zero) Native.ps_free(m_Ptr); m_Ptr = IntPtr.Zero; GC.SuppressFinalize(this); }

        public void StartUtt() { Check(Native.ps_start_utt(m_Ptr), "StartUtt"); }

        public void EndUtt() { Check(Native.ps_end_utt(m_Ptr), "EndUtt"); }

        /// <summary>Decodes 16-bit little-endian PCM; size is the number of bytes of data to take.</summary>
        public int ProcessRaw(byte[] data, long size, bool noSearch, bool fullUtt)
        {
            int frames = Native.ps_process_raw(m_Ptr, data, (UIntPtr)(ulong)(size / 2), noSearch ? 1 : 0, fullUtt ? 1 : 0);
            Check(frames, "ProcessRaw");
            return frames;
        }

        /// <summary>The best hypothesis so far; null when there is none.</summary>
        public Hypothesis Hyp()
        {
            int score;
            IntPtr hyp = Native.ps_get_hyp(m_Ptr, out score);
            return hyp == IntPtr.Zero ? null : new Hypothesis(Marshal.PtrToStringUTF8(hyp));
        }

        /// <summary>The words of the best path, fillers (&lt;s&gt;, &lt;sil&gt;, ...) included.</summary>
        public IEnumerable<Segment> Seg()
        {
            var list = new List<Segment>();
            for (IntPtr seg = Native.ps_seg_iter(m_Ptr); seg != IntPtr.Zero; seg = Native.ps_seg_next(seg))
            {
                list.Add(new Segment { Word = Marshal.PtrToStringUTF8(Native.ps_seg_word(seg)) });
            }
            return list;
        }

        /// <summary>The word's phones from the dictionary, separated by spaces; null when it is not there.</summary>
        public string LookupWord(string word)
        {
            IntPtr phones = Native.ps_lookup_word(m_Ptr, word);
            if (phones == IntPtr.Zero) return null;
            string s = Marshal.PtrToStringUTF8(phones);
            Native.ckd_free(phones);
            return s;
        }

        static void Check(int result, string call)
        {
            if (result < 0) throw new InvalidOperationException(call + " failed");
        }
    }
}

/*
 * Decodes a recorded Unity AudioClip with PocketSphinx on a background task and can score the
 * result against an expected sentence. The constructor validates the three model paths and copies
 * them into a decoder config. Start adds input and sampling settings, copies the clip's samples on
 * the calling thread, then runs Decode on a task. Callers poll IsDone or Update until decoding
 * finishes or Error is set, then read results from the Decoder property.
 */
using System.Collections.Generic;
using Pocketsphinx;
using UnityEngine;
using U3D.Threading.Tasks;

namespace Zenlarel.Speech
{
    public class PocketSphinxSpeechToTextOperation : Operation
    {
        private Pocketsphinx.Config m_Config;

        private bool m_IsDone;
        protected string m_Error;

        private int m_WER;
        private bool m_EnableWER;

        private Decoder m_Decoder;
        private string m_Exemplar;
        private int m_ExemplarPC;

        private float[] m_AudioSamples;
        private int m_AudioChannels;

        private AudioClip m_AudioClip;



        /// <summary>
        /// When any of the three model paths fails validation, m_Error is set and the constructor
        /// returns early, so m_Config stays null. This is why Start, Update and IsDone all check
        /// m_Error first.
        /// </summary>
        public PocketSphinxSpeechToTextOperation(AudioClip audioClip, SpeechToTextConfig options)
        {
            m_AudioClip = audioClip;

            m_Error = options.Validate("-hmm", "-lm", "-dict");

            if (!string.IsNullOrEmpty(m_Error))
            {
                return;
            }

            m_Config = Decoder.DefaultConfig();

            m_Config.SetString("-hmm", options.GetString("-hmm"));
            m_Config.SetString("-lm", options.GetString("-lm"));
            m_Config.SetString("-dict", options.GetString("-dict"));

            // "exemplar" is the expected transcript; it is scored only when it is non-empty and
            // enable_wer is true.
            m_Exemplar = options.GetString("exemplar");

            m_EnableWER = options.GetBoolean("enable_wer");
        }

        public string Error
        {
            get { return m_Error; }
        }

        public int WER
        {
            get { return m_WER; }
        }

        public bool EnableWER
        {
            get { return m_EnableWER; }
            set { m_EnableWER = value; }
        }

        public Decoder Decoder
        {
            get { return m_Decoder; }
        }

        public string Exemplar
        {
            get { return m_Exemplar; }
        }

        public int ExemplarPC
        {
            get { return m_ExemplarPC; }
        }

        /// <summary>
        /// Sample data is read from the clip here, before the task starts. The background task only
        /// touches the copied array and the channel count, never the AudioClip itself.
        /// </summary>
        public void Start()
        {
            if (!string.IsNullOrEmpty(m_Error))
                return;

            m_Config.SetString("-inmic", "yes");
            m_Config.SetString("-adcdev", "default");
            m_Config.SetFloat("-vad_threshold", 3);
            // The decoder's sample rate follows the clip's frequency, so the audio is passed in
            // without resampling.
            m_Config.SetFloat("-samprate", m_AudioClip.frequency);
            m_Config.SetInt("-nfft", 1024);

            // The buffer size is frequency times length, rounded up, times channels. For example,
            // 16000 Hz × 1.5 s in mono gives 24000 floats.
            m_AudioSamples = new float[Mathf.CeilToInt(m_AudioClip.frequency * m_AudioClip.length) * m_AudioClip.channels];
            m_AudioClip.GetData(m_AudioSamples, 0);            
            m_AudioChannels = m_AudioClip.channels;

            // An exception from decoding is stored in m_Error. IsDone then returns true and Update
            // returns false, so pollers stop rather than wait forever.
            Task.Run(() =>
            {
                try
                {
                    Decode();
                }
                catch (System.Exception e)
                {
                    m_Error = e.Message;
                }
            }, null);
        }

        /// <summary>
        /// Returns true while decoding is still pending, and false once it has finished or failed.
        /// </summary>
        public override bool Update()
        {
            if (!string.IsNullOrEmpty(m_Error))
            {
                return false;
            }

            return !m_IsDone;
        }

        public override bool IsDone()
        {
            if (!string.IsNullOrEmpty(m_Error))
            {
                return true;
            }

            return m_IsDone;
        }

        /// <summary>
        /// Runs on the background task and feeds the whole buffer as a single utterance. m_IsDone
        /// is set only after scoring, so a caller that sees the finished flag also sees WER and
        /// ExemplarPC.
        /// </summary>
        private void Decode()
        {
            m_Decoder = new Decoder(m_Config);
            m_Decoder.StartUtt();
            // MiscUtil.ConvertToBytes builds the raw buffer that ProcessRaw takes from the float
            // samples and the channel count.
            var bytes = MiscUtil.ConvertToBytes(m_AudioSamples, m_AudioChannels);
            m_Decoder.ProcessRaw(bytes, bytes.Length, false, false);
            m_Decoder.EndUtt();

            if (m_EnableWER && !string.IsNullOrEmpty(Exemplar))
            {
                m_WER = Evaluate(Exemplar);
            }

            m_IsDone = true;
        }

        /// <summary>
        /// Returns MiscUtil.WordErrorRate with the exemplar tokens as the reference and the
        /// hypothesis tokens second. ExemplarPC keeps the reference token count so the result can
        /// be related to its length, for example 3 errors over 12 reference phones.
        /// </summary>
        private int Evaluate(string exemplar)
        {
            List<string> hypWords = new List<string>();

            // Each recognized word is replaced by its dictionary entry, split on spaces, so both
            // sides are compared as the same kind of token; fillers (<s>, <sil>, [NOISE]) are not words.
            foreach (var s in m_Decoder.Seg())
            {
                if (s.Word.StartsWith("<") || s.Word.StartsWith("[")) continue;
                var pronunciation = m_Decoder.LookupWord(s.Word.Trim());
                var phones = pronunciation.Split(' ');
                foreach (var item in phones)
                {
                    hypWords.Add(item);
                }
            }

            exemplar = exemplar.Trim();

            List<string> exemplarWords = new List<string>();
            var words = exemplar.Split(' ');
            foreach (var word in words)
            {
                var pronunciation = m_Decoder.LookupWord(word.Trim());
                // Exemplar words without a dictionary pronunciation are logged and skipped, so
                // they add nothing to ExemplarPC.
                if (!string.IsNullOrEmpty(pronunciation))
                {
                    var phones = pronunciation.Split(' ');
                    foreach (var item in phones)
                    {
                        exemplarWords.Add(item);
                    }
                }
                else
                {
                    Debug.LogError("[PocketSphinxSpeechToTextOperation] Evaluate: lookup word failed - " + word);
                }
            }

            m_ExemplarPC = exemplarWords.Count;

            return MiscUtil.WordErrorRate(exemplarWords, hypWords, true);
        }
    }
}

/*
 * Recognizes speech in recorded audio chunks with a Pocketsphinx decoder, in either
 * keyphrase-spotting or continuous mode. The constructor validates the options and builds the
 * config, and Start creates the decoder and opens an utterance. Each Decode copies a chunk's
 * samples and decodes them on a background task, and Stop closes the utterance. Callers poll
 * IsDone after Decode, then read ChunkHyp, Hypothesis and, when enabled, WER and ExemplarPC
 * against the "exemplar" reference. A non-empty Error turns Start and Decode into no-ops and makes
 * IsDone report true.
 */
using System.IO;
using UnityEngine;
using Pocketsphinx;
using U3D.Threading;
using U3D.Threading.Tasks;

namespace Zenlarel.Speech
{
    public class PocketsphinxStreamingSpeechToTextOperation : Operation
    {
        Pocketsphinx.Config m_Config;
        bool m_IsDone;
        protected string m_Error;

        bool m_EnableWER;
        /// <summary>
        /// This stays -1 until a decode with WER enabled produces a hypothesis.
        /// </summary>
        int m_WER = -1;
        Pocketsphinx.Decoder m_Decoder;
        Hypothesis m_ChunkHyp;
        string m_Reference;
        string m_Hypothesis;
        int m_ExemplarPC;

        float[] m_AudioSamples;
        int m_AudioChannels;
        AudioClip m_AudioClip;
        bool m_InSpeechBf;

        public PocketsphinxStreamingSpeechToTextOperation(SpeechToTextConfig options)
        {
            m_Error = options.Validate(new string[] { "-hmm", "-dict" });
            if (!string.IsNullOrEmpty(m_Error)) {
                return;
            }

            // The callback checks paths: "-hmm" must name an existing directory and the others
            // existing files. Any message it returns becomes Error and ends construction.
            m_Error = options.Validate(new string[] { "-hmm", "-lm", "-dict" }, (key, value) =>
            {
                string path = (string)value;
                if (key == "-hmm") {
                    if (!Directory.Exists(path)) {
                        return "invalid path for " + key;
                    }
                } else {
                    if (!File.Exists(path)) {
                        return "invalid path for " + key;
                    }
                }
                return null;
            });

            if (!string.IsNullOrEmpty(m_Error)) {
                return;
            }

            // A "-keyphrase" option selects keyword spotting, with a threshold defaulting to
            // 1e+20; without it, the "-lm" language model drives continuous decoding. Decode later
            // picks the mode by reading "-keyphrase" back from this config.
            m_Config = Pocketsphinx.Decoder.DefaultConfig();

            m_Config.SetString("-hmm", options.GetString("-hmm"));
            m_Config.SetString("-dict", options.GetString("-dict"));

            // Kws
            if (options.Exists("-keyphrase")) {
                m_Config.SetString("-keyphrase", options.GetString("-keyphrase"));
                m_Config.SetFloat("-kws_threshold", options.Exists("-kws_threshold") ? options.GetFloat("-kws_threshold") : 1e+20);
            }
            // Continuous
            else {
                m_Config.SetString("-lm", options.GetString("-lm"));
            }

            m_Config.SetFloat("-vad_threshold", 3.0);
            // When "-samprate" is not given, the sample rate falls back to
            // AudioRecordingManager.Frequency.
            m_Config.SetFloat("-samprate", options.Exists("-samprate") ? options.GetFloat("-samprate") : AudioRecordingManager.Frequency);
            m_Config.SetInt("-nfft", 1024);

            if (options.Exists("-logfn")) {
                m_Config.SetString("-logfn", options.GetString("-logfn"));
            }

            m_Reference = options.GetString("exemplar");
            m_EnableWER = options.GetBoolean("enable_wer");
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        public int WER
        {
            get
            {
                return m_WER;
            }
        }

        public bool EnableWER
        {
            get
            {
                return m_EnableWER;
            }
            set
            {
                m_EnableWER = value;
            }
        }

        public Pocketsphinx.Decoder Decoder
        {
            get
            {
                return m_Decoder;
            }
        }

        /// <summary>The last chunk's hypothesis (null for none), taken before the utterance restarts.</summary>
        public Hypothesis ChunkHyp
        {
            get
            {
                return m_ChunkHyp;
            }
        }

        public string Reference
        {
            get
            {
                return m_Reference;
            }
        }

        public string Hypothesis
        {
            get
            {
                return m_Hypothesis;
            }
        }

        public int ExemplarPC
        {
            get
            {
                return m_ExemplarPC;
            }
        }

        public bool InSpeechBf
        {
            get
            {
                return m_InSpeechBf;
            }
        }

        public void Start()
        {
            if (!string.IsNullOrEmpty(m_Error)) {
                return;
            }

            m_InSpeechBf = false;
            m_Decoder = new Pocketsphinx.Decoder(m_Config);
            m_Decoder.StartUtt();
        }

        public void Stop()
        {
            if (m_Decoder != null) {
                m_Decoder.EndUtt();
            }
        }

        public override bool Update()
        {
            if (!string.IsNullOrEmpty(m_Error)) {
                return false;
            }
            return !m_IsDone;
        }

        public override bool IsDone()
        {
            if (!string.IsNullOrEmpty(m_Error)) {
                return true;
            }
            return m_IsDone;
        }

        public void Decode(AudioClip chunk)
        {
            if (!string.IsNullOrEmpty(m_Error)) {
                return;
            }

            // This is cleared before the task starts and set by the task when it finishes, so
            // IsDone stays false until this chunk is decoded.
            m_IsDone = false;

            m_AudioClip = chunk;

            // The count is whole frames times channels: a 0.5 second mono clip at 16000 Hz needs
            // CeilToInt(8000) * 1 = 8000 floats. The buffer is reused while chunks keep that size.
            var sampleCount = Mathf.CeilToInt(m_AudioClip.frequency * m_AudioClip.length) * m_AudioClip.channels;

            if (m_AudioSamples == null || m_AudioSamples.Length != sampleCount) {
                m_AudioSamples = new float[sampleCount];
            }

            m_AudioClip.GetData(m_AudioSamples, 0);
            m_AudioChannels = m_AudioClip.channels;

            string keyphrase = m_Config.GetString("-keyphrase");
            if (!string.IsNullOrEmpty(keyphrase)) {
                // The task reads m_AudioSamples and m_AudioChannels. The service waits for IsDone
                // before calling Decode again, so only one chunk is in flight at a time.
                Task.Run(DecodeKws, null);
            } else {
                Task.Run(DecodeContinuous, null);
            }
        }

        void DecodeContinuous()
        {
            // Each chunk is closed as its own utterance. The final hypothesis is read after EndUtt
            // and appended to the running m_Hypothesis with a leading space, then a new utterance
            // is opened for the next chunk.
            byte[] data = MiscUtil.ConvertToBytes(m_AudioSamples, m_AudioChannels);
            m_Decoder.ProcessRaw(data, data.Length, false, false);
            m_Decoder.EndUtt();
            if((m_ChunkHyp = m_Decoder.Hyp())!=null){
                foreach(Segment seg in m_Decoder.Seg()){
                    Debug.Log("Detected word = " + seg.Word);
                }
                Debug.Log("hypstr = " + m_Decoder.Hyp().Hypstr);
                m_Hypothesis += " " + m_Decoder.Hyp().Hypstr;

                // WER is scored on the whole accumulated hypothesis, not just this chunk.
                if (m_EnableWER && !string.IsNullOrEmpty(m_Hypothesis)) {
                    m_WER = Evaluate();
                }
            }
            m_Decoder.StartUtt();

            m_IsDone = true;
        }

        void DecodeKws(){
            byte[] data = MiscUtil.ConvertToBytes(m_AudioSamples, m_AudioChannels);

            // The utterance stays open across chunks until the keyphrase is spotted, so audio
            // accumulates. After a detection it is restarted, so the next detection starts fresh.
            m_Decoder.ProcessRaw(data, data.Length, false, false);
            if ((m_ChunkHyp = m_Decoder.Hyp()) != null)
            {
                foreach(Segment seg in m_Decoder.Seg()){
                    Debug.Log("Detected word = " + seg.Word);
                }

                Debug.Log("Hypothesis = " + m_Decoder.Hyp().Hypstr);
                // The spotted keyphrase is what WER scores against the reference.
                m_Hypothesis = m_Decoder.Hyp().Hypstr;

                if (m_EnableWER && !string.IsNullOrEmpty(m_Reference)) {
                    m_WER = Evaluate();
                }

                m_Decoder.EndUtt();
                m_Decoder.StartUtt();
            }

            m_IsDone = true;
        }

        /// <summary>
        /// Both sentences become phoneme lists via MiscUtil.SentenceToPhonemes with the decoder,
        /// and ExemplarPC records the reference's phoneme count. The returned rate compares the two
        /// lists, and an empty hypothesis scores 0.
        /// </summary>
        private int Evaluate()
        {
            if (string.IsNullOrEmpty(m_Hypothesis)) {
                return 0;
            }

            var refs = MiscUtil.SentenceToPhonemes(m_Decoder, m_Reference, true);
            var hyps = MiscUtil.SentenceToPhonemes(m_Decoder, m_Hypothesis, true);
            m_ExemplarPC = refs.Count;
            return MiscUtil.WordErrorRate(refs, hyps, true);
        }
    }
}

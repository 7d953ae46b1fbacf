/*
 * Drives speech recording, recognition and scoring end to end through SpeechToTextUtil, with
 * espeak-ng writing the WAV file that Microphone.file points the recording at. Each test builds a
 * util with Util<T>, which injects the chosen service component and routes kOnRecognized and
 * kOnTimeout to Lua functions that set the globals result, err and timedOut. The tests then
 * advance time with Frames or Settle and read those globals. MakeModel writes a tiny unigram
 * language model and a filtered dictionary under the simulated project, so decoding can only
 * produce eleven words. Every frame here advances game time by 1/30 s, so frame counts set
 * recording lengths.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenlarel;
using Zenlarel.Speech;

namespace Game.Tests
{
    /// <summary>
    /// Recording from the microphone stand-in (a WAV file spoken by espeak-ng), recognition with
    /// Pocketsphinx (Debian's library and en-us acoustic model, a small picture-book language model)
    /// and cloud scoring, driven through SpeechToTextUtil as Lua drives it.
    /// </summary>
    public class SpeechTest : AppTest
    {
        /// <summary>
        /// Debian's Pocketsphinx model folder; MakeModel links its en-us acoustic model and filters
        /// its cmudict-en-us.dict.
        /// </summary>
        const string Model = "/usr/share/pocketsphinx/model/en-us/";
        /// <summary>
        /// The eleven words the language model can produce, and every test sentence uses only
        /// these. MakeModel writes the unigram count as Words.Length + 2 = 13 to make room for
        /// &lt;s&gt; and &lt;/s&gt;.
        /// </summary>
        static readonly string[] Words = { "i", "like", "apples", "bananas", "the", "cat", "is", "big", "red", "hello", "world" };

        /// <summary>
        /// Ends in a slash, so file names are appended with plain concatenation.
        /// </summary>
        readonly string m_Sim;

        public SpeechTest()
        {
            m_Sim = TempDir + "/Simulation/Pocketsphinx/";
            StartLua();
            // The callbacks only store their arguments in Lua globals, which the tests read with
            // Global. A nil global means that callback has not run yet, or ran with nil.
            State.DoString("function onRecognized(r, e) result = r; err = e end function onTimeout() timedOut = true end");
        }

        /// <summary>The picture-book model beside the project, as SpeechToTextUtil's default settings name it.</summary>
        void MakeModel()
        {
            Directory.CreateDirectory(m_Sim + "lm");
            Directory.CreateSymbolicLink(m_Sim + "en-us-adapt", Model + "en-us");
            // Keeps only the dictionary lines whose first space-separated token is exactly one of
            // Words, so the decoder cannot propose any other word.
            File.WriteAllLines(m_Sim + "lm/picturebook.dic", File.ReadLines(Model + "cmudict-en-us.dict").Where(l => Words.Contains(l.Split(' ')[0])));
            // Gives the eleven words and </s> the same probability of 1/12, since -log10(12)
            // formats as -1.0792. The invariant culture keeps the decimal point whatever culture
            // the machine uses.
            string p = (-System.Math.Log10(Words.Length + 1)).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
            // Writes an ARPA unigram file. The \data\ header counts 13 unigrams, <s> gets -99
            // because a sentence never predicts its own start, and \end\ closes the file.
            File.WriteAllText(m_Sim + "lm/picturebook.lm", "\\data\\\nngram 1=" + (Words.Length + 2) + "\n\n\\1-grams:\n" + p + " </s>\n-99 <s>\n"
                + string.Concat(Words.Select(w => p + " " + w + "\n")) + "\n\\end\\\n");
        }

        /// <summary>The microphone hears text spoken by espeak-ng.</summary>
        void Speak(string text)
        {
            // Set before espeak-ng runs, so one path is both where the speech is written and where
            // the microphone reads.
            Microphone.file = TempDir + "/speech.wav";
            // -s 140 sets the speech rate to 140 words per minute, and -w writes a WAV file
            // instead of playing the sound. WaitForExit ensures the file is complete before
            // recording starts.
            Process.Start("espeak-ng", new[] { "-s", "140", "-w", Microphone.file, text }).WaitForExit();
        }

        SpeechToTextUtil Util<T>() where T : SpeechToTextService
        {
            InitSettings();
            Directory.CreateDirectory(SettingManager.Instance.dataPath);
            var go = new GameObject("Speech");
            // The object stays inactive while components are added, so the private
            // m_SpeechToTextService field is set by reflection before Unity wakes and enables the
            // util. Activating earlier would let the util start without the chosen service.
            go.SetActive(false);
            var service = go.AddComponent<T>();
            var util = go.AddComponent<SpeechToTextUtil>();
            typeof(SpeechToTextUtil).GetField("m_SpeechToTextService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(util, service);
            go.SetActive(true);
            // Null passes no self table, so the Lua callbacks receive only the result and error
            // arguments.
            util.AddListener(SpeechToTextUtil.kOnRecognized, State.GetFunction("onRecognized"), null);
            util.AddListener(SpeechToTextUtil.kOnTimeout, State.GetFunction("onTimeout"), null);
            return util;
        }

        [Fact]
        public void RecordingIsRecognisedAndScoredAgainstTheExemplar()
        {
            MakeModel();
            Speak("i like apples");
            var util = Util<PocketSphinxSpeechToTextService>();

            // MakeModel ran first, so the default settings find the acoustic model, dictionary and
            // language model.
            util.StartRecording("i like apples", true);
            // 75 frames at 1/30 s make 2.5 s of recording, the clip length checked below.
            Frames(75);
            util.StopRecording("q1");
            // Recognition finishes some time after StopRecording, so the test waits until either
            // callback has stored its argument.
            Settle(() => Global("result") != null || Global("err") != null);

            var result = (SpeechToTextResult)Global("result");
            Assert.Null(Global("err"));
            Assert.Equal("i like apples", result.TextAlternatives[0].Text);
            // 0 because the transcript matches the exemplar exactly.
            Assert.Equal(0, result.WER);
            Assert.Equal(9, result.ExemplerPC);
            // The last argument makes the length compare to one decimal place.
            Assert.Equal(2.5f, util.GetRecordedAudio("q1").length, 1);
        }

        [Fact]
        public void TimeoutAndMissingModelReachLua()
        {
            // MakeModel is not called here, so the acoustic model path named by the default
            // settings does not exist yet.
            Speak("i like apples");
            var util = Util<PocketSphinxSpeechToTextService>();
            // With a 1 s limit, the 40 frames below (1.33 s) run past it, so onTimeout fires
            // before StopRecording is called.
            util.MaxRecordingLengthInSeconds = 1;

            util.StartRecording("i like apples", true);
            Frames(40);
            Assert.Equal(true, Global("timedOut"));
            util.StopRecording("q1");
            Settle(() => Global("err") != null);

            Assert.Null(Global("result"));
            Assert.Equal("invalid config -hmm with value " + m_Sim + "en-us-adapt", Global("err"));
            // The saved recording is cut at the 1 s limit, not the 1.33 s that passed.
            Assert.Equal(1f, util.GetRecordedAudio("q1").length);

            // A model the decoder cannot load fails on the decoding task and reaches Lua as well.
            MakeModel();
            // The model files now exist, so loading gets past the -hmm check and fails on the
            // language model text instead.
            File.WriteAllText(m_Sim + "lm/picturebook.lm", "not a language model");
            // Clears the earlier error so that the Settle below waits for the new one rather than
            // returning at once.
            State.DoString("err = nil");
            util.StartRecording("i like apples", true);
            Frames(10);
            util.StopRecording("q2");
            Settle(() => Global("err") != null);
            // result stays nil because a failed decode reports only err.
            Assert.Null(Global("result"));
        }

        [Fact]
        public void StreamingGivesInterimResultsThenAFinalOne()
        {
            Speak("hello world. i like apples");
            MakeModel();
            var util = Util<PocketsphinxStreamingSpeechToTextService>();
            // Interim results reach this service callback, not the Lua listeners. The "final: "
            // prefix marks the result whose IsFinal is set.
            var service = util.GetComponent<PocketsphinxStreamingSpeechToTextService>();
            var results = new List<string>();
            var wers = new List<int>();
            service.RegisterOnTextResult(r => { results.Add((r.IsFinal ? "final: " : "") + r.TextAlternatives[0].Text); wers.Add(r.WER); });
            // Configuration is set explicitly here instead of relying on the default settings.
            util.SetConfig("-hmm", m_Sim + "en-us-adapt");
            util.SetConfig("-lm", m_Sim + "lm/picturebook.lm");
            util.SetConfig("-dict", m_Sim + "lm/picturebook.dic");
            util.SetInteger("-samprate", 16000);

            float start = Time.time;
            util.StartRecording("hello world. i like apples", true);
            // Records three seconds of game time, long enough for both sentences.
            Settle(() => Time.time > start + 3);
            util.StopRecording("s");
            // The final result comes only after StopRecording, so the test waits for it.
            Settle(() => results.Any(r => r.StartsWith("final: ")));

            // At least one interim result for "hello world" comes before the single final result,
            // which is always last.
            Assert.True(results.Count >= 2);
            Assert.StartsWith("hello world", results[0]);
            Assert.Single(results, r => r.StartsWith("final: "));
            Assert.StartsWith("final: ", results.Last());
            // The exemplar is scored against the words of every chunk so far.
            Assert.True(wers.Last() < wers.First());
        }

        [Fact]
        public void KeywordSpottingFindsThePhrase()
        {
            Speak("the cat is big. i like apples");
            MakeModel();
            var util = Util<PocketsphinxStreamingSpeechToTextService>();
            var service = util.GetComponent<PocketsphinxStreamingSpeechToTextService>();
            var results = new List<string>();
            var wers = new List<int>();
            service.RegisterOnTextResult(r => { results.Add((r.IsFinal ? "final: " : "") + r.TextAlternatives[0].Text); wers.Add(r.WER); });
            util.SetConfig("-hmm", m_Sim + "en-us-adapt");
            util.SetConfig("-dict", m_Sim + "lm/picturebook.dic");
            // -keyphrase switches the decoder to spotting this word, and -kws_threshold sets its
            // detection threshold. No -lm is given, so the language model is not used.
            util.SetConfig("-keyphrase", "apples");
            util.SetConfig("-kws_threshold", 1e-30f);
            // StartRecording gets null and false below, so the exemplar and WER scoring come from
            // configuration instead.
            util.SetConfig("exemplar", "i like apples");
            util.SetConfig("enable_wer", true);

            float start = Time.time;
            util.StartRecording(null, false);
            Settle(() => Time.time > start + 3);
            util.StopRecording("s");
            Settle(() => results.Any(r => r.StartsWith("final: ")));

            // Only the spotted phrase is reported, and the final result carries empty text.
            Assert.Equal(new[] { "apples", "final: " }, results);
            // The spotted "apples" lacks the phones of "i like" (AY, L AY K).
            Assert.Equal(4, wers[0]);
        }

        [Fact]
        public void ChunksAreCutFromTheClipAndClipsSaveAsWav()
        {
            var util = Util<PocketSphinxSpeechToTextService>();
            // 48000 samples at 16000 Hz make a 3 s mono clip. Sample i holds i / 1e6, so each
            // value reveals its own index.
            var samples = new float[48000];
            for (int i = 0; i < samples.Length; i++) samples[i] = i / 1e6f;
            var clip = AudioClip.Create("c", samples.Length, 1, 16000, false);
            clip.SetData(samples, 0);

            // Starts at 0.5 s and runs for 1 s, giving 16000 samples from source index 8000.
            var chunk = util.GetChunkOfAudio(clip, 0.5f, 1);
            // From 2.5 s only 0.5 s remains, so the chunk is shortened to 8000 samples instead of
            // failing.
            var tail = util.GetChunkOfAudio(clip, 2.5f, 1);
            string path = TempDir + "/new/folder/clip.wav";
            // The folders new/folder do not exist yet; the save creates them and returns true.
            Assert.True(SpeechToTextUtil.SaveAudioClipToFile(path, clip));

            var data = new float[chunk.samples];
            chunk.GetData(data, 0);
            Assert.Equal(16000, data.Length);
            // The first chunk sample comes from source index 8000, value 0.008, and is returned
            // multiplied by 3.1623.
            Assert.Equal(8000 / 1e6f * 3.1623f, data[0], 4);
            Assert.Equal(8000, tail.samples);
            // A start at 3 s is the end of the clip, so there is nothing to cut and the result is
            // null.
            Assert.Null(util.GetChunkOfAudio(clip, 3, 1));
            // WWW loads the saved file asynchronously, hence the Settle on isDone.
            var www = new WWW("file://" + path);
            Settle(() => www.isDone);
            var back = www.GetAudioClip();
            var read = new float[back.samples];
            back.GetData(read, 0);
            Assert.Equal(16000, back.frequency);
            // The file holds the unscaled clip: its last sample keeps 0.047999 to four places.
            Assert.Equal(samples[47999], read[47999], 4);
        }

        [Fact]
        public void CloudScoringPostsTheRecordingAndReportsTheScoreOrTheCode()
        {
            Speak("i like apples");
            var util = Util<ShengxiNonStreamingSpeechToTextService>();
            // HttpListener prefixes must end in a slash.
            string url = "http://127.0.0.1:" + FreePort() + "/mdd/";
            SettingManager.Instance.JsonObject["scoreUrl"] = url;
            string posted = null, type = null, auth = null;
            SpeechToTextResult result;
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Answers exactly two requests in order: the first with 200, recording what was
                // posted, and the second with 500. Both carry the same score body, so only the
                // status decides success or failure.
                Task.Run(() =>
                {
                    foreach (int status in new[] { 200, 500 })
                    {
                        HttpListenerContext context = server.GetContext();
                        if (status == 200)
                        {
                            // Latin1 maps each byte to one character, so the binary WAV survives
                            // as text and "RIFF" can be searched for.
                            posted = new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd();
                            type = context.Request.ContentType;
                            auth = context.Request.Headers["Authorization"];
                        }
                        context.Response.StatusCode = status;
                        byte[] body = Encoding.UTF8.GetBytes("{\"score\":\"87.5\"}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                // The score is read the same on a device whose culture writes a decimal comma.
                var culture = CultureInfo.CurrentCulture;
                // de-DE writes 87,5 with a comma, yet the body's "87.5" must still parse as 87.5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    util.StartRecording("i like apples", false);
                    // 45 frames make 1.5 s of recording.
                    Frames(45);
                    util.StopRecording("a");
                    Settle(() => Global("result") != null);
                    result = (SpeechToTextResult)Global("result");
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                // The second request gets the 500 response and is made after the culture has been
                // restored.
                util.StartRecording("i like apples", false);
                Frames(45);
                util.StopRecording("b");
                Settle(() => Global("err") != null);
            }

            // Checked after the using block, by which time the listener task has served both
            // requests and filled posted, type and auth.
            Assert.True(result.HasScore && result.IsFinal);
            Assert.Equal(87.5f, result.Score);
            Assert.StartsWith("multipart/form-data; boundary=", type);
            Assert.Equal("Bearer YOUR_API_TOKEN", auth);
            Assert.Contains("name=\"word_name\"", posted);
            Assert.Contains("name=\"myWavfile\"", posted);
            Assert.Contains("RIFF", posted);
            // The error names the HTTP status, even though the body held a score.
            Assert.Equal("wrong result with code 500", Global("err"));
        }

        [Fact]
        public void ClickingAnExemplerSelectsColoursAndPlaysIt()
        {
            // Each child gets an Image for the highlight colour and a child Text holding its
            // exempler sentence.
            var go = new GameObject("Exemplers");
            var source = go.AddComponent<AudioSource>();
            var manager = go.AddComponent<ExemplerManager>();
            string[] sentences = { "i like apples", "the cat is big", "hello world" };
            manager.m_AudioClips = new AudioClip[3];
            for (int i = 0; i < 3; i++)
            {
                var child = new GameObject("Exempler" + i);
                child.transform.SetParent(go.transform);
                child.AddComponent<Image>();
                var label = new GameObject("Text");
                label.transform.SetParent(child.transform);
                label.AddComponent<Text>().text = sentences[i];
                // One second of silent audio per sentence, matched to the children by index.
                manager.m_AudioClips[i] = AudioClip.Create(sentences[i], 16000, 1, 16000, false);
            }
            // One frame lets the manager start. It then offers the first child's sentence and is
            // reachable as ExemplerManager.Instance.
            Frames(1);
            Assert.Equal(sentences[0], ExemplerManager.Instance.Exempler);

            // Selecting child 1 colours it, turns the other children white and plays its clip on
            // the AudioSource.
            manager.OnClick(go.transform.GetChild(1).gameObject);

            Assert.Equal(sentences[1], manager.Exempler);
            Assert.Equal(new Color(0.2627f, 0.9843f, 0.0784f), go.transform.GetChild(1).GetComponent<Image>().color);
            Assert.Equal(Color.white, go.transform.GetChild(0).GetComponent<Image>().color);
            Assert.Same(manager.m_AudioClips[1], source.clip);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void LuaMakesATencentAlternativeThroughItsWrap()
        {
            // Lua reaches the class through its wrap under the full namespace path. Lua numbers
            // are doubles, so accuracy comes back as the double 87.5.
            State.DoString("a = Zenlarel.Speech.TencentTextAlternative.New() a.PronAccuracy = 87.5 a.RequestId = 'r1' accuracy = a.PronAccuracy");

            Assert.Equal(87.5, Global("accuracy"));
            Assert.Equal("r1", ((TencentTextAlternative)Global("a")).RequestId);
        }
    }
}

/*
 * Runs PocketSphinx recognition on the recorded audio as a Unity coroutine. It checks that the
 * model files exist, starts a PocketSphinxSpeechToTextOperation and yields each frame until it
 * finishes. It then reports either the error or a result through m_OnError or m_OnTextResult. The
 * result holds at most one text alternative, the decode time and, when enabled, the WER and the
 * reference phone count. Static helpers build a per-platform data folder and file URLs for copying
 * bundled files out of StreamingAssets.
 */
using System.Collections;
using System.Collections.Generic;
using Zenlarel.Utilities;
using U3D.Threading.Tasks;
using UnityEngine;
using Pocketsphinx;
using System.IO;

namespace Zenlarel.Speech
{
    public class PocketSphinxSpeechToTextService : NonStreamingSpeechToTextService
    {
        public const string AppNameV2 = "Zenlarel";

        public PocketSphinxSpeechToTextService()
        {
        }

        protected override IEnumerator TranslateRecordingToText()
        {
            if (!CheckConfig())
            {
                yield break;
            }

            float startTime = Time.realtimeSinceStartup;
            // m_Config is passed straight through; the operation validates the model keys again
            // and records its own error.
            PocketSphinxSpeechToTextOperation operation = new PocketSphinxSpeechToTextOperation(AudioRecordingManager.Instance.RecordedAudio, m_Config);

            operation.Start();
            // Yielding a plain value waits one frame between polls. IsDone also returns true on
            // error, so a failed operation ends the loop too.
            while (!operation.IsDone())
            {
                yield return false;
            }

            float duration = Time.realtimeSinceStartup - startTime;
            Debug.LogFormat("[PocketSphinxSpeechToTextService] TranslateRecordingToText: cost time {0}.", duration);

            if (!string.IsNullOrEmpty(operation.Error))
            {
                if (m_OnError != null)
                    m_OnError(operation.Error);

                yield break;
            }

            SpeechToTextResult result = new SpeechToTextResult();
            result.TimeConsuming = duration;

            var alternatives = new List<TextAlternative>();

            // The decoder is disposed here, after its hypothesis has been read, so the operation's
            // Decoder property must not be used after this point.
            var decoder = operation.Decoder;
            var hyp = decoder.Hyp();
            // Hyp is null when nothing was recognised, which gives an empty alternatives array but
            // still delivers a result.
            if (hyp != null)
            {
                TextAlternative alternative = new TextAlternative();
                alternative.Text = decoder.Hyp().Hypstr;
                alternatives.Add(alternative);
            }
            decoder.Dispose();

            result.TextAlternatives = alternatives.ToArray();

            // These fields are copied whenever EnableWER is set. If no exemplar was given they
            // stay at zero.
            if(operation.EnableWER)
            {
                result.ExemplerPC = operation.ExemplarPC;
                result.WER = operation.WER;
            }

            if (m_OnTextResult != null)
                m_OnTextResult(result);
        }

        private IEnumerator CopyFile(string path)
        {
            var src = WrapWWWPath(Application.streamingAssetsPath + "/" + path);
            var www = new WWW(src);
            yield return www;
            if (www.isDone)
            {
                var target = DataPathV2 + path;
                var directory = Path.GetDirectoryName(target);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllBytes(target, www.bytes);
            }
        }

        /// <summary>
        /// On mobile the folder is under persistentDataPath, and on macOS it sits beside the data
        /// folder. Elsewhere it is a StreamingAssets subfolder named by GetOS. Every form ends with
        /// a slash so a relative path can be appended directly.
        /// </summary>
        public static string DataPathV2
        {
            get
            {
                if (Application.isMobilePlatform)
                {
                    return Application.persistentDataPath + "/" + AppNameV2.ToLower() + "/";
                }
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    // The folder sits beside the data folder. For example,
                    // "/Apps/Game.app/Contents" gives "/Apps/Game.app/zenlarel/".
                    int i = Application.dataPath.LastIndexOf('/');
                    return Application.dataPath.Substring(0, i + 1) + AppNameV2.ToLower() + "/";
                }

                return Application.streamingAssetsPath + "/" + GetOS() + "/";
            }
        }

        /// <summary>
        /// Returns "Android" whatever the running platform is.
        /// </summary>
        public static string GetOS()
        {
            return "Android";
        }

        public static string WrapWWWPath(string path)
        {
            if (path.StartsWith("jar:file://") || path.StartsWith("file://"))
            {
                return path;
            }
            else
            {
                return "file://" + path;
            }
        }

        /// <summary>
        /// -hmm must be an existing directory and -lm and -dict existing files. The first failure
        /// is reported through m_OnError and ends the checks.
        /// </summary>
        public bool CheckConfig()
        {
            var hmm = m_Config.GetString("-hmm");
            if (!Directory.Exists(hmm))
            {
                m_OnError("invalid config -hmm with value " + hmm);
                return false;
            }

            var lm = m_Config.GetString("-lm");
            if (!File.Exists(lm))
            {
                m_OnError("invalid config -lm with value " + lm);
                return false;
            }

            var dict = m_Config.GetString("-dict");
            if (!File.Exists(dict))
            {
                m_OnError("invalid config -dict with value " + dict);
                return false;
            }

            return true;
        }
    }
}

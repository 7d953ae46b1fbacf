/*
 * Scores a recorded utterance through a remote service. The recording from AudioRecordingManager
 * is written to a WAV file, read back, and posted as multipart form data with a bearer token. A
 * 200 response is parsed for its score and reported as a final scored result through
 * m_OnTextResult, and any other code goes to m_OnError. The URL comes from the "scoreUrl" setting
 * and falls back to requestUrl.
 */
using Zenlarel.Utilities;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenlarel.Speech
{
    [System.Serializable]
    public class ShengxiResult
    {
        /// <summary>
        /// The score arrives as a string and is converted with float.Parse in the invariant culture
        /// (a decimal point), whatever the device's culture.
        /// </summary>
        public string score;
    }

    public class ShengxiNonStreamingSpeechToTextService : NonStreamingSpeechToTextService
    {
        private string requestUrl = "https://t02.io.speechx.cn:8443/MDD_Server/mdd_v18";
        private string token = "YOUR_API_TOKEN";

        protected override IEnumerator TranslateRecordingToText()
        {
            var recordedClip = AudioRecordingManager.Instance.RecordedAudio;
            /// save
            var audioPath = SettingManager.Instance.dataPath + "recordedAudio.wav";
            SavWav.Save(audioPath, recordedClip);
            yield return null;

            /// upload
            var url = PathUtil.WrapWWWPath(audioPath);
            // The saved file is read back through a file URL built by PathUtil, so its bytes can
            // go into the form.
            var soundData = new WWW(url);
            yield return soundData;

            WWWForm form = new WWWForm();
            // The word field is always "hello", whatever was recorded.
            form.AddField("word_name", "hello");
            form.AddBinaryData("myWavfile", soundData.bytes);
            soundData.Dispose();
            byte[] boundary = UnityWebRequest.GenerateBoundary();

            // The setting is looked up on every call, so changing scoreUrl takes effect on the
            // next recording.
            UnityWebRequest request = UnityWebRequest.Post(SettingManager.Instance.GetValue<string>("scoreUrl", requestUrl), form);
            request.SetRequestHeader("Authorization", "Bearer " + token);
            yield return request.SendWebRequest();

            Debug.Log("responseCode = " + request.responseCode);
            Debug.Log("response = " + request.downloadHandler.text);

            if (request.responseCode == 200)
            {
                // If the body has no score field, score stays null and float.Parse below throws.
                var res = JsonUtility.FromJson<ShengxiResult>(request.downloadHandler.text);
                var result = new SpeechToTextResult();
                result.HasScore = true;
                result.Score = float.Parse(res.score, System.Globalization.CultureInfo.InvariantCulture);
                result.IsFinal = true;
                if (m_OnTextResult != null)
                {
                    m_OnTextResult.Invoke(result);
                }
            }
            else
            {
                if (m_OnError != null)
                {
                    // The message carries only the status code, not the response body.
                    m_OnError.Invoke("wrong result with code " + request.responseCode);
                }
            }
            request.Dispose();
        }
    }
}

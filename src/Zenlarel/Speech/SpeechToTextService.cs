/*
 * Holds the recording flag and the callback lists shared by speech-to-text services.
 * StartRecording and StopRecording toggle the flag and forward to the AudioRecordingManager
 * singleton, which is handed OnRecordingTimeout to call back. Subclasses are left to raise
 * m_OnTextResult and m_OnError; this class itself invokes only the timeout callbacks.
 */
using System;
using UnityEngine;

namespace Zenlarel.Speech
{
    /// <summary>
    /// Base of the speech services: records through AudioRecordingManager between StartRecording and
    /// StopRecording, with the settings in Config, and reports to the registered callbacks.
    /// </summary>
    public abstract class SpeechToTextService : MonoBehaviour
    {
        protected bool m_IsRecording;
        protected SpeechToTextConfig m_Config = new SpeechToTextConfig();
        protected Action<SpeechToTextResult> m_OnTextResult;
        protected Action<string> m_OnError;
        protected Action m_OnRecordingTimeout;

        public SpeechToTextConfig Config
        {
            get { return m_Config; }
        }

        /// <summary>
        /// Callbacks are combined into multicast delegates. Registering the same method twice makes
        /// it run twice, and one Unregister removes only one of those entries.
        /// </summary>
        public void RegisterOnTextResult(Action<SpeechToTextResult> callback) { m_OnTextResult += callback; }
        public void UnregisterOnTextResult(Action<SpeechToTextResult> callback) { m_OnTextResult -= callback; }
        public void RegisterOnError(Action<string> callback) { m_OnError += callback; }
        public void UnregisterOnError(Action<string> callback) { m_OnError -= callback; }
        public void RegisterOnRecordingTimeout(Action callback) { m_OnRecordingTimeout += callback; }
        public void UnregisterOnRecordingTimeout(Action callback) { m_OnRecordingTimeout -= callback; }

        /// <summary>false when already recording.</summary>
        public virtual bool StartRecording()
        {
            if (m_IsRecording)
            {
                return false;
            }
            // The flag is the only guard against a second start, and overrides that call base keep
            // it.
            m_IsRecording = true;
            AudioRecordingManager.Instance.StartRecording(OnRecordingTimeout);
            return true;
        }

        /// <summary>false when not recording.</summary>
        public virtual bool StopRecording()
        {
            if (!m_IsRecording)
            {
                return false;
            }
            // Only the flag is checked here. A recording timeout does not clear m_IsRecording in
            // this class, so StopRecording is still needed after one.
            m_IsRecording = false;
            AudioRecordingManager.Instance.StopRecording();
            return true;
        }

        void OnRecordingTimeout()
        {
            // The null check covers the case where nothing is registered; only the callbacks
            // registered when the timeout fires are run.
            if (m_OnRecordingTimeout != null)
            {
                m_OnRecordingTimeout();
            }
        }
    }
}

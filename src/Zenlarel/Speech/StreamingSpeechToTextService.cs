using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Speech
{
    /// <summary>
    /// A service that translates the recording chunk by chunk while it goes on: every
    /// ChunkLengthInSeconds of recorded audio is queued as a clip, and the rest when it stops.
    /// </summary>
    public abstract class StreamingSpeechToTextService : SpeechToTextService
    {
        public float ChunkLengthInSeconds = 1f;

        protected Queue<AudioClip> m_AudioChunksQueue = new Queue<AudioClip>();
        /// <summary>The result handed to every callback, with one text alternative.</summary>
        protected SpeechToTextResult m_LastResult;
        int m_ChunkStart;

        public override bool StartRecording()
        {
            if (!base.StartRecording())
            {
                return false;
            }
            m_AudioChunksQueue.Clear();
            m_ChunkStart = 0;
            m_LastResult = new SpeechToTextResult { TextAlternatives = new[] { new TextAlternative() } };
            StartCoroutine(QueueChunks());
            StartCoroutine(StreamAudioAndListenForResponses());
            return true;
        }

        public override bool StopRecording()
        {
            if (!base.StopRecording())
            {
                return false;
            }
            QueueChunk(AudioRecordingManager.Instance.RecordedSamples);
            return true;
        }

        IEnumerator QueueChunks()
        {
            int length = Mathf.CeilToInt(ChunkLengthInSeconds * AudioRecordingManager.Frequency);
            while (m_IsRecording)
            {
                while (m_IsRecording && AudioRecordingManager.Instance.RecordedSamples - m_ChunkStart >= length)
                {
                    QueueChunk(m_ChunkStart + length);
                }
                yield return null;
            }
        }

        /// <summary>Queues the recorded samples from the last chunk's end to end.</summary>
        void QueueChunk(int end)
        {
            var recording = AudioRecordingManager.Instance.RecordedAudio;
            var data = new float[end - m_ChunkStart];
            recording.GetData(data, m_ChunkStart);
            var chunk = AudioClip.Create("AudioChunk", data.Length, 1, recording.frequency, false);
            chunk.SetData(data, 0);
            m_AudioChunksQueue.Enqueue(chunk);
            m_ChunkStart = end;
        }

        protected abstract IEnumerator StreamAudioAndListenForResponses();
    }
}

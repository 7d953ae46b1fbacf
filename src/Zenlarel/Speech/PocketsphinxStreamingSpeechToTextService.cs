/*
 * Streams queued audio chunks through a PocketsphinxStreamingSpeechToTextOperation. The coroutine
 * starts the operation and decodes each chunk as it arrives while recording. Once recording stops,
 * it drains what is left and then stops the operation. Each chunk waits for IsDone and reports
 * through m_OnError or m_OnTextResult.
 */
using System.Collections;

namespace Zenlarel.Speech
{
    public class PocketsphinxStreamingSpeechToTextService : StreamingSpeechToTextService
    {
        PocketsphinxStreamingSpeechToTextOperation m_SpeechToTextOp;

        override protected IEnumerator StreamAudioAndListenForResponses()
        {
            m_SpeechToTextOp = new PocketsphinxStreamingSpeechToTextOperation(m_Config);
            m_SpeechToTextOp.Start();
            while (m_IsRecording) {
                while (m_AudioChunksQueue.Count == 0) {
                    yield return null;
                }

                yield return SaveAndSendNextChunk();
            }

            while (m_AudioChunksQueue.Count > 0) {
                yield return SaveAndSendNextChunk();
            }

            m_SpeechToTextOp.Stop();
        }

        private IEnumerator SaveAndSendNextChunk()
        {
            var chunk = m_AudioChunksQueue.Dequeue();

            // Null chunks are skipped without decoding.
            if (chunk == null) {
                yield break;
            }

            m_SpeechToTextOp.Decode(chunk);

            while (!m_SpeechToTextOp.IsDone()) {
                yield return false;
            }

            if (!string.IsNullOrEmpty(m_SpeechToTextOp.Error)) {
                if (m_OnError != null) {
                    m_OnError.Invoke(m_SpeechToTextOp.Error);
                }
                yield break;
            }

            // A result is final only when recording has stopped and this was the last queued
            // chunk.
            var isFinal = !m_IsRecording && m_AudioChunksQueue.Count == 0;
            var hyp = m_SpeechToTextOp.ChunkHyp;

            // m_LastResult is reused, and its first text alternative is overwritten. A chunk with
            // no hypothesis reports nothing unless it is final; in that case empty text is sent,
            // so listeners still get a final result.
            if(hyp!=null){
                m_LastResult.TextAlternatives[0].Text = hyp.Hypstr;
                m_LastResult.IsFinal = isFinal;
                m_LastResult.ExemplerPC = m_SpeechToTextOp.ExemplarPC;
                m_LastResult.WER = m_SpeechToTextOp.WER;

                if (m_OnTextResult != null) {
                    m_OnTextResult.Invoke(m_LastResult);
                }

                yield break;
            }

            if (isFinal) {
                m_LastResult.TextAlternatives[0].Text = string.Empty;
                m_LastResult.IsFinal = isFinal;
                m_LastResult.ExemplerPC = m_SpeechToTextOp.ExemplarPC;
                m_LastResult.WER = m_SpeechToTextOp.WER;

                if (m_OnTextResult != null) {
                    m_OnTextResult.Invoke(m_LastResult);
                }
            }
        }
    }
}

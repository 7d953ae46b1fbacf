using System.Collections;

namespace Zenlarel.Speech
{
    /// <summary>A service that translates the whole recording once it stops.</summary>
    public abstract class NonStreamingSpeechToTextService : SpeechToTextService
    {
        public override bool StopRecording()
        {
            if (!base.StopRecording())
            {
                return false;
            }
            StartCoroutine(TranslateRecordingToText());
            return true;
        }

        protected abstract IEnumerator TranslateRecordingToText();
    }
}

namespace Zenlarel.Speech
{
    /// <summary>
    /// One answer of a speech service: the recognised texts, best first, or a score from a scoring
    /// service; WER is the edit distance to the exemplar and ExemplerPC the exemplar's phone count.
    /// </summary>
    public class SpeechToTextResult
    {
        public TextAlternative[] TextAlternatives;
        public bool IsFinal;
        public float TimeConsuming;
        public int ExemplerPC;
        public int WER;
        public bool HasScore;
        public float Score;
    }

    public class TextAlternative
    {
        public string Text;
    }

    /// <summary>An alternative with the word timing, pronunciation scores and ids of a Tencent answer.</summary>
    public class TencentTextAlternative : TextAlternative
    {
        public float MemBeginTime;
        public float MemEndTime;
        public float PronAccuracy;
        public float PronCompletion;
        public float PronFluency;
        public string RequestId;
        public string SessionId;
    }
}

/*
 * Drives a MovingText from a Timeline clip: each prepared frame re-parses the clip's text, and
 * each processed frame regenerates the displayed text from the clip's time.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Zenlarel.English
{
    public class MovingTextPlayableBehaviour : PlayableBehaviour
    {
        public MovingText movingText;

        public string text;

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            movingText.Parse(text);
            base.PrepareFrame(playable, info);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // This is the local time of this clip's playable, not the timeline's global time.
            float time = (float)playable.GetTime();
            movingText.Text = movingText.GenerateText(time);
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
        }
    }
}

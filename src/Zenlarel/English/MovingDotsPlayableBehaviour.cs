/*
 * Drives MovingDots from a timeline clip. Every frame it parses the time list again, then passes
 * the clip's local time in seconds rather than a fraction of its duration.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    public class MovingDotsPlayableBehaviour : PlayableBehaviour
    {
        public MovingDots movingDots;
        public string text;

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            movingDots.Parse(text);
            base.PrepareFrame(playable, info);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            float time = (float)playable.GetTime();
            movingDots.Time = time;
        }

        /// <summary>
        /// Nothing is reset on pause, so the dots keep their last visible state.
        /// </summary>
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
  
        }
    }
}

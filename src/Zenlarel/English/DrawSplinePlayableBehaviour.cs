/*
 * Each frame sets the spline's Value to the fraction of the clip that has elapsed, so the line
 * grows from empty at the clip's start to fully drawn at its end.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    public class DrawSplinePlayableBehaviour : PlayableBehaviour
    {
        public DrawSpline drawSpline;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            float time = (float)playable.GetTime();
            float duration = (float)playable.GetDuration();
            drawSpline.Value = time / duration;
        }
    }
}

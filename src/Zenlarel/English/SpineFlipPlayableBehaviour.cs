/*
 * Flips a Spine skeleton horizontally by toggling FlipX once per behaviour instance, on the first
 * frame prepared.
 */
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;

namespace Zenlarel.English
{
    public class SpineFlipPlayableBehaviour : PlayableBehaviour
    {
        public SkeletonAnimation skeletonAnimation;

        /// <summary>
        /// Nothing here resets this flag, so the same playable flips only once even if it is
        /// replayed.
        /// </summary>
        private bool happened = false;

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            if (!happened)
            {
                happened = true;
                skeletonAnimation.skeleton.FlipX = !skeletonAnimation.skeleton.FlipX;
            }
            base.PrepareFrame(playable, info);
        }
    }
}

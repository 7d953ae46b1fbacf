/*
 * Wrappers that play a named Spine animation on track 0 through spineUtil, either looping or once.
 * Both do nothing while spineUtil is unassigned.
 */
using UnityEngine;

namespace Zenlarel.Utilities
{
    public class SpinePlayableUtil : MonoBehaviour
    {
        public global::SpineUtil spineUtil;

        public void PlayAnimationInLoop(string animationName)
        {
            if (spineUtil != null) {
                spineUtil.SetAnimation(0, animationName, true);
            }
        }

        public void PlayAnimation(string animationName)
        {
            if (spineUtil != null) {
                spineUtil.SetAnimation(0, animationName, false);
            }
        }
    }
}

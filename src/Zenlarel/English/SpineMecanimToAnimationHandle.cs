/*
 * On each state entry, tells every handle in the animator object's
 * SpineSkeletonAnimationHandleList to play the animation for that state's short-name hash and
 * layer.
 */
using UnityEngine;

namespace Zenlarel.English
{
    public class SpineMecanimToAnimationHandle : StateMachineBehaviour
    {
        SpineSkeletonAnimationHandleList animationHandleList;
        bool initialized;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The component lookup happens only on the first entry, and the result is kept for all
            // later entries.
            if (!initialized) {
                animationHandleList = animator.GetComponent<SpineSkeletonAnimationHandleList>();
                initialized = true;
            }

            foreach (var item in animationHandleList.animationHandleList) {
                item.PlayAnimationForState(stateInfo.shortNameHash, layerIndex);
            }
        }
    }
}

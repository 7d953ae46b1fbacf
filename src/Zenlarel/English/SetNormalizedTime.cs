/*
 * Copies the current state's normalized time into an animator float parameter on every update,
 * optionally zeroing it on entry. For looping states the value keeps growing past 1, and its
 * integer part counts completed loops.
 */
using UnityEngine;

namespace Zenlarel.English
{
    public class SetNormalizedTime : StateMachineBehaviour
    {
        [SerializeField]
        bool clear;

        [SerializeField]
        string targetParameter = "normalizedTime";

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (clear) {
                animator.SetFloat(targetParameter, 0);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetFloat(targetParameter, stateInfo.normalizedTime);
        }
    }
}

/*
 * Passes each state entry's short-name hash and layer to the LuaMecanimEventTrigger on the
 * animator's object, which is looked up once and cached when found.
 */
using UnityEngine;

namespace Zenlarel.English
{
    public class MecanimToEventHandle : StateMachineBehaviour
    {
        LuaMecanimEventTrigger trigger;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (trigger == null) {
                trigger = animator.GetComponent<LuaMecanimEventTrigger>();
            }

            if (trigger != null) {
                trigger.OnStateEnter(stateInfo.shortNameHash, layerIndex);
            }
        }
    }
}

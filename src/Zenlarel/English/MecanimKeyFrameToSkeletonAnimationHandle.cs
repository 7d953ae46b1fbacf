/*
 * Takes a state name from a key-frame event and asks every handle in the sibling
 * SpineSkeletonAnimationHandleList to play its animation for that state on layer 0.
 */
using UnityEngine;

namespace Zenlarel.English
{
    public class MecanimKeyFrameToSkeletonAnimationHandle : MonoBehaviour
    {
        SpineSkeletonAnimationHandleList handleList;
        public void OnKeyFrameEvent(string stateName)
        {
            // The lookup is cached, and it is retried on each call while no list is found.
            if (handleList == null) {
                handleList = GetComponent<SpineSkeletonAnimationHandleList>();
            }

            if (handleList != null) {
                foreach (var item in handleList.animationHandleList) {
                    item.PlayAnimationForState(stateName, 0);
                }
            }
        }
    }
}

using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace Zenlarel.English
{
    /// <summary>
    /// Plays the Spine animation mapped to an Animator state on the skeleton, on the track of the
    /// state's layer. States without an entry leave the skeleton as it is.
    /// </summary>
    public class SpineSkeletonAnimationHandle : MonoBehaviour
    {
        [System.Serializable]
        public class StateNameToAnimation
        {
            public string stateName;
            public string animationName;
            public bool loop = true;
        }

        public SkeletonAnimation skeletonAnimation;
        public List<StateNameToAnimation> statesAndAnimations = new List<StateNameToAnimation>();

        public void PlayAnimationForState(string stateShortName, int layerIndex)
        {
            PlayAnimationForState(Animator.StringToHash(stateShortName), layerIndex);
        }

        public void PlayAnimationForState(int shortNameHash, int layerIndex)
        {
            var entry = statesAndAnimations.Find((x) => {
                return Animator.StringToHash(x.stateName) == shortNameHash;
            });

            if (entry != null) {
                skeletonAnimation.AnimationState.SetAnimation(layerIndex, entry.animationName, entry.loop);
            }
        }
    }
}

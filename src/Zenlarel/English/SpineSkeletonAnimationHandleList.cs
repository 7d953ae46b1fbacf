/*
 * Exposes a public list of SpineSkeletonAnimationHandle references as a component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.English
{
    public class SpineSkeletonAnimationHandleList : MonoBehaviour
    {
        public List<SpineSkeletonAnimationHandle> animationHandleList;
    }
}

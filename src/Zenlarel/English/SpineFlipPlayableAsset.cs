/*
 * A Timeline clip asset that builds a SpineFlipPlayableBehaviour and resolves its
 * SkeletonAnimation scene reference through the graph's resolver when the playable is created.
 */
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;

namespace Zenlarel.English
{
    [System.Serializable]
    public class SpineFlipPlayableAsset : PlayableAsset
    {
        public ExposedReference<SkeletonAnimation> skeletonAnimation;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            // The reference is resolved only once, here, and the behaviour keeps the resolved
            // object.
            var behaviour = new SpineFlipPlayableBehaviour()
            {
                skeletonAnimation = skeletonAnimation.Resolve(graph.GetResolver())
            };
            var playable = ScriptPlayable<SpineFlipPlayableBehaviour>.Create(graph, behaviour);

            return playable;
        }
    }
}

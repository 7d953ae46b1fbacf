/*
 * Applies a per-clip Spine time scale, and optionally a mesh sorting layer, while a Timeline clip
 * plays. The behaviour saves the skeleton's current values when the clip starts and restores them
 * when it pauses or ends. For example, a clip with timeScale 2 on a skeleton at 1 plays at double
 * speed and then returns to 1.
 */
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;

namespace Zenlarel.English
{
    [System.Serializable]
    public class SpinePlayableAsset : PlayableAsset
    {
        public ExposedReference<SkeletonAnimation> skeletonAnimation;
        public float timeScale = 1.0f;
        public string sortingLayerName = string.Empty;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new SpinePlayableBehaviour();
            behaviour.skeletonAnimation = skeletonAnimation.Resolve(graph.GetResolver());
            behaviour.timeScale = timeScale;
            behaviour.sortingLayerName = sortingLayerName;
            return ScriptPlayable<SpinePlayableBehaviour>.Create(graph, behaviour);
        }
    }

    public class SpinePlayableBehaviour : PlayableBehaviour
    {
        public SkeletonAnimation skeletonAnimation;
        public float timeScale = 1.0f;
        public string sortingLayerName = string.Empty;

        /// <summary>
        /// These are captured in OnBehaviourPlay, so a pause without a prior play restores the
        /// defaults of 1 and an empty layer name.
        /// </summary>
        float oldTimeScale = 1.0f;
        string oldSortingLayerName = string.Empty;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var state = skeletonAnimation.AnimationState;
            if (state != null) {
                oldTimeScale = state.TimeScale;
                state.TimeScale = timeScale;

                // An empty sortingLayerName leaves the renderer's layer untouched, both when
                // applying and when restoring.
                if (!string.IsNullOrEmpty(sortingLayerName)) {
                    var meshRenderer = skeletonAnimation.gameObject.GetComponent<MeshRenderer>();
                    oldSortingLayerName = meshRenderer.sortingLayerName;
                    meshRenderer.sortingLayerName = sortingLayerName;
                }
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            var state = skeletonAnimation.AnimationState;
            if (state != null) {
                state.TimeScale = oldTimeScale;

                if (!string.IsNullOrEmpty(sortingLayerName)) {
                    var meshRenderer = skeletonAnimation.gameObject.GetComponent<MeshRenderer>();
                    meshRenderer.sortingLayerName = oldSortingLayerName;
                }
            }
        }
    }
}

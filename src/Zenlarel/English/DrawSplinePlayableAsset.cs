/*
 * Timeline clip asset that resolves its exposed DrawSpline reference in the playing graph and
 * hands the result to a new DrawSplinePlayableBehaviour, wrapped as a script playable.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    [System.Serializable]
    public class DrawSplinePlayableAsset : PlayableAsset
    {
        public ExposedReference<DrawSpline> drawSpline;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new DrawSplinePlayableBehaviour();
            behaviour.drawSpline = drawSpline.Resolve(graph.GetResolver());
            return ScriptPlayable<DrawSplinePlayableBehaviour>.Create(graph, behaviour);
        }
    }
}

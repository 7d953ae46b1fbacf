/*
 * Timeline clip asset that carries a MovingDots reference and its comma-separated time list.
 * CreatePlayable resolves the reference in the playing graph and copies both into a new behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    [System.Serializable]
    public class MovingDotsPlayableAsset : PlayableAsset
    {
        public ExposedReference<MovingDots> movingDots;
        public string text;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new MovingDotsPlayableBehaviour();
            behaviour.movingDots = movingDots.Resolve(graph.GetResolver());
            behaviour.text = text;
            return ScriptPlayable<MovingDotsPlayableBehaviour>.Create(graph, behaviour);
        }
    }
}

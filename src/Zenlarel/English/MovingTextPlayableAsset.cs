/*
 * Timeline clip asset for MovingText: it resolves the exposed component in the playing graph and
 * passes it, together with the clip's text, to a new MovingTextPlayableBehaviour wrapped as a
 * script playable.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    [System.Serializable]
    public class MovingTextPlayableAsset : PlayableAsset
    {
        /// <summary>
        /// global:: selects the top-level MovingText class over any same-named symbol inside
        /// Zenlarel.English.
        /// </summary>
        public ExposedReference<global::MovingText> movingText;
        public string text;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new MovingTextPlayableBehaviour();
            behaviour.movingText = movingText.Resolve(graph.GetResolver());
            behaviour.text = text;
            return ScriptPlayable<MovingTextPlayableBehaviour>.Create(graph, behaviour);
        }
    }
}

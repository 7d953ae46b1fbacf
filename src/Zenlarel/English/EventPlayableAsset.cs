/*
 * Forwards a Timeline clip's play and pause to an EventPlayableTrigger under a configurable action
 * name. The asset copies the resolved trigger and name into a new behaviour, which calls the
 * trigger's OnBehaviourPlay and OnBehaviourPause.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    [System.Serializable]
    public class EventPlayableAsset : PlayableAsset
    {
        public ExposedReference<EventPlayableTrigger> playableTrigger;
        public string actionName;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new EventPlayableBehaviour()
            {
                playableTrigger = playableTrigger.Resolve(graph.GetResolver()),
                actionName = actionName,
            };
            return ScriptPlayable<EventPlayableBehaviour>.Create(graph, behaviour);
        }
    }

    public class EventPlayableBehaviour : PlayableBehaviour
    {
        public EventPlayableTrigger playableTrigger;
        public string actionName;
        /// <summary>
        /// This is set on first play and never cleared, so each behaviour instance forwards play
        /// only once even if the clip is resumed. Pauses are forwarded every time.
        /// </summary>
        private bool isTriggered = false;

        public override void OnGraphStart(Playable playable)
        {            
        }

        public override void OnGraphStop(Playable playable)
        {
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            Debug.Log("  EventBehaviour  " );
            if (!isTriggered) {
                isTriggered = true;
                playableTrigger.OnBehaviourPlay(actionName);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            playableTrigger.OnBehaviourPause(actionName);
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
        }
    }
}

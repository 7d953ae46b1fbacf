/*
 * Drives a dialog bubble from a Timeline clip. The asset resolves its exposed references into a
 * new DialogPlayableBehaviour. Each frame, the behaviour obtains the controller's dialog element,
 * sets its avatar and parsed text, and rewrites the highlighted text from the clip's local time.
 * It removes the dialog when the clip pauses or ends.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zenlarel.English
{
    [System.Serializable]
    public class DialogPlayableAsset : PlayableAsset
    {
        public ExposedReference<DialogController> dialogController;
        public ExposedReference<Sprite> avatar;
        public string text;
        public ExposedReference<GameObject> dialog;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var behaviour = new DialogPlayableBehaviour();
            behaviour.dialogController = dialogController.Resolve(graph.GetResolver());
            behaviour.avatar = avatar.Resolve(graph.GetResolver());
            behaviour.text = text;
            behaviour.dialog = dialog.Resolve(graph.GetResolver());
            return ScriptPlayable<DialogPlayableBehaviour>.Create(graph, behaviour);
        }
    }

    public class DialogPlayableBehaviour : PlayableBehaviour
    {
        public DialogController dialogController;
        public Sprite avatar;
        public string text;
        public GameObject dialog;

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            if (dialogController == null) {
                return;
            }
            var defaultDialog = dialogController.dialog;
            if (dialog != null) {
                // A clip-specific dialog object overrides the controller's default while the
                // element is created.
                dialogController.dialog = dialog;
            }
            var dialogElement = dialogController.CreateDialogIfNotExists();
            // The controller's default is restored right after the call, so clips without their
            // own dialog object keep using it.
            dialogController.dialog = defaultDialog;
            dialogElement.Avatar = avatar;
            // Parsing runs every frame and rebuilds the token list from the same text before
            // ProcessFrame reads it.
            dialogElement.Parse(text);
            base.PrepareFrame(playable, info);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (dialogController != null) {
                // This is local clip time, so token times in the text are measured from the clip's
                // start.
                var time = (float)playable.GetTime();
                var dialogElement = dialogController.CreateDialogIfNotExists();
                dialogElement.Text = dialogElement.GenerateText(time);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (dialogController != null) {
                dialogController.RemoveDialog();
            }
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace Zenlarel.English
{/// <summary>
 /// 设置一个文本
 /// </summary>
    public class SetText : StateMachineBehaviour
    {
        /// <summary>
        /// 文本组件
        /// </summary>
        private Text textComponent;
        /// <summary>
        /// 设置的文本
        /// </summary>
        [SerializeField]
        private string text = string.Empty;

        /// <summary>
        /// 状态进入时
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="stateInfo"></param>
        /// <param name="layerIndex"></param>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The Text is looked up on the first entry and kept for later entries; it must be on
            // the Animator's own GameObject.
            if (textComponent == null)//如果文本为空
            {
                textComponent = animator.GetComponent<Text>();//获取文本组件
            }

            // The whole label is replaced on each entry, and the text is empty by default.
            textComponent.text = text;//设置文本
        }

    }

}

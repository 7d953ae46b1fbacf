using UnityEngine;

using UnityEngine.UI;
namespace Zenlarel.English
{
    /// <summary>
    /// 设置一个计数器
    /// </summary>
    public class SetCounter : StateMachineBehaviour
    {
        /// <summary>
        /// 清除标记
        /// </summary>
        [SerializeField]
        private bool clear = false;
        /// <summary>
        /// 目标参数 计数器
        /// </summary>
        [SerializeField]
        private string targetParameter = "counter";

        /// <summary>
        /// 状态进入时
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="stateInfo"></param>
        /// <param name="layerIndex"></param>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // This adds one to the stored value, so 3 becomes 4; a set clear flag overrides this
            // and always writes 0.
            int i = animator.GetInteger(targetParameter) + 1;//计数器加一
            if (clear)
                i = 0;//清零
            // This runs on every entry, so each re-entry into the state counts again.
            animator.SetInteger(targetParameter, i);//设置计数器
        }

    }

}

using System.Collections.Generic;
using UnityEngine;
namespace Zenlarel.English
{/// <summary>
 ///  重置触发器行为
 /// </summary>
    public class ResetTriggers : StateMachineBehaviour
    {
        /// <summary>
        /// 重置标记
        /// </summary>
        [SerializeField]
        private bool resetTriggers = false;
        /// <summary>
        /// 目标参数
        /// </summary>
        public List<string> targetParameters;
        /// <summary>
        /// 状态进入时
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="stateInfo"></param>
        /// <param name="layerIndex"></param>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Every listed trigger is reset each time this state is entered; with the flag off,
            // the list is never read.
            if (resetTriggers)//如果重置标记
                foreach (var item in targetParameters)//遍历每个目标参数
                    animator.ResetTrigger(item);//重置触发器
        }


    }

}

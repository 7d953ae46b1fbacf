/*
 * Ties an Animator state to a video. On entering the state, it finds the VSequencePlayer on the
 * Animator's object and clears finishedPlaying. It then picks a sequence, registers that
 * sequence's key frames and opens its file, starting playback when autoStart is set. The player's
 * FinishedPlaying event later sets finishedPlaying back to true, which the Animator's transitions
 * can test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Video
{
    public class VSequenceStateMachineBehaviour : StateMachineBehaviour
    {
        // 与该状态相关的VSequencePlayer数据
        private VSequencePlayer sequencePlayer;
        public VSequence sequence;

        // 多个视频随机选择播放
        public bool randomize;
        public List<VSequence> sequenceList;
        protected VSequence m_SelectedSequence;
        protected VSequence SelectedSequence
        {
            get
            {
                // Each read of this property makes a new pick. The integer Random.Range excludes
                // its upper bound, so a list of 3 gives index 0, 1 or 2.
                if (randomize)
                {
                    return sequenceList[UnityEngine.Random.Range(0, sequenceList.Count)];
                }
                else
                {
                    return sequence;
                }
            }
        }

        // 【进入状态后】自动开始播放
        [SerializeField]
        private bool autoStart = true;

        // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            if (sequencePlayer == null)
            {
                sequencePlayer = animator.GetComponent<VSequencePlayer>();
            }
            if (sequencePlayer == null)
            {
                throw new Exception("sequencePlayer is not expected to be null");
            }

            animator.SetBool("finishedPlaying", false);

            // The choice is read once into a field, so the key frames and the opened file come
            // from the same sequence.
            m_SelectedSequence = SelectedSequence;

            // 添加该视频相关的关键帧
            sequencePlayer.AddKeyFrames(m_SelectedSequence.filePath, m_SelectedSequence.keyFrames);

            // 指定动画状态对应的视频文件
            sequencePlayer.OpenVideoFromFile(m_SelectedSequence.fileLocation, m_SelectedSequence.filePath, autoStart);
        }
    }
}

/*
 * Plays video clips through two AVPro MediaPlayers. While one player is shown, the next clip opens
 * in the other. When that player reports its first frame, the roles swap and the display switches
 * to it. OpenVideoFromFile is usually called from VSequenceStateMachineBehaviour when an Animator
 * state is entered. Player events become Notify messages, and the end of playback also sets the
 * Animator's finishedPlaying flag. Each frame, Update checks the playing clip's time against that
 * clip's sorted key frames and notifies each key frame once. With double buffering off,
 * mediaPlayerA both loads and plays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using System;


namespace Zenlarel.Video
{
    public class VSequencePlayer : Module
    {
        // 需要播放的视频动画状态
        [Serializable]
        public class StateNameToSequence
        {
            public string stateName;
            public VSequence sequence;
        }

        // 使用Animator播放单个状态
        public bool videoSimulationMode = true;                                                 // 语CM需要
        public List<StateNameToSequence> statesAndSequences = new List<StateNameToSequence>();
        public Animator animator;

        // 双视频播放器播放
        public MediaPlayer mediaPlayerA;
        public MediaPlayer mediaPlayerB;
        public DisplayUGUI mediaDisplay;
        /// <summary>
        /// A negative value means no rate has been set. The getter then reads the player's own
        /// rate, and SwapPlayers does not reapply a rate.
        /// </summary>
        private float m_PlaybackRate = -1f;
        /// <summary>
        /// Applied to each player as it becomes the playing one.
        /// </summary>
        private bool m_Looping;
        public bool m_DoubleBuffering = true;

        // 播放器状态类型
        public enum LoadingStateType
        {
            None,
            Loading,
            Ready
        }

        // 与播放器相关的状态数据
        private LoadingStateType m_LoadingState;
        /// <summary>
        /// Changed only in SwapPlayers, from m_LoadingVideoFile. Both the same-file check and the
        /// key frame lookup use it.
        /// </summary>
        private string m_PlayingVideoFile;
        /// <summary>
        /// The player that opens the next clip. PlayingPlayer is derived from this value and is
        /// never stored.
        /// </summary>
        private MediaPlayer m_LoadingPlayer = null;
        private string m_LoadingVideoFile;

        // 关键帧事件
        public class KeyFrameEvent
        {
            public string name;
            public float time;
            public bool triggered;
        }
        /// <summary>
        /// Maps a video file path to its key frames sorted by time. The triggered flags stay set
        /// until AddKeyFrames rebuilds the list.
        /// </summary>
        private Dictionary<string, List<KeyFrameEvent>> m_KeyFrameEventsMap = new Dictionary<string, List<KeyFrameEvent>>();


        // 状态消息
        public const string kEventOpenVideo = "kEventOpenVideo";
        public const string kEventMetaDataReady = "kEventMetaDataReady";
        public const string kEventReadyToPlay = "kEventReadyToPlay";
        public const string kEventStarted = "kEventStarted";
        public const string kEventFirstFrameReady = "kEventFirstFrameReady";
        public const string kEventFinishedPlaying = "kEventFinishedPlaying";
        public const string kEventKeyFrame = "kEventKeyFrame";


        #region Unity Event Functions

        /// <summary>
        /// With double buffering, B is the first loading player, so the first clip opens in B while
        /// PlayingPlayer reports A until the first swap.
        /// </summary>
        void Awake ()
        {
            // The first video plays with mediaPlayerB, while the second video is loaded with mediaPlayerA
            m_LoadingPlayer = mediaPlayerB;    
        }

        /// <summary>
        /// Subscribes both players so that events from the loading player and the playing player
        /// reach one handler. With double buffering on, this pair is always A and B, whichever way
        /// they have swapped.
        /// </summary>
        void OnEnable ()
        {
            if (m_LoadingPlayer)
                m_LoadingPlayer.Events.AddListener(OnMediaPlayerEvent);
            
            if (PlayingPlayer)
                PlayingPlayer.Events.AddListener(OnMediaPlayerEvent);
        }

        void OnDisable ()
        {
            if (m_LoadingPlayer)
                m_LoadingPlayer.Events.RemoveListener(OnMediaPlayerEvent);
            
            if (PlayingPlayer)
                PlayingPlayer.Events.RemoveListener(OnMediaPlayerEvent);
        }

        void Update ()
        {
            // The playing player's time in seconds, or 0 when it has no control yet.
            float currentTime = GetCurrentTime();
            TriggerKeyFrames(currentTime);
        }
        #endregion

        #region Media Player Wrapper Functions

        public bool IsPlaying()
        {
            if (PlayingPlayer != null && PlayingPlayer.Control != null)
            {
                return PlayingPlayer.Control.IsPlaying();
            }
            return false;
        }

        public void Play()
        {
            PlayingPlayer.Play();
        }

        public void Pause()
        {
            PlayingPlayer.Pause();
        }

        public float GetCurrentTime()
        {
            if (PlayingPlayer != null && PlayingPlayer.Control != null)
            {
                // Converts milliseconds to seconds, for example 2500 ms becomes 2.5.
                return PlayingPlayer.Control.GetCurrentTimeMs() / 1000f;
            }

            return 0;
        }

        public float PlaybackRate
        {
            get
            {
                // No rate has been stored, so the getter reports the live rate of the player.
                if (m_PlaybackRate < 0)
                {
                    return PlayingPlayer.Control.GetPlaybackRate();
                }
                return m_PlaybackRate;
            }
            set
            {
                // The rate is stored even when no player is ready, so SwapPlayers can apply it to
                // the next player that starts playing.
                m_PlaybackRate = value;
                SetPlaybackRate(m_PlaybackRate);
            }
        }
        #endregion

        #region Dynamic Video Switching

        public void OpenVideoFromFile(MediaPlayer.FileLocation location, string path, bool autoPlay = true)
        {
            // Reopening the clip that is already playing only seeks to the start, with no reload.
            // The loading state and the loading file stay as they are.
            if (!string.IsNullOrEmpty(PlayingVideoFile) && PlayingVideoFile.Equals(path))
            {
                PlayingPlayer.Control.Seek(0);
                if (autoPlay)
                {
                    PlayingPlayer.Play();
                }
                return;
            }
            // These values are set before the open call, so the state is already Loading when the
            // player's events arrive.
            m_LoadingState = LoadingStateType.Loading;
            m_LoadingVideoFile = path;

            Notify(kEventOpenVideo);

            // used for xlaunch module.
            if (Application.isEditor && videoSimulationMode)
            {
                // For example, a path of intro.mp4 opens AssetExtras/video/intro.mp4 relative to
                // the project folder, and the location argument is ignored.
                LoadingPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToProjectFolder, "AssetExtras/video/" + path, autoPlay);
            }
            else
            {
                // The prefix and the path are joined with no separator, so the prefix needs its
                // own trailing slash.
                string parentPath = Zenlarel.Modules.SettingManager.Instance.moduleVideoRelativePath;
                LoadingPlayer.OpenVideoFromFile(location, parentPath + path, autoPlay);
            }
        }

        // 设置播放速度
        private void SetPlaybackRate(float playbackRate)
        {
            if (PlayingPlayer != null && PlayingPlayer.Control != null)
            {
                // Records whether the player was playing and pauses it again afterward, so a
                // paused player stays paused after its rate changes.
                bool playing = PlayingPlayer.Control.IsPlaying();
                PlayingPlayer.Control.SetPlaybackRate(playbackRate);
                if (!playing)
                {
                    PlayingPlayer.Control.Pause();
                }
            }
        }

        public LoadingStateType LoadingState
        {
            get
            {
                return m_LoadingState;
            }
        }

        // 是否双缓冲
        public bool DoubleBuffering
        {
            set
            {
                m_DoubleBuffering = value;
                if (m_DoubleBuffering)
                {
                    Debug.Log("double buffering is opened");
                }
                else
                {
                    Debug.Log("double buffering is closed");
                }
            }
            get
            {
                return m_DoubleBuffering;
            }
        }

        // 播放中的播放器
        public MediaPlayer PlayingPlayer
        {
            get
            {
                // Returns whichever player is not loading. For example, when A is loading, B is
                // playing. When double buffering is off, A is returned for both roles.
                if (m_DoubleBuffering && LoadingPlayer == mediaPlayerA)
                {
                    return mediaPlayerB;
                }
                else
                {
                    return mediaPlayerA;
                }
            }
        }

        // 播放中的视频文件
        public string PlayingVideoFile
        {
            get
            {
                return m_PlayingVideoFile;
            }
        }

        // 加载中的播放器
        public MediaPlayer LoadingPlayer
        {
            get
            {
                // With double buffering off, mediaPlayerA both loads and plays.
                return m_DoubleBuffering ? m_LoadingPlayer : mediaPlayerA;
            }
        }

        // 加载中的视频文件
        public string LoadingVideoFile
        {
            get
            {
                return m_LoadingVideoFile;
            }
            set
            {
                m_LoadingVideoFile = value;
            }
        }

        // 交换双播放器
        private void SwapPlayers()
        {
            // The old player is paused only with double buffering on. With it off, one player both
            // loads and plays, and pausing would stop the new clip.
            if (m_DoubleBuffering)
                PlayingPlayer.Control.Pause();
            // Toggles the roles, so the player that just loaded becomes PlayingPlayer.
            if (LoadingPlayer == mediaPlayerA)
            {
                m_LoadingPlayer = mediaPlayerB;
            }
            else
            {
                m_LoadingPlayer = mediaPlayerA;
            }
            m_LoadingState = LoadingStateType.Ready;
            // The playing file changes here and not when the clip opens, so the new clip's key
            // frames start firing only once its first frame is ready.
            m_PlayingVideoFile = m_LoadingVideoFile;

            // Apply the current playback rate
            if (m_PlaybackRate >= 0f)
            {
                SetPlaybackRate(m_PlaybackRate);
            }

            // Apply looping
            PlayingPlayer.Control.SetLooping(m_Looping);

            // The display switches last, after the rate and the looping setting are already on the
            // new player.
            mediaDisplay.CurrentMediaPlayer = PlayingPlayer;
        }

        #endregion

        #region AVProVideo MediaPlayer

        /// <summary>
        /// Both players share this handler and the sender is not checked, so an event from either
        /// player takes the same path.
        /// </summary>
        private void OnMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            switch (eventType)
            {
                case MediaPlayerEvent.EventType.MetaDataReady:
                    // 在视频被打开后，就会触发该事件
                    OnMediaPlayerEvent_MetaDataReady();
                    Notify(kEventMetaDataReady);
                    break;

                case MediaPlayerEvent.EventType.ReadyToPlay:
                    // 在播放被激活后，才会开始准备播放的数据
                    // 在第一帧完成后，才会触发该事件
                    OnMediaPlayerEvent_ReadyToPlay();
                    Notify(kEventReadyToPlay);
                    break;

                case MediaPlayerEvent.EventType.Started:
                    // 只有在playAutomaticall==true时会触发该事件
                    Notify(kEventStarted);
                    break;

                case MediaPlayerEvent.EventType.FirstFrameReady:
                    // 第一帧数据就绪后，就会触发该事件，此时开始进行切换播放器操作
                    SwapPlayers();
                    Notify(kEventFirstFrameReady);
                    break;

                case MediaPlayerEvent.EventType.FinishedPlaying:
                    if (animator != null)
                    {
                        // The Animator controller needs a bool parameter with this name.
                        // VSequenceStateMachineBehaviour resets it to false when a state is
                        // entered.
                        animator.SetBool("finishedPlaying", true);
                    }
                    Notify(kEventFinishedPlaying);
                    break;
            }
        }

        // 播放视频被打开后会立即触发该事件
        private void OnMediaPlayerEvent_MetaDataReady()
        {
        }

        // 播放器就绪后会立即触发该事件
        private void OnMediaPlayerEvent_ReadyToPlay()
        {
            // Marks the state Ready as soon as the loading player can play, which may happen
            // before the swap.
            m_LoadingState = LoadingStateType.Ready;
        }
        #endregion

        #region KeyFrameEvents

        public void AddKeyFrames(string videoFile, List<VSequence.KeyFrame> keyFrames)
        {
            List<KeyFrameEvent> keyFrameEvents = null;
            // An existing list for the file is reused and cleared, so a second call for the same
            // file replaces its key frames and resets every triggered flag.
            if (!m_KeyFrameEventsMap.TryGetValue(videoFile, out keyFrameEvents))
            {
                keyFrameEvents = new List<KeyFrameEvent>();
                m_KeyFrameEventsMap.Add(videoFile, keyFrameEvents);
            }
            keyFrameEvents.Clear();

            foreach (var f in keyFrames)
            {
                var keyFrameEvent = new KeyFrameEvent();
                keyFrameEvent.name = f.name;
                keyFrameEvent.time = f.time;
                keyFrameEvent.triggered = false;
                keyFrameEvents.Add(keyFrameEvent);
            }

            // Sorts by ascending time. List.Sort is not stable, so key frames with equal times can
            // end up in any order.
            keyFrameEvents.Sort(delegate (KeyFrameEvent x, KeyFrameEvent y)
            {
                if (x.time < y.time)
                {
                    return -1;
                }
                if (x.time > y.time)
                {
                    return 1;
                }
                return 0;
            });
        }

        private void TriggerKeyFrames(float currentTime)
        {
            // Nothing fires before the first swap has set a playing file.
            if (!string.IsNullOrEmpty(PlayingVideoFile))
            {
                List<KeyFrameEvent> keyFrameEvents = null;
                if (m_KeyFrameEventsMap.TryGetValue(PlayingVideoFile, out keyFrameEvents))
                {
                    for (var i = 0; i < keyFrameEvents.Count; i++)
                    {
                        var keyFrameEvent = keyFrameEvents[i];
                        // Every key frame at or before the current time fires in the same frame.
                        // For example, with key frames at 1.0 and 2.0 and a first check at 2.3 s,
                        // both fire in order. Seeking back does not clear the flags, so a looping
                        // clip fires each key frame only once until AddKeyFrames runs again.
                        if (keyFrameEvent.time <= currentTime)
                        {
                            // 如果之前没有被触发，则触发该事件
                            if (!keyFrameEvent.triggered)
                            {
                                keyFrameEvent.triggered = true;
                                Notify(kEventKeyFrame, m_PlayingVideoFile, keyFrameEvent.name, keyFrameEvent.time);
                            }
                        }
                    }
                }
            }
        }

        #endregion 
    }
}

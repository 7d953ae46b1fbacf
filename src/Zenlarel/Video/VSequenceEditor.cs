/*
 * Drives an AVPro MediaPlayer through a list of video sequences for scrubbing and playback, and
 * tracks the load state of the open sequence. OpenSequence records the sequence and moves the
 * state to Opening. The player's MetaDataReady event then fills the sequence's Duration, and
 * ReadyToPlay moves the state to Ready, which SetRunningTime requires before it seeks. The event
 * listener is attached only while the component is enabled, and ExecuteInEditMode lets this run in
 * the editor as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RenderHeads.Media.AVProVideo;

namespace Zenlarel.Video
{

    [Serializable]
    [ExecuteInEditMode]
    public class VSequenceEditor : MonoBehaviour
    {

        //=================================
        // ENUM
        //=================================

        public enum StateType
        {
            /// <summary>
            /// State before any OpenSequence call, and the field's default value.
            /// </summary>
            None,
            Opening,
            Ready
        }
        
        [Serializable]
        public class StateNameToSequence
        {
            public string stateName;
            public VSequence sequence;
        }

        //=================================
        // PUBLIC
        //=================================
        
        public MediaPlayer mediaPlayer;

        public StateType State
        {
            get { return state; }
        }
        public VSequence CurrentSequence
        {
            get { return currentSequence; }
            private set { currentSequence = value; }
        }

        //=================================
        // PRIVATE
        //=================================

        private StateType state;
        private VSequence currentSequence;
        public bool videoSimulationMode = true;
        public List<VSequence> sequences = new List<VSequence>();
        private void OnEnable()
        {
            // mediaPlayer must be assigned before the component is enabled; removing the listener
            // in OnDisable stops a disabled component from receiving events.
            mediaPlayer.Events.AddListener(OnMediaPlayerEvent);
        }

        private void OnDisable()
        {
            mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
        }

        public void GetSequences(ref List<VSequence> sequences)
        {
            // Points the caller's variable at this component's own list, not a copy, so changes
            // made through it change sequences.
            sequences = this.sequences;
        }

        public void OpenSequence(VSequence sequence)
        {
            currentSequence = sequence;
            state = StateType.Opening;
            // In the editor with simulation on, the path is resolved under AssetExtras/video/
            // relative to the project folder, ignoring the sequence's own file location.
            if (Application.isEditor && videoSimulationMode)
            {
                mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToProjectFolder,
                    "AssetExtras/video/" + sequence.filePath); ;
            }
            else
            {
                mediaPlayer.OpenVideoFromFile(sequence.fileLocation, sequence.filePath);
            }

        }

        public void SetRunningTime(float newRunningTime)
        {
            // Calls made before ReadyToPlay are ignored. Time is given in seconds and the player
            // seeks in milliseconds, so 2.5 becomes 2500.
            if (state == StateType.Ready)
            {
                currentSequence.RunningTime = newRunningTime;
                mediaPlayer.Control.Pause();
                mediaPlayer.Control.Seek(newRunningTime * 1000);
            }
        }

        public bool IsPlaying()
        {
            return mediaPlayer != null && mediaPlayer.Control != null && mediaPlayer.Control.IsPlaying();
        }

        public void Play()
        {
            mediaPlayer.Play();
        }

        public void Pause()
        {
            mediaPlayer.Pause();
        }

        public float GetCurrentTime()
        {
            // Converts milliseconds to seconds; for example, 1500 ms gives 1.5.
            return mediaPlayer.Control.GetCurrentTimeMs() / 1000;
        }

        //=================================
        // PRIVATE
        //=================================

        private void OnMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType,
            ErrorCode errorCode)
        {
            // Event types other than these two are ignored.
            switch (eventType)
            {
                case MediaPlayerEvent.EventType.MetaDataReady:
                    OnMediaPlayerEvent_MetaDataReady();
                    break;
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    OnMediaPlayerEvent_ReadyToPlay();
                    break;
            }
        }

        private void OnMediaPlayerEvent_MetaDataReady()
        {
            if (currentSequence != null)
            {
                // Stored in seconds; metadata that arrives with no current sequence is dropped.
                currentSequence.Duration = mediaPlayer.Info.GetDurationMs() / 1000;
            }
        }

        private void OnMediaPlayerEvent_ReadyToPlay()
        {
            state = StateType.Ready;
        }
    }
}

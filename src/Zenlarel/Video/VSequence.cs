/*
 * Stores a video sequence as a Unity asset: where the media file lives, named time markers, a
 * duration and a current playback position. The setters clamp duration and position, and Play and
 * Pause only flip the flag read through IsPlaying.
 */
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Video
{
    public class VSequence : ScriptableObject
    {
        [System.Serializable]
        public class KeyFrame
        {
            public string name;
            public float time;
        }

        [Tooltip("The file location")]
        public MediaPlayer.FileLocation fileLocation;
        [Tooltip("The file path, depending on the file Location")]
        public string filePath;
        public List<KeyFrame> keyFrames = new List<KeyFrame>();

        [SerializeField]
        private float duration = 10f;

        [SerializeField]
        private float runningTime = 0f;

        public float Duration
        {
            set
            {
                duration = value;

                // Zero or negative input becomes 0.1, so -5 stores 0.1; values set directly on the
                // serialized field skip this.
                if (duration <= 0)
                {
                    duration = 0.1f;
                }
            }
            get { return duration; }
        }

        private bool playing;
        public bool IsPlaying
        {
            get { return playing; }
        }

        public float RunningTime
        {
            get { return runningTime; }
            set
            {
                runningTime = value;

                if (runningTime <= 0)
                {
                    runningTime = 0;
                }
                // The position is clamped against the current duration only: with duration 10,
                // setting 12 stores 10.
                if (runningTime > duration)
                {
                    runningTime = duration;
                }
            }
        }

        MediaPlayer mediaPlayer;

        public void Play()
        {
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }
    }
}

// Stand-in for AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo): opens a real file and reads
// its duration from the MP4 header (the mvhd box of moov); nothing is decoded or shown. The playback
// time runs on the frame loop at the playback rate, and Update raises the events as the player
// reaches each stage: MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, or Error
// for a missing or unreadable file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// OpenVideoFromFile clears the stage flags and reads the duration at once, keeping -1 when the
    /// file cannot be read or has no usable movie header, and it returns true either way. The first
    /// Update after that either raises Error or marks the player ready, raises MetaDataReady and
    /// ReadyToPlay, and starts playback if autoplay is set; a Play called before then only keeps
    /// autoplay on while an open is pending. Later frames add deltaTime times the rate to the time,
    /// wrapping by modulo when looping, or else stopping at the duration with FinishedPlaying.
    /// Started and FirstFrameReady are raised once per open, in the first frame they apply.
    /// Listeners are called from a copy of the list, so a listener may add or remove listeners
    /// during a call.
    /// </summary>
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsPaused();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        void Pause();
        float GetPlaybackRate();
        void SetPlaybackRate(float rate);
        void SetLooping(bool looping);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayerEvent
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Error }

        readonly List<Action<MediaPlayer, EventType, ErrorCode>> m_Listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { m_Listeners.Add(call); }

        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> call) { m_Listeners.Remove(call); }

        public void Invoke(MediaPlayer player, EventType type, ErrorCode error)
        {
            foreach (var call in m_Listeners.ToArray()) call(player, type, error);
        }
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToPeristentDataFolder }

        public class OptionsAndroid
        {
            public string path;
        }

        public string m_VideoPath;
        public bool m_Loop;
        public OptionsAndroid PlatformOptionsAndroid = new OptionsAndroid();

        readonly MediaPlayerEvent m_Events = new MediaPlayerEvent();
        bool m_Opening, m_Ready, m_AutoPlay, m_Playing, m_Paused, m_Started, m_FirstFrame;
        float m_DurationMs, m_TimeMs, m_Rate = 1f;

        public MediaPlayerEvent Events { get { return m_Events; } }
        public IMediaControl Control { get { return this; } }
        public IMediaInfo Info { get { return this; } }

        /// <summary>Reads the header now; the events follow from the next frames.</summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoPath = path;
            m_Opening = true;
            m_Ready = m_Playing = m_Paused = m_Started = m_FirstFrame = false;
            m_AutoPlay = autoPlay;
            m_TimeMs = 0;
            m_DurationMs = ReadDurationMs(Resolve(location, path));
            return true;
        }

        public void Play()
        {
            if (!m_Ready)
            {
                m_AutoPlay = m_Opening;
                return;
            }
            if (m_TimeMs >= m_DurationMs) m_TimeMs = 0;
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!m_Playing) return;
            m_Playing = false;
            m_Paused = true;
        }

        public bool IsPlaying() { return m_Playing; }
        public bool IsPaused() { return m_Paused; }
        public float GetCurrentTimeMs() { return m_TimeMs; }
        public void Seek(float timeMs) { m_TimeMs = Mathf.Clamp(timeMs, 0, GetDurationMs()); }
        public float GetPlaybackRate() { return m_Rate; }
        public void SetPlaybackRate(float rate) { m_Rate = rate; }
        public void SetLooping(bool looping) { m_Loop = looping; }
        public float GetDurationMs() { return m_Ready ? m_DurationMs : 0; }

        void Update()
        {
            if (m_Opening)
            {
                m_Opening = false;
                if (m_DurationMs < 0)
                {
                    Debug.LogError("[AVProVideo] Loading failed, file not found or not an MP4 file: " + m_VideoPath);
                    m_Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                m_Ready = true;
                m_Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                m_Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (m_AutoPlay) Play();
            }
            else if (m_Playing)
            {
                m_TimeMs += Time.deltaTime * 1000f * m_Rate;
                if (m_TimeMs >= m_DurationMs && m_Loop && m_DurationMs > 0) m_TimeMs %= m_DurationMs;
                else if (m_TimeMs >= m_DurationMs)
                {
                    m_TimeMs = m_DurationMs;
                    m_Playing = false;
                    m_Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
                }
            }
            if (m_Playing && !m_Started)
            {
                m_Started = true;
                m_Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            }
            if (m_Ready && !m_FirstFrame)
            {
                m_FirstFrame = true;
                m_Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            }
        }

        static string Resolve(FileLocation location, string path)
        {
            switch (location)
            {
                case FileLocation.RelativeToProjectFolder: return Path.Combine(Application.dataPath, "..", path);
                case FileLocation.RelativeToStreamingAssetsFolder: return Path.Combine(Application.streamingAssetsPath, path);
                case FileLocation.RelativeToPeristentDataFolder: return Path.Combine(Application.persistentDataPath, path);
                default: return path;
            }
        }

        /// <summary>The duration in ms from moov/mvhd (timescale, duration), or -1.</summary>
        static float ReadDurationMs(string file)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(file)))
                    return FindMovieHeader(reader, reader.BaseStream.Length);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return -1;
            }
        }

        static float FindMovieHeader(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 8 <= end)
            {
                long start = reader.BaseStream.Position;
                long size = ReadNumber(reader, 4);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1) size = ReadNumber(reader, 8);
                else if (size == 0) size = end - start;
                if (size < 8 || start + size > end) return -1;
                if (type == "moov") return FindMovieHeader(reader, start + size);
                if (type == "mvhd")
                {
                    int version = reader.ReadByte();
                    reader.ReadBytes(version == 1 ? 19 : 11);
                    long timescale = ReadNumber(reader, 4);
                    long duration = ReadNumber(reader, version == 1 ? 8 : 4);
                    return timescale > 0 ? duration * 1000f / timescale : -1;
                }
                reader.BaseStream.Position = start + size;
            }
            return -1;
        }

        static long ReadNumber(BinaryReader reader, int bytes)
        {
            long value = 0;
            for (int i = 0; i < bytes; i++) value = value << 8 | reader.ReadByte();
            return value;
        }
    }
}

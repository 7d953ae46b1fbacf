// Stand-in for the Spine runtime's AnimationState and TrackEntry (namespace Spine): one animation
// per track; Update advances the tracks' times and raises Event for each keyed event passed and
// Complete each time an animation reaches its end. No mixing; no pose is applied.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// Tracks live in a list indexed by track number, with null in unused places. Update moves each
    /// entry's time from `from` to `to`; for a looping entry it visits every cycle in between,
    /// raising Event for event times in [from, to) and Complete at each cycle end in (from, to],
    /// and it raises nothing more for an entry once a listener has replaced it.
    /// </summary>
    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }

        public SkeletonData SkeletonData { get; private set; }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        readonly List<TrackEntry> m_Tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data; }

        public AnimationStateData Data { get; private set; }
        public float TimeScale { get; set; } = 1;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            while (m_Tracks.Count <= trackIndex) m_Tracks.Add(null);
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            m_Tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) { return trackIndex < m_Tracks.Count ? m_Tracks[trackIndex] : null; }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < m_Tracks.Count) m_Tracks[trackIndex] = null;
        }

        public void ClearTracks() { m_Tracks.Clear(); }

        /// <summary>
        /// Advances each track by delta seconds times both time scales. A listener may set or clear
        /// tracks; the replaced entry then raises nothing more.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < m_Tracks.Count; i++)
            {
                TrackEntry entry = m_Tracks[i];
                if (entry == null) continue;
                float from = entry.TrackTime, to = from + delta * TimeScale * entry.TimeScale;
                entry.TrackTime = to;
                if (to <= from) continue;
                float duration = entry.Animation.Duration;
                int last = entry.Loop && duration > 0 ? (int)Math.Floor(to / duration) : 0;
                for (int cycle = entry.Loop && duration > 0 ? (int)Math.Floor(from / duration) : 0; cycle <= last; cycle++)
                {
                    float start = cycle * duration;
                    foreach (Event e in entry.Animation.Events)
                    {
                        float t = start + e.Time;
                        if (t >= from && t < to && Current(i, entry)) Event?.Invoke(entry, e);
                    }
                    float end = start + duration;
                    if (from < end && end <= to && Current(i, entry)) Complete?.Invoke(entry);
                }
            }
        }

        bool Current(int trackIndex, TrackEntry entry) { return trackIndex < m_Tracks.Count && m_Tracks[trackIndex] == entry; }
    }
}

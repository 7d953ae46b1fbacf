// Stand-in for the Unity engine's Timeline (UnityEngine.Timeline) with AnimationCurve and
// AnimationClip: a TimelineAsset of tracks of clips, built in code (no timeline files); its
// CreatePlayable puts each clip's playable into the graph for the clip's [start, end) window, at the
// clip's local time. TimelineClip computes its members as Unity documents them.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public sealed class AnimationClip : Object { }

    /// <summary>A curve between two keys with flat tangents (what EaseInOut makes).</summary>
    public sealed class AnimationCurve
    {
        float m_Time0, m_Value0, m_Time1, m_Value1;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { m_Time0 = timeStart, m_Value0 = valueStart, m_Time1 = timeEnd, m_Value1 = valueEnd, length = 2 };
        }

        /// <summary>The number of keys: none in a new curve.</summary>
        public int length { get; private set; }

        public float Evaluate(float time)
        {
            float s = m_Time1 == m_Time0 ? 1f : Mathf.Clamp01((time - m_Time0) / (m_Time1 - m_Time0));
            return m_Value0 + (m_Value1 - m_Value0) * s * s * (3f - 2f * s);
        }
    }
}

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = ~None }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public class TimelineClip
    {
        public enum ClipExtrapolation { None, Hold, Loop, PingPong, Continue }

        public enum BlendCurveMode { Auto, Manual }

        public static readonly ClipCaps kDefaultClipCaps = ClipCaps.Blending;
        public static readonly float kDefaultClipDurationInSeconds = 5;
        public static readonly double kTimeScaleMin = 1.0 / 1000;
        public static readonly double kTimeScaleMax = 1000;

        double m_Start, m_Duration, m_ClipIn, m_TimeScale = 1, m_EaseIn, m_EaseOut, m_BlendIn = -1, m_BlendOut = -1;
        internal ClipExtrapolation m_PreExtrapolationMode, m_PostExtrapolationMode;
        internal double m_PreExtrapolationTime, m_PostExtrapolationTime;

        public double start { get { return m_Start; } set { m_Start = Math.Max(value, 0); } }
        public double duration { get { return m_Duration; } set { m_Duration = Math.Max(value, double.Epsilon); } }
        public double end { get { return m_Start + m_Duration; } }
        public double clipIn { get { return Has(ClipCaps.ClipIn) ? m_ClipIn : 0; } set { m_ClipIn = Math.Max(value, 0); } }
        public double timeScale
        {
            get { return Has(ClipCaps.SpeedMultiplier) ? Math.Max(kTimeScaleMin, Math.Min(m_TimeScale, kTimeScaleMax)) : 1; }
            set { m_TimeScale = Has(ClipCaps.SpeedMultiplier) ? Math.Max(kTimeScaleMin, Math.Min(value, kTimeScaleMax)) : 1; }
        }
        public string displayName { get; set; }
        public Object asset { get; set; }
        public TrackAsset parentTrack { get; set; }
        public AnimationClip curves { get; internal set; }
        /// <summary>
        /// Always null here. In Unity, this returns the clip held by an AnimationPlayableAsset.
        /// </summary>
        public AnimationClip animationClip { get { return null; } }
        public bool recordable { get; internal set; }
        public List<string> exposedParameters { get; } = new List<string>();
        public AnimationCurve mixInCurve { get; set; } = AnimationCurve.EaseInOut(0, 0, 1, 1);
        public AnimationCurve mixOutCurve { get; set; } = AnimationCurve.EaseInOut(0, 1, 1, 0);
        public BlendCurveMode blendInCurveMode { get; set; }
        public BlendCurveMode blendOutCurveMode { get; set; }

        /// <summary>Of the asset if it says (ITimelineClipAsset), else the default.</summary>
        public ClipCaps clipCaps { get { return asset is ITimelineClipAsset a ? a.clipCaps : kDefaultClipCaps; } }

        bool Has(ClipCaps caps) { return (clipCaps & caps) != 0; }

        public double clipAssetDuration { get { return asset is IPlayableAsset a ? a.duration : double.MaxValue; } }

        /// <summary>Ease durations stay within 0 and 49% of the clip.</summary>
        public double easeInDuration { get { return Math.Min(Math.Max(m_EaseIn, 0), duration * 0.49); } set { m_EaseIn = Math.Max(0, Math.Min(value, duration * 0.49)); } }
        public double easeOutDuration { get { return Math.Min(Math.Max(m_EaseOut, 0), duration * 0.49); } set { m_EaseOut = Math.Max(0, Math.Min(value, duration * 0.49)); } }
        public double eastOutTime { get { return duration - easeOutDuration + m_Start; } }

        /// <summary>Set by an overlapping clip; negative (none) reads as 0.</summary>
        public double blendInDuration { get { return m_BlendIn < 0 ? 0 : m_BlendIn; } set { m_BlendIn = value; } }
        public double blendOutDuration { get { return m_BlendOut < 0 ? 0 : m_BlendOut; } set { m_BlendOut = value; } }
        public bool hasBlendIn { get { return Has(ClipCaps.Blending) && m_BlendIn > 0; } }
        public bool hasBlendOut { get { return Has(ClipCaps.Blending) && m_BlendOut > 0; } }

        public double mixInDuration { get { return hasBlendIn ? blendInDuration : easeInDuration; } }
        public float mixInPercentage { get { return (float)(mixInDuration / duration); } }
        public double mixOutDuration { get { return hasBlendOut ? blendOutDuration : easeOutDuration; } }
        public double mixOutTime { get { return duration - mixOutDuration + m_Start; } }
        public float mixOutPercentage { get { return (float)(mixOutDuration / duration); } }

        public ClipExtrapolation preExtrapolationMode { get { return Has(ClipCaps.Extrapolation) ? m_PreExtrapolationMode : ClipExtrapolation.None; } }
        public ClipExtrapolation postExtrapolationMode { get { return Has(ClipCaps.Extrapolation) ? m_PostExtrapolationMode : ClipExtrapolation.None; } }
        public bool hasPreExtrapolation { get { return preExtrapolationMode != ClipExtrapolation.None && m_PreExtrapolationTime > 0; } }
        public bool hasPostExtrapolation { get { return postExtrapolationMode != ClipExtrapolation.None && m_PostExtrapolationTime > 0; } }
        public double extrapolatedStart { get { return preExtrapolationMode != ClipExtrapolation.None ? m_Start - m_PreExtrapolationTime : m_Start; } }
        public double extrapolatedDuration
        {
            get
            {
                double length = m_Duration;
                if (postExtrapolationMode != ClipExtrapolation.None) length += m_PostExtrapolationTime;
                if (preExtrapolationMode != ClipExtrapolation.None) length += m_PreExtrapolationTime;
                return length;
            }
        }

        /// <summary>The weight at a timeline time while the clip mixes in: 0 to 1 along mixInCurve.</summary>
        public float EvaluateMixIn(double time)
        {
            if (!Has(ClipCaps.Blending) || mixInDuration <= Mathf.Epsilon) return 1f;
            return Mathf.Clamp01(mixInCurve.Evaluate((float)(time - m_Start) / (float)mixInDuration));
        }

        /// <summary>The weight at a timeline time while the clip mixes out: 1 to 0 along mixOutCurve.</summary>
        public float EvaluateMixOut(double time)
        {
            if (!Has(ClipCaps.Blending) || mixOutDuration <= Mathf.Epsilon) return 1f;
            return Mathf.Clamp01(mixOutCurve.Evaluate((float)(time - mixOutTime) / (float)mixOutDuration));
        }

        /// <summary>
        /// Timeline time to the clip's own time, (time - start) * timeScale + clipIn; negative times
        /// stay. Clips here have no extrapolation (an editor setting).
        /// </summary>
        public double ToLocalTime(double time) { return time < 0 ? time : ToLocalTimeUnbound(time); }

        public double ToLocalTimeUnbound(double time) { return (time - m_Start) * timeScale + clipIn; }

        public bool IsExtrapolatedTime(double sequenceTime) { return IsPreExtrapolatedTime(sequenceTime) || IsPostExtrapolatedTime(sequenceTime); }

        public bool IsPreExtrapolatedTime(double sequenceTime)
        {
            return preExtrapolationMode != ClipExtrapolation.None && sequenceTime < m_Start && sequenceTime >= m_Start - m_PreExtrapolationTime;
        }

        public bool IsPostExtrapolatedTime(double sequenceTime)
        {
            return postExtrapolationMode != ClipExtrapolation.None && sequenceTime > end && sequenceTime - end < m_PostExtrapolationTime;
        }

        public override string ToString() { return displayName; }
    }

    public class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() { return m_Clips.ToArray(); }

        /// <summary>
        /// A clip of a new T placed after the track's clips, lasting the asset's duration (5 s if
        /// that is infinite) and named after the asset type.
        /// </summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var asset = new T();
            double start = 0;
            foreach (TimelineClip c in m_Clips) start = Math.Max(start, c.end);
            double d = asset.duration;
            var clip = new TimelineClip { asset = asset, parentTrack = this, start = start, displayName = typeof(T).Name };
            clip.duration = double.IsInfinity(d) || d <= 0 ? TimelineClip.kDefaultClipDurationInSeconds : d;
            m_Clips.Add(clip);
            return clip;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            foreach (TimelineClip clip in m_Clips)
            {
                TimelineClip c = clip;
                Playable p = ((PlayableAsset)c.asset).CreatePlayable(graph, owner);
                p.SetDuration(c.duration);
                PlayableGraph.SetWindow(p, t => t >= c.start && t < c.end ? c.ToLocalTime(t) : (double?)null);
            }
            return new Playable();
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks.ToArray(); }

        /// <summary>
        /// The parent argument is ignored here, so every track sits at the top level of the
        /// timeline. In Unity, a parent group track nests the new track under it.
        /// </summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = new T { name = name };
            m_Tracks.Add(track);
            return track;
        }

        /// <summary>Puts the playables of every track's clips into the graph.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            foreach (TrackAsset track in m_Tracks) track.CreatePlayable(graph, owner);
            return new Playable();
        }
    }
}

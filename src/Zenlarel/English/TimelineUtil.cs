/*
 * Finds a Timeline clip by display name, searching the clips of each output track of the given
 * asset in turn.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Zenlarel.English 
{
    public class TimelineUtil
    {
        public static TimelineClip GetClip(TimelineAsset timelineAsset, string clipDisplayName)
        {
            var outputTracks = timelineAsset.GetOutputTracks();

            foreach (var track in outputTracks)
            {
                var clips = track.GetClips();
                foreach (var clip in clips)
                {
                    // The first exact, case-sensitive match is returned. When nothing matches the
                    // result is null, so callers must check it.
                    if (clip.displayName.Equals(clipDisplayName))
                    {
                        return clip;
                    }
                }
            }

            return null;
        }
    }
}

// Stand-in for the Unity engine's Timeline (UnityEngine.Timeline): a timeline asset; nothing is
// played.
namespace UnityEngine.Timeline
{
    public class TimelineAsset : Object { }
}

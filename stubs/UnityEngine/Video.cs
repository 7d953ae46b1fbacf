// Stand-in for the Unity engine's VideoClip (UnityEngine.Video): a video asset by name; nothing is
// decoded.
namespace UnityEngine.Video
{
    public class VideoClip : Object { }
}

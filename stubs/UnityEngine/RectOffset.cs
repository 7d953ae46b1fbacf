// Stand-in for the Unity engine's RectOffset: the four edge offsets of a GUI rectangle.
namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

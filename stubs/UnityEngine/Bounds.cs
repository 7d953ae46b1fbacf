// Stand-in for the Unity engine's Bounds: an axis-aligned box by its center and half size.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
    }
}

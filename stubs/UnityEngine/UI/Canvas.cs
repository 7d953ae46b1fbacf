// Stand-in for the Unity engine's Canvas: the root of UI objects, with its pixels per world unit;
// nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
}

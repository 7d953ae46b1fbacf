// Stand-in for the Unity engine's RectTransform: a Transform with a size; added to a new object it
// takes the place of the object's Transform, as in Unity.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }
}

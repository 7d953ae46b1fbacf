// Stand-in for the Unity engine's RectTransform: the Transform of a UI object (new GameObject(name,
// typeof(RectTransform)) or AddComponent puts it in place of the Transform). No layout is run: the
// anchored position is the local position.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}

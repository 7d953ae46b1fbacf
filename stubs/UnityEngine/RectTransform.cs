// Stand-in for the Unity engine's RectTransform: a Transform of a UI object; no layout is done.
namespace UnityEngine
{
    public class RectTransform : Transform { }
}

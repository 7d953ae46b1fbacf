// Stand-in for the Unity engine's UI text (UnityEngine.UI.Text): holds the text and colour;
// nothing is drawn.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = string.Empty;
    }
}

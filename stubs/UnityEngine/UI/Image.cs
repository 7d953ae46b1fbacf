// Stand-in for the Unity engine's UI image (UnityEngine.UI.Image): holds its colour and sprite;
// nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}

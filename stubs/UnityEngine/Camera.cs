// Stand-in for the Unity engine's Camera: nothing is drawn; Render clears the target texture to
// the background colour.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public void Render()
        {
            if (targetTexture != null) System.Array.Fill(targetTexture.m_Pixels, backgroundColor);
        }
    }
}

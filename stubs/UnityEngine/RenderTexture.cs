// Stand-in for the Unity engine's RenderTexture: pixels in memory that Camera.Render fills and
// Texture2D.ReadPixels reads from the active one.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        internal readonly Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public static RenderTexture active { get; set; }
    }
}

// Stand-in for the Unity engine's Texture2D, Sprite and SpriteRenderer: a texture is an array of
// pixels in memory; nothing is drawn.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        /// <summary>(0, 0) is the bottom-left pixel.</summary>
        public void SetPixel(int x, int y, Color color) { m_Pixels[y * width + x] = color; }

        public Color GetPixel(int x, int y) { return m_Pixels[y * width + x]; }

        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Renderer : Component { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

// Stand-in for the Unity engine's Texture2D, Sprite and SpriteRenderer: a texture is an array of
// pixels in memory, decoded from PNG or JPG with StbImageSharp; nothing is drawn.
using System;
using StbImageSharp;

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

        /// <summary>A new texture of a PNG or JPG image; null when the bytes are not one.</summary>
        internal static Texture2D Decode(byte[] bytes, string name)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            var tex = new Texture2D(image.Width, image.Height) { name = name };
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    // Image rows run top down; (0, 0) is the bottom-left pixel, as in Unity.
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    tex.SetPixel(x, y, new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            }
            return tex;
        }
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

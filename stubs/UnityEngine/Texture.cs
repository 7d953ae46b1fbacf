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

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors) { colors.CopyTo(m_Pixels, 0); }

        /// <summary>New size and format; the pixels are cleared.</summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            m_Pixels = new Color[width * height];
            return true;
        }

        /// <summary>Copies source from the active render texture to (destX, destY); nothing outside it.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height)
                        m_Pixels[dy * width + dx] = from.m_Pixels[sy * from.width + sx];
                }
        }

        /// <summary>A PNG of the pixels (RGB for RGB24, else RGBA), written with StbImageWriteSharp.</summary>
        public byte[] EncodeToPNG()
        {
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            var data = new byte[width * height * n];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * n;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    if (n == 4) data[i + 3] = c.a;
                }
            var stream = new System.IO.MemoryStream();
            var components = n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, components, stream);
            return stream.ToArray();
        }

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

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

// Stand-in for TextureScale, a published Unity helper script: resizes a texture in place with
// bilinear filtering.
using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resizes tex to newWidth x newHeight, each pixel blended from the four nearest source pixels;
    /// mipChain goes to Texture2D.Resize. The caller calls Apply.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight, bool mipChain)
    {
        Color[] source = tex.GetPixels();
        int width = tex.width, height = tex.height;
        var pixels = new Color[newWidth * newHeight];
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            int y0 = (int)(y * ratioY), y1 = System.Math.Min(y0 + 1, height - 1);
            float ty = y * ratioY - y0;
            for (int x = 0; x < newWidth; x++)
            {
                int x0 = (int)(x * ratioX), x1 = System.Math.Min(x0 + 1, width - 1);
                float tx = x * ratioX - x0;
                Color bottom = Lerp(source[y0 * width + x0], source[y0 * width + x1], tx);
                Color top = Lerp(source[y1 * width + x0], source[y1 * width + x1], tx);
                pixels[y * newWidth + x] = Lerp(bottom, top, ty);
            }
        }
        tex.Resize(newWidth, newHeight, tex.format, mipChain);
        tex.SetPixels(pixels);
    }

    static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}

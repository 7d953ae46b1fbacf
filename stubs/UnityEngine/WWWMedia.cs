// Stand-in for the Unity engine's WWW.texture and WWW.GetAudioClip: the downloaded bytes decoded
// as a PNG or JPG image (StbImageSharp) or as a WAV file; null when they are not one.
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public static class WWWMedia
    {
        extension(WWW www)
        {
            /// <summary>A new texture of the image; (0, 0) is the bottom-left pixel as in Unity.</summary>
            public Texture2D texture
            {
                get
                {
                    ImageResult image;
                    try
                    {
                        image = ImageResult.FromMemory(www.bytes, ColorComponents.RedGreenBlueAlpha);
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                    var tex = new Texture2D(image.Width, image.Height) { name = Path.GetFileNameWithoutExtension(www.url) };
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                            tex.SetPixel(x, y, new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                        }
                    }
                    return tex;
                }
            }

            public AudioClip GetAudioClip()
            {
                return AudioClip.FromWav(www.bytes, Path.GetFileNameWithoutExtension(www.url));
            }
        }
    }
}

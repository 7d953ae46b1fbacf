// Stand-in for the Spine runtime's attachments and atlas types (namespace Spine): region and mesh
// attachments with their geometry and texture coordinates, atlas pages and regions.
using System;

namespace Spine
{
    public enum TextureWrap { MirroredRepeat, ClampToEdge, Repeat }

    public class AtlasPage
    {
        public string name;
        public int width, height;
        public TextureWrap uWrap, vWrap;
        public object rendererObject;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
        public int width, height, originalWidth, originalHeight;
        public bool rotate;
    }

    public abstract class Attachment
    {
        protected Attachment(string name) { Name = name; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A textured rectangle on a bone. Offset holds its corners in bone space and UVs their
    /// texture coordinates, as x, y pairs in the order bottom-left, upper-left, upper-right,
    /// bottom-right.
    /// </summary>
    public class RegionAttachment : Attachment
    {
        public RegionAttachment(string name) : base(name) { }

        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float Width { get; set; }
        public float Height { get; set; }
        public string Path { get; set; }
        public object RendererObject { get; set; }
        public float RegionOffsetX { get; set; }
        public float RegionOffsetY { get; set; }
        public float RegionWidth { get; set; }
        public float RegionHeight { get; set; }
        public float RegionOriginalWidth { get; set; }
        public float RegionOriginalHeight { get; set; }
        public float[] Offset { get; } = new float[8];
        public float[] UVs { get; } = new float[8];

        /// <summary>
        /// The corners of the image's packed part: the original image is Width x Height centred on
        /// (X, Y), scaled and rotated by degrees.
        /// </summary>
        public void UpdateOffset()
        {
            float sx = Width / RegionOriginalWidth * ScaleX, sy = Height / RegionOriginalHeight * ScaleY;
            float x1 = -Width / 2 * ScaleX + RegionOffsetX * sx, y1 = -Height / 2 * ScaleY + RegionOffsetY * sy;
            float x2 = x1 + RegionWidth * sx, y2 = y1 + RegionHeight * sy;
            double radians = Rotation * Math.PI / 180;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            float[] corners = { x1, y1, x1, y2, x2, y2, x2, y1 };
            for (int i = 0; i < 8; i += 2)
            {
                Offset[i] = corners[i] * cos - corners[i + 1] * sin + X;
                Offset[i + 1] = corners[i] * sin + corners[i + 1] * cos + Y;
            }
        }

        /// <summary>
        /// (u, v) is the region's upper-left corner in the texture, (u2, v2) its lower-right; a
        /// rotated region is stored turned a quarter clockwise.
        /// </summary>
        public void SetUVs(float u, float v, float u2, float v2, bool rotate)
        {
            float[] uvs = rotate ? new[] { u, v, u2, v, u2, v2, u, v2 } : new[] { u, v2, u, v, u2, v, u2, v2 };
            Array.Copy(uvs, UVs, 8);
        }
    }

    /// <summary>A textured mesh; RegionUVs are 0..1 within the region, UVs within the texture.</summary>
    public class MeshAttachment : Attachment
    {
        public MeshAttachment(string name) : base(name) { }

        public string Path { get; set; }
        public object RendererObject { get; set; }
        public int[] Bones { get; set; }
        public int[] Edges { get; set; }
        public int[] Triangles { get; set; }
        public float[] Vertices { get; set; }
        public int WorldVerticesLength { get; set; }
        public int HullLength { get; set; }
        public bool RegionRotate { get; set; }
        public float RegionU { get; set; }
        public float RegionV { get; set; }
        public float RegionU2 { get; set; }
        public float RegionV2 { get; set; }
        public float[] RegionUVs { get; set; }
        public float[] UVs { get; private set; }

        public void UpdateUVs()
        {
            float width = RegionU2 - RegionU, height = RegionV2 - RegionV;
            UVs = new float[RegionUVs.Length];
            for (int i = 0; i < RegionUVs.Length; i += 2)
            {
                float ru = RegionUVs[i], rv = RegionUVs[i + 1];
                UVs[i] = RegionU + (RegionRotate ? rv : ru) * width;
                UVs[i + 1] = RegionV + (RegionRotate ? 1 - ru : rv) * height;
            }
        }
    }
}

// Stand-in for the Unity engine's MeshRenderer, Material and Shader: the values a renderer is given
// are kept; nothing is drawn.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>A shader of that name (there are no shader files to search).</summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

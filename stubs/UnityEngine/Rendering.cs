// Stand-in for the Unity engine's MeshRenderer and Material: a material holds its main texture;
// nothing is drawn.
namespace UnityEngine
{
    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        internal Material() { }

        public Texture mainTexture { get; set; }
    }
}

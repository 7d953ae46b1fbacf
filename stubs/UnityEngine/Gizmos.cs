// Stand-in for the Unity engine's Gizmos: nothing is drawn; the cubes drawn in this frame's
// OnDrawGizmos (which the editor calls, after OnGUI) are listed in cubes.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public struct Cube
        {
            public Vector3 center, size;
            public Color color;
        }

        static readonly List<Cube> s_Cubes = new List<Cube>();

        public static Color color { get; set; } = Color.white;

        public static IList<Cube> cubes { get { return s_Cubes.AsReadOnly(); } }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            s_Cubes.Add(new Cube { center = center, size = size, color = color });
        }

        internal static void BeginFrame()
        {
            s_Cubes.Clear();
            color = Color.white;
        }
    }
}

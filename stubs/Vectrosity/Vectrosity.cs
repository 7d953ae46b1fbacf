// Stand-in for the Vectrosity line-drawing library: its enums, and VectorLine with the members the
// project calls. A line keeps its points (MakeSpline computes a Catmull-Rom spline through the given
// points), the drawn range, its end cap and a UI object (rectTransform) on a Canvas; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public enum Joins { Fill, Weld, None }

    public enum EndCap { Front, Both, Mirror, Back, None }

    public class VectorLine
    {
        static readonly Dictionary<string, EndCap> s_EndCaps = new Dictionary<string, EndCap>();

        int m_DrawStart, m_DrawEnd;
        string m_EndCap;

        public VectorLine(string name, List<Vector2> points, Texture2D texture, float width, LineType lineType, Joins joins)
        {
            points2 = points;
            rectTransform = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        }

        public List<Vector2> points2 { get; private set; }
        public RectTransform rectTransform { get; private set; }
        public float textureScale { get; set; }

        /// <summary>The first and last points drawn, kept within the points.</summary>
        public int drawStart
        {
            get { return m_DrawStart; }
            set { m_DrawStart = Mathf.Clamp(value, 0, Mathf.Max(points2.Count - 1, 0)); }
        }

        public int drawEnd
        {
            get { return m_DrawEnd; }
            set { m_DrawEnd = Mathf.Clamp(value, 0, Mathf.Max(points2.Count - 1, 0)); }
        }

        /// <summary>The name of an end cap made with SetEndCap; an unknown name is refused.</summary>
        public string endCap
        {
            get { return m_EndCap; }
            set
            {
                if (!string.IsNullOrEmpty(value) && !s_EndCaps.ContainsKey(value))
                {
                    Debug.LogError("VectorLine: end cap \"" + value + "\" is not set up");
                    return;
                }
                m_EndCap = value;
            }
        }

        public static void SetEndCap(string name, EndCap capType, params Texture2D[] textures) { s_EndCaps[name] = capType; }

        public static void RemoveEndCap(string name) { s_EndCaps.Remove(name); }

        public void SetCanvas(Canvas canvas) { rectTransform.SetParent(canvas.transform, false); }

        public void SetColor(Color32 color) { }

        public void Draw() { }

        /// <summary>
        /// Replaces the points with segments + 1 points of a uniform Catmull-Rom spline through
        /// splinePoints, spread evenly over its spans (closed back to the first point with loop).
        /// </summary>
        public void MakeSpline(Vector2[] splinePoints, int segments, bool loop)
        {
            int n = splinePoints.Length, spans = loop ? n : n - 1;
            System.Func<int, Vector2> p = i => splinePoints[loop ? (i % n + n) % n : Mathf.Clamp(i, 0, n - 1)];
            points2.Clear();
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments * spans;
                int k = System.Math.Min((int)t, spans - 1);
                float u = t - k, u2 = u * u, u3 = u2 * u;
                Vector2 p0 = p(k - 1), p1 = p(k), p2 = p(k + 1), p3 = p(k + 2);
                points2.Add((p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2 + (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f);
            }
        }
    }
}

// Stand-in for the Unity engine's Camera: an orthographic camera (orthographicSize half the view
// height, in world units) over a Screen-sized view; nothing is drawn: Render clears the target
// texture to the background colour.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public RenderTexture targetTexture { get; set; }

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public void Render()
        {
            if (targetTexture != null) System.Array.Fill(targetTexture.m_Pixels, backgroundColor);
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject root in EngineLoop.s_Roots.ToArray())
                {
                    Camera c = Find(root.transform);
                    if (c != null) return c;
                }
                return null;
            }
        }

        static Camera Find(Transform t)
        {
            Camera c = t.GetComponent<Camera>();
            if (c != null && c.isActiveAndEnabled && t.gameObject.tag == "MainCamera") return c;
            foreach (Transform child in t)
            {
                c = Find(child);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// A screen point in pixels (z: distance before the camera) to the world: the screen's
        /// centre is the camera's position, and its height spans twice orthographicSize.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            var local = new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}

/*
 * Draws a Vectrosity spline through the anchored positions of the m_Path objects on a UI canvas
 * and reveals it progressively. Start first registers an optional round end cap and then builds
 * the line. Setting Value afterwards redraws only the leading fraction of the segments, and
 * OnDestroy unregisters the cap.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

namespace Zenlarel.English
{
    public class DrawSpline : MonoBehaviour
    {
        public List<Transform> m_Path;
        public int m_Segments;
        public Color m_LineColor = Color.white;
        public float m_LineTextureScale = 1f;
        public LineType m_LineType;
        public Texture2D m_LineTexture;
        public Joins m_JoinType;
        public bool m_EnableRoundCap;
        public Texture2D m_RoundEndCap;
        public bool m_Loop;
        public Canvas m_Canvas;
        public float m_LineWidth = 2f;

        /// <summary>
        /// This is the fraction of the spline to show, normally from 0 to 1.
        /// </summary>
        private float m_Value;
        private VectorLine m_Line;
        private string m_EndCapName;
        private List<Vector2> m_Points = new List<Vector2>();

        public float Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (m_Line != null)
                {
                    // With 20 segments and Value 0.37, drawEnd is floor(7.4) = 7. Before Start the
                    // line is null, so the value is only stored, and InitLine applies it later.
                    m_Line.drawEnd = System.Convert.ToInt32(Mathf.Floor(m_Value * m_Segments));
                    m_Line.Draw();
                }
            }
        }

        public VectorLine Line
        {
            get { return m_Line; }
        }

        void Start()
        {
            InitRoundCap();
            InitLine();
        }

        void OnDestroy()
        {
            if (m_EnableRoundCap) VectorLine.RemoveEndCap(m_EndCapName);
        }

        void InitRoundCap()
        {
            if (m_EnableRoundCap)
            {
                // The id suffix gives each instance its own cap name, so removing it in OnDestroy
                // leaves other lines' caps alone. When caps are disabled the name stays null and
                // the line gets no cap.
                m_EndCapName = "RoundCap_" + ObjectId.GenerateNewId();
                VectorLine.SetEndCap(m_EndCapName, EndCap.Mirror, m_LineTexture, m_RoundEndCap);
            }
        }

        void InitLine()
        {
            CalculatePoints();
            m_Line = new VectorLine("Spline", new List<Vector2>(m_Segments + 1), m_LineTexture, m_LineWidth, m_LineType, m_JoinType);
            m_Line.endCap = m_EndCapName;
            m_Line.SetCanvas(m_Canvas);
            // Color channels in the 0 to 1 range are scaled by 255 and truncated to bytes.
            m_Line.SetColor(new Color32((byte)(m_LineColor.r * 255), (byte)(m_LineColor.g * 255), (byte)(m_LineColor.b * 255), (byte)(m_LineColor.a * 255)));
            m_Line.textureScale = m_LineTextureScale;
            m_Line.MakeSpline(m_Points.ToArray(), m_Segments, m_Loop);
            m_Line.drawStart = 0;
            Value = m_Value;

            // Centered anchors, the same parent as this object and its world position place the
            // line exactly where this object sits.
            m_Line.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            m_Line.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            m_Line.rectTransform.SetParent(transform.parent, false);
            m_Line.rectTransform.position = transform.position;
            m_Line.rectTransform.localScale = Vector3.one;
        }

        void CalculatePoints()
        {
            m_Points.Clear();
            foreach (var trans in m_Path)
            {
                // Every path entry needs a RectTransform, and the points are taken in list order.
                m_Points.Add(trans.GetComponent<RectTransform>().anchoredPosition);
            }
        }
    }
}

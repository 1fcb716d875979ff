// Stand-in for the Vectrosity line package: keeps a line's points and settings, draws nothing. Not the real package.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete,
        Points
    }

    public enum Joins
    {
        Fill,
        Weld,
        None
    }

    /// <summary>
    /// A line through a list of points (the list passed in is kept by reference, as in Vectrosity).
    /// Its object is a new GameObject of the same name with a RectTransform.
    /// </summary>
    public class VectorLine
    {
        private static Camera s_Camera3D;

        private readonly RectTransform m_RectTransform;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            points3 = points;
            lineWidth = width;
            var go = new GameObject(name);
            m_RectTransform = go.AddComponent<RectTransform>();
        }

        public List<Vector3> points3 { get; set; }

        public float lineWidth { get; set; }

        /// <summary>Whether the line is shown.</summary>
        public bool active { get; set; } = true;

        /// <summary>How many points at the end Draw3D updates (0 = the whole line).</summary>
        public int endPointsUpdate { get; set; }

        public Texture texture { get; set; }

        public float textureScale { get; set; }

        public LineType lineType { get; set; } = LineType.Discrete;

        public Joins joins { get; set; } = Joins.None;

        public RectTransform rectTransform
        {
            get { return m_RectTransform; }
        }

        /// <summary>The line object's layer.</summary>
        public int layer
        {
            get { return m_RectTransform.gameObject.layer; }
            set { m_RectTransform.gameObject.layer = value; }
        }

        public void SetWidth(float width)
        {
            lineWidth = width;
        }

        /// <summary>Nothing is drawn here.</summary>
        public void Draw3D()
        {
        }

        /// <summary>Sets the camera 3D lines are drawn for.</summary>
        public static void SetCamera3D(Camera camera)
        {
            s_Camera3D = camera;
        }
    }
}

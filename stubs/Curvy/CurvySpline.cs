// Stand-in for the Curvy spline package (FluffyUnderware.Curvy): a polyline through the control points, not the real package.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    /// <summary>
    /// Spline whose control points are the <see cref="CurvySplineSegment"/> components on its direct
    /// children, in sibling order. It is interpolated as a polyline in the spline's local space. As in
    /// Curvy, TF runs 0..1 with each segment (between neighbouring control points) taking an equal
    /// share, whatever its length; distances are measured along the polyline.
    /// </summary>
    public class CurvySpline : MonoBehaviour
    {
        [SerializeField]
        private bool m_CheckTransform = true;

        /// <summary>Whether the spline watches its transforms for changes (kept only).</summary>
        public bool CheckTransform
        {
            get { return m_CheckTransform; }
            set { m_CheckTransform = value; }
        }

        /// <summary>The control points, read from the children each time.</summary>
        public List<CurvySplineSegment> ControlPoints
        {
            get
            {
                var list = new List<CurvySplineSegment>();
                Transform t = transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    CurvySplineSegment cp = t.GetChild(i).GetComponent<CurvySplineSegment>();
                    if (cp != null)
                    {
                        list.Add(cp);
                    }
                }
                return list;
            }
        }

        public int ControlPointCount
        {
            get { return ControlPoints.Count; }
        }

        public CurvySplineSegment this[int idx]
        {
            get { return ControlPoints[idx]; }
        }

        /// <summary>Length of the polyline in local units.</summary>
        public float Length
        {
            get
            {
                float length = 0f;
                Vector3[] points = LocalPoints();
                for (int i = 1; i < points.Length; i++)
                {
                    length += Vector3.Distance(points[i - 1], points[i]);
                }
                return length;
            }
        }

        /// <summary>Position at tf, in the spline's local space.</summary>
        public Vector3 Interpolate(float tf)
        {
            Vector3[] points = LocalPoints();
            if (points.Length == 0)
            {
                return Vector3.zero;
            }
            if (points.Length == 1)
            {
                return points[0];
            }
            float local;
            int seg = Segment(tf, points.Length - 1, out local);
            return points[seg] + (points[seg + 1] - points[seg]) * local;
        }

        /// <summary>Position at a distance along the spline, in the spline's local space.</summary>
        public Vector3 InterpolateByDistance(float distance)
        {
            return Interpolate(DistanceToTF(distance));
        }

        /// <summary>Normalised direction of the segment at tf (local space).</summary>
        public Vector3 GetTangent(float tf)
        {
            Vector3[] points = LocalPoints();
            if (points.Length < 2)
            {
                return Vector3.zero;
            }
            float local;
            int seg = Segment(tf, points.Length - 1, out local);
            return (points[seg + 1] - points[seg]).normalized;
        }

        /// <summary>
        /// Up vector at tf (world up made perpendicular to the tangent) turned by angle degrees around
        /// the tangent.
        /// </summary>
        public Vector3 GetRotatedUp(float tf, float angle)
        {
            Vector3 tangent = GetTangent(tf);
            Vector3 up = Vector3.up - tangent * Vector3.Dot(Vector3.up, tangent);
            if (up.sqrMagnitude < 1e-8f)
            {
                up = Vector3.forward - tangent * Vector3.Dot(Vector3.forward, tangent);
            }
            up = up.normalized;
            if (angle != 0f && tangent.sqrMagnitude > 0f)
            {
                up = Quaternion.AngleAxis(angle, tangent) * up;
            }
            return up;
        }

        /// <summary>Distance along the spline at tf.</summary>
        public float TFToDistance(float tf)
        {
            Vector3[] points = LocalPoints();
            if (points.Length < 2)
            {
                return 0f;
            }
            float local;
            int seg = Segment(tf, points.Length - 1, out local);
            float distance = 0f;
            for (int i = 0; i < seg; i++)
            {
                distance += Vector3.Distance(points[i], points[i + 1]);
            }
            return distance + Vector3.Distance(points[seg], points[seg + 1]) * local;
        }

        /// <summary>TF at a distance along the spline (clamped to the spline).</summary>
        public float DistanceToTF(float distance)
        {
            Vector3[] points = LocalPoints();
            int segments = points.Length - 1;
            if (segments < 1 || distance <= 0f)
            {
                return 0f;
            }
            float covered = 0f;
            for (int i = 0; i < segments; i++)
            {
                float segLength = Vector3.Distance(points[i], points[i + 1]);
                if (covered + segLength >= distance)
                {
                    float local = segLength > 0f ? (distance - covered) / segLength : 0f;
                    return (i + local) / segments;
                }
                covered += segLength;
            }
            return 1f;
        }

        /// <summary>Adds a control point at the end (a new child GameObject placed on the last point).</summary>
        public CurvySplineSegment Add()
        {
            List<CurvySplineSegment> points = ControlPoints;
            var go = new GameObject("CP" + points.Count.ToString("D4"));
            go.transform.SetParent(transform);
            go.transform.position = points.Count > 0 ? points[points.Count - 1].position : transform.position;
            return go.AddComponent<CurvySplineSegment>();
        }

        /// <summary>Removes a control point and destroys its GameObject.</summary>
        public void Delete(CurvySplineSegment controlPoint)
        {
            if (controlPoint != null)
            {
                controlPoint.transform.SetParent(null);
                Object.DestroyImmediate(controlPoint.gameObject);
            }
        }

        /// <summary>TF of the control point at index (evenly spread by index).</summary>
        internal float ControlPointTF(CurvySplineSegment controlPoint)
        {
            List<CurvySplineSegment> points = ControlPoints;
            int index = points.IndexOf(controlPoint);
            if (index < 0 || points.Count < 2)
            {
                return 0f;
            }
            return (float)index / (points.Count - 1);
        }

        private Vector3[] LocalPoints()
        {
            List<CurvySplineSegment> cps = ControlPoints;
            var points = new Vector3[cps.Count];
            for (int i = 0; i < cps.Count; i++)
            {
                points[i] = transform.InverseTransformPoint(cps[i].transform.position);
            }
            return points;
        }

        private static int Segment(float tf, int segments, out float local)
        {
            float f = System.Math.Clamp(tf, 0f, 1f) * segments;
            int seg = (int)System.Math.Floor(f);
            if (seg >= segments)
            {
                seg = segments - 1;
            }
            local = f - seg;
            return seg;
        }
    }

    /// <summary>A control point of a <see cref="CurvySpline"/>; lives on a child GameObject of the spline.</summary>
    public class CurvySplineSegment : MonoBehaviour
    {
        [SerializeField]
        private bool m_AutoHandles = true;

        [SerializeField]
        private Vector3 m_HandleIn = new Vector3(-1f, 0f, 0f);

        [SerializeField]
        private Vector3 m_HandleOut = new Vector3(1f, 0f, 0f);

        /// <summary>The spline this point belongs to (its parent's CurvySpline).</summary>
        public CurvySpline Spline
        {
            get { return transform.parent != null ? transform.parent.GetComponent<CurvySpline>() : null; }
        }

        /// <summary>World position of the control point.</summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        /// <summary>TF of this control point on its spline.</summary>
        public float TF
        {
            get
            {
                CurvySpline spline = Spline;
                return spline != null ? spline.ControlPointTF(this) : 0f;
            }
        }

        public bool IsFirstControlPoint
        {
            get
            {
                CurvySpline spline = Spline;
                return spline != null && spline.ControlPoints.IndexOf(this) == 0;
            }
        }

        public bool AutoHandles
        {
            get { return m_AutoHandles; }
            set { m_AutoHandles = value; }
        }

        public Vector3 HandleIn
        {
            get { return m_HandleIn; }
            set { m_HandleIn = value; }
        }

        public Vector3 HandleOut
        {
            get { return m_HandleOut; }
            set { m_HandleOut = value; }
        }
    }
}

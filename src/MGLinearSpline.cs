/*
 * Bakes a Curvy spline into a polyline of control points, each storing its position, cumulative
 * distance from the start and an index-based tf, and answers lane queries on it without calling
 * Curvy again. Lookups by tf or distance scan for the first point at or past the requested value
 * and interpolate linearly with the point before it, so they rely on tf and distance rising along
 * the list. Length is the last point's distance, and several queries snap to the nearest control
 * point rather than the curve. GetProjectionLaneDistance refines a nearest-point guess by
 * bisection to find how far along the lane a world position lies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;

[Serializable]
public class MGLinearSpline
{
    [Serializable]
    public class ControlPoint
    {
        public Vector3 position;
        /// <summary>
        /// Cumulative distance from the spline's start, scaled by the control point's x scale.
        /// </summary>
        public float distance;
        /// <summary>
        /// Spaced evenly by index, not by distance: five points get 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public float tf;

        public ControlPoint(Vector3 pos, float dist, float tf)
        {
            this.position = pos;
            this.distance = dist;
            this.tf = tf;
        }
    }

    private float mLength;
    public List<ControlPoint> mControlPoints;

    /// <summary>
    /// A null or zero-length spline leaves the list empty, and each query then falls into its empty
    /// case.
    /// </summary>
    public MGLinearSpline(CurvySpline baseSpline)
    {
        mControlPoints = new List<ControlPoint>();

        if (baseSpline == null || baseSpline.Length == 0)
        {
            return;
        }

        Vector3 bakeLaneOffset = Vector3.zero;

        if (MGRoadManager.GetInstance() != null)
        {
            // Added to every baked position; zero when no MGRoadManager exists.
            bakeLaneOffset = MGRoadManager.GetInstance().bakeLaneOffset;
        }

        for (int i = 0; i < baseSpline.ControlPoints.Count; i++)
        {
            try {
                float tf = (float)i / (baseSpline.ControlPoints.Count - 1);
                float dist = baseSpline.TFToDistance(baseSpline.ControlPoints[i].TF) * baseSpline.ControlPoints[i].transform.lossyScale.x;
                mControlPoints.Add(new ControlPoint(baseSpline.ControlPoints[i].position + bakeLaneOffset, dist, tf));
            }
            catch (Exception)
            {
                continue;
            }
        }
    }

    public ControlPoint FirstControlPoint
    {
        get { return mControlPoints.Count == 0 ? null : mControlPoints[0]; }
    }

    public ControlPoint LastControlPoint
    {
        get { return mControlPoints.Count == 0 ? null : mControlPoints[mControlPoints.Count - 1]; }
    }

    public float Length
    {
        get
        {
            return mControlPoints.Count>0?mControlPoints[mControlPoints.Count - 1].distance:0;
        }
    }

    /// <summary>
    /// Example: points at tf 0.25 (0,0,0) and 0.5 (10,0,0) with tf 0.3 give a factor of 0.05 / 0.25
    /// = 0.2, so (2,0,0). A tf at or below the first point's tf returns the first point, and 1 or
    /// more returns the last.
    /// </summary>
    public Vector3 Interpolate(float tf)
    {
        if (mControlPoints.Count == 0)
        {
            return Vector3.zero;
        }

        if (tf >= 1)
        {
            return mControlPoints[mControlPoints.Count - 1].position;
        }

        //zakladajac ze sa posortowane wedlug tf to tego nie powinno byc
        //ALE BYLY ZŁE PUNKTY
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                {
                    return mControlPoints[0].position;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return cp1.position + (cp2.position - cp1.position) * (tf - cp1.tf) / (cp2.tf - cp1.tf);
            }
        }

        return mControlPoints[mControlPoints.Count - 1].position;
    }

    /// <summary>
    /// Both points snap to their nearest control points, so the result is a difference of stored
    /// distances, not an exact arc length; argument order does not matter.
    /// </summary>
    public float DistBetweenPoints(Vector3 firstpoint, Vector3 secondpoint)
    {
        ControlPoint firstcp = GetClosestControlPoint(firstpoint);
        ControlPoint secondcp = GetClosestControlPoint(secondpoint);
        return Mathf.Abs(secondcp.distance - firstcp.distance);
    }

    /// <summary>
    /// Same scheme as Interpolate, keyed by distance: past Length it returns the last point, at or
    /// before the first point's distance the first.
    /// </summary>
    public UnityEngine.Vector3 InterpolateByDistance(float dist)
    {
        if (mControlPoints.Count == 0)
        {
            return UnityEngine.Vector3.zero;
        }

        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                {
                    return mControlPoints[0].position;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return cp1.position + (cp2.position - cp1.position) * (dist - cp1.distance) / (cp2.distance - cp1.distance);
            }
        }

        return mControlPoints[mControlPoints.Count - 1].position;
    }

    /// <summary>
    /// Direction of the segment ending at the first point whose tf reaches the given value; when
    /// that is the first point the first segment is used, so at least two points are needed, and a
    /// tf past every point gives the zero vector.
    /// </summary>
    public Vector3 GetTangent(float tf)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                {
                    return (mControlPoints[1].position - mControlPoints[0].position).normalized;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return (cp2.position - cp1.position).normalized;
            }
        }

        return Vector3.zero;
    }

    public Vector3 GetTangentByDistance(float dist)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                {
                    return (mControlPoints[1].position - mControlPoints[0].position).normalized;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return (cp2.position - cp1.position).normalized;
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Inverse of TFToDistance. Example: distances 0, 40 and 100 at tf 0, 0.5 and 1 turn 70 into
    /// 0.5 + 0.5 × 30 / 60 = 0.75; past Length it returns 1.
    /// </summary>
    public float DistanceToTF(float dist)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].distance >= dist)
            {
                if (i == 0)
                {
                    return 0;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return cp1.tf + (cp2.tf - cp1.tf) * (dist - cp1.distance) / (cp2.distance - cp1.distance);
            }
        }

        return 1;
    }

    /// <summary>
    /// At or before the first point's tf it returns 0, past every point it returns Length.
    /// </summary>
    public float TFToDistance(float tf)
    {
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                {
                    return 0;
                }

                ControlPoint cp1 = mControlPoints[i - 1];
                ControlPoint cp2 = mControlPoints[i];

                return cp1.distance + (cp2.distance - cp1.distance) * (tf - cp1.tf) / (cp2.tf - cp1.tf);
            }
        }

        return Length;
    }

    /// <summary>
    /// Checks control points only, never positions between them; ties keep the earlier point. An
    /// empty list returns a vector of float.MaxValue components.
    /// </summary>
    public UnityEngine.Vector3 GetClosestPoint(UnityEngine.Vector3 pos)
    {
        if (mControlPoints.Count == 0)
        {
            return UnityEngine.Vector3.one * float.MaxValue;
        }

        UnityEngine.Vector3 result = mControlPoints[0].position;
        float dist = UnityEngine.Vector3.Distance(pos, result);

        for (int i = 1; i < mControlPoints.Count; i++)
        {
            float newDist = UnityEngine.Vector3.Distance(mControlPoints[i].position, pos);
            if (newDist < dist)
            {
                dist = newDist;
                result = mControlPoints[i].position;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns early once a point that improves on the best so far lies within 0.5, so that point
    /// wins even if a later one is nearer; an empty list returns null.
    /// </summary>
    public MGLinearSpline.ControlPoint GetClosestControlPoint(UnityEngine.Vector3 pos)
    {
        if (mControlPoints.Count == 0)
        {
            return null;
        }

        MGLinearSpline.ControlPoint result = mControlPoints[0];
        float dist = UnityEngine.Vector3.Distance(pos, result.position);

        for (int i = 1; i < mControlPoints.Count; i++)
        {
            float newDist = UnityEngine.Vector3.Distance(mControlPoints[i].position, pos);
            if (newDist < dist)
            {
                dist = newDist;
                result = mControlPoints[i];
                if (dist < 0.5f)
                {
                    return result;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Snaps to the nearer of the two control points around tf instead of interpolating, e.g. tf
    /// 0.3 between 0.25 and 0.5 gives the 0.25 point; an exact tie picks the later one.
    /// </summary>
    public UnityEngine.Vector3 ClosestPointByTF(float tf)
    {
        if (mControlPoints.Count == 0)
        {
            return UnityEngine.Vector3.zero;
        }

        if (tf >= 1)
        {
            return mControlPoints[mControlPoints.Count - 1].position;
        }

        //zakladajac ze sa posortowane wedlug tf to tego nie powinno byc
        //ALE BYLY ZŁE PUNKTY
        for (int i = 0; i < mControlPoints.Count; i++)
        {
            if (mControlPoints[i].tf >= tf)
            {
                if (i == 0)
                {
                    return mControlPoints[0].position;
                }

                if (Mathf.Abs(tf - mControlPoints[i].tf) > Mathf.Abs(tf - mControlPoints[i - 1].tf))
                {
                    return mControlPoints[i - 1].position;
                }

                return mControlPoints[i].position;
            }
        }

        return mControlPoints[mControlPoints.Count - 1].position;
    }

    /// <summary>
    /// Measures pos only against the single spline point at the middle of the distance range.
    /// </summary>
    private float GetDistanceFromSegment(Vector3 pos, float segmentStart, float segmentEnd)
    {
        float segmentMiddle = 0.5f * (segmentStart + segmentEnd);
        return Vector3.Distance(pos, InterpolateByDistance(segmentMiddle));
    }

    /// <summary>
    /// Brackets the answer between the distances of the nearest control point's neighbours, then
    /// halves the range, each time keeping the half whose middle point lies closer to projectedPos.
    /// Example with a range of 0 to 100 and accuracy 10: the middle goes to 75 (move 75), then 62.5
    /// (move 12.5), then 56.25 (move 6.25), and 56.25 is returned.
    /// </summary>
    public float GetProjectionLaneDistance(Vector3 projectedPos, float accuracy = 10f)
    {
        if (mControlPoints.Count == 0)
        {
            return 0;
        }

        int nearestIndex = 0;
        float dist = Vector3.Distance(projectedPos, mControlPoints[0].position);

        for (int i = 1; i < mControlPoints.Count; i++)
        {
            float newDist = UnityEngine.Vector3.Distance(mControlPoints[i].position, projectedPos);
            if (newDist < dist)
            {
                dist = newDist;
                nearestIndex = i;
            }
        }

        float prev;
        if (nearestIndex > 0)
        {
            prev = mControlPoints[nearestIndex - 1].distance;
        }
        else
        {
            prev = mControlPoints[nearestIndex].distance;
        }

        float next;
        if (nearestIndex < mControlPoints.Count - 1)
        {
            next = mControlPoints[nearestIndex + 1].distance;
        }
        else
        {
            next = mControlPoints[nearestIndex].distance;
        }

        // Starts large so the loop runs at least once unless accuracy is 1000 or more, in which
        // case the result is prev.
        float midpointMove = 1000;
        float prevResult = prev;

        float middle = 0.5f * (next + prev);

        float maxIterations = 40;
        // Ends when the middle moves by no more than accuracy or after 40 passes, whichever comes
        // first.
        for (int i = 0; (midpointMove > accuracy) && (i < maxIterations); i++)
        {
            float firstDist = GetDistanceFromSegment(projectedPos, prev, middle);
            float secondDist = GetDistanceFromSegment(projectedPos, middle, next);

            if (firstDist < secondDist)
            {
                next = middle;
                middle = 0.5f * (prev + next);
                midpointMove = Mathf.Abs(prevResult - middle);
                prevResult = middle;
            }
            else
            {
                prev = middle;
                middle = 0.5f * (prev + next);
                midpointMove = Mathf.Abs(prevResult - middle);
                prevResult = middle;
            }
        }

        return prevResult;
    }
}

/*
 * Thins a polyline into fewer path entries, keeping the first and end entries and only those
 * middle points where the heading turns enough. The constructor stores the polyline and
 * thresholds; startPoint and endPoint must be set before Generate, which rebuilds the list that
 * GetData returns.
 */
using System.Collections.Generic;
using UnityEngine;

public class MGPath
{
    public class MGPathData
    {
        public Vector3 position;
        public Vector3 position_2;
        public Vector3 direction;
        public float distance;
        public float angle;
        public float width;

        public bool fixedAngle = false;
        public Quaternion fixedQuaternion = Quaternion.identity;
    }

    private Vector3[] _basePath;
    private int _resolution;
    private float _angle;

    private float maxDistFromEnd;

    public Transform startPoint;
    public Transform endPoint;
    private MGPathData[] data;
    private List<MGPathData> _data = new List<MGPathData>();

    public MGPath(Vector3[] spinePath, int resolution, float angle, float maxDistFromEnd = 5.0f)
    {
        _basePath = spinePath;
        _resolution = resolution;
        _angle = angle;
        this.maxDistFromEnd = maxDistFromEnd;
    }

    public void Generate()
    {
        PrepareGetPath();
    }

    public void PrepareGetPath()
    {
        // A second run starts from no kept points.
        _data.Clear();
        // A path with fewer than three points leaves data null and _data empty: the last point
        // only gives the end's direction, so two points make no path.
        if (_basePath.Length < 3)
            return;

        // A closed polyline, whose first and last points coincide, leaves an empty data array and
        // an empty result.
        if (_basePath[0] == _basePath[_basePath.Length - 1])
        {
            data = new MGPathData[] { };
            return;
        }

        // Entry i holds input point i and the normalized vector from point i+1 back to point i;
        // the last input point is read only by the closed check above.
        data = new MGPathData[_basePath.Length];

        for (int i = 1; i < _basePath.Length - 1; i++)
        {
            data[i - 1] = new MGPathData();
            if (i == 1 && startPoint != null)
            {
                data[0].position = startPoint.position;
                data[0].fixedAngle = true;
                data[0].fixedQuaternion = startPoint.rotation;
            }
            else
            {
                data[i - 1].position = _basePath[i - 1];
                data[i - 1].fixedAngle = false;
            }

            data[i - 1].angle = Vector3.Angle(_basePath[i - 1], _basePath[i]);
            data[i - 1].direction = (_basePath[i - 1] - _basePath[i]).normalized;
        }

        data[_basePath.Length - 2] = new MGPathData();

        // A set endPoint gives the end entry a fixed rotation turned 180 degrees about the
        // vertical axis and leaves its direction zero until the final pass; with three points the
        // first entry copies that zero.
        if (endPoint != null)
        {
            data[_basePath.Length - 2].position = endPoint.position;
            data[_basePath.Length - 2].fixedAngle = true;
            data[_basePath.Length - 2].fixedQuaternion = endPoint.rotation * Quaternion.Euler(0, 180.0f, 0);
        }
        else
        {
            // With three input points this reads the first point.
            data[_basePath.Length - 2].direction = (_basePath[_basePath.Length - 3] - _basePath[_basePath.Length - 2]).normalized;
            data[_basePath.Length - 2].position = _basePath[_basePath.Length - 2];
            data[_basePath.Length - 2].fixedAngle = false;
        }

        // The first entry copies the second entry's direction, because its own direction was
        // computed from the raw start. The second entry exists from here on, also with three
        // points, where it is the end entry.
        data[0].direction = data[1].direction;

        float newAngle = 0.0f;
        float dist = 0.0f;
        // Kept points must also lie farther than minDist from the last kept one: an angle of 5
        // gives 25, an angle of 2 gives 5.
        float minDist = Mathf.Max((_angle * _angle), 5.0f);

        Vector3 lastDirection = Vector3.zero;
        Vector3 lastPos = Vector3.zero;
        for (int i = 0; i < _basePath.Length - 1; i++)
        {
            if (i == 0 || i == _basePath.Length - 2)
            {
                _data.Add(data[i]);
                lastDirection = data[i].direction;
                lastPos = data[i].position;
                continue;
            }

            float distToEnd = Vector3.Distance(data[_basePath.Length - 2].position, data[i].position);
            float distToStart = Vector3.Distance(data[0].position, data[i].position);

            newAngle = Vector3.Angle(lastDirection, data[i].direction);
            dist = Vector3.Distance(lastPos, data[i].position);
            // Turns seen within 1 unit of the last kept point shrink with that distance: 0.5 units
            // halves the angle.
            newAngle *= Mathf.Min(dist, 1.0f);

            if (distToEnd < maxDistFromEnd || distToStart < maxDistFromEnd)
            {
                // Near either end the angle fades out: with maxDistFromEnd 5, a point 2 units from
                // the end and 20 from the start keeps 0.4 of its angle, so a 20 degree turn counts
                // as 8.
                newAngle *= Mathf.Clamp01(distToEnd / maxDistFromEnd) * Mathf.Clamp01(distToStart / maxDistFromEnd);
            }

            if (newAngle >= _angle && dist > minDist)
            {
                lastPos = data[i].position;
                newAngle = 0.0f;
                lastDirection = data[i].direction;
                _data.Add(data[i]);
            }
        }

        // Distances and directions are recomputed between consecutive kept entries, each direction
        // pointing from the next entry back to this one.
        for (int i = 1; i < _data.Count; i++)
        {
            _data[i - 1].distance = Vector3.Distance(_data[i - 1].position, _data[i].position);
            _data[i - 1].direction = (_data[i - 1].position - _data[i].position).normalized;
        }

        // The last entry has no successor and repeats the previous values; start and end are
        // always kept, so at least two entries exist here.
        _data[_data.Count - 1].distance = _data[_data.Count - 2].distance;
        _data[_data.Count - 1].direction = _data[_data.Count - 2].direction;
    }

    /// <summary>
    /// Returns the live list, which the next PrepareGetPath clears and refills.
    /// </summary>
    public List<MGPathData> GetData()
    {
        return _data;
    }
}

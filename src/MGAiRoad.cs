/*
 * Holds per-road settings for AI traffic and navigation on a Curvy spline: roadway and lane
 * counts, their spacing, the speed limit, and control-point index ranges for arcs and speed-limit
 * overrides. SetRoadWidthType derives a width category from the lowercase prefab name unless
 * forceWidthType is set, then overwrites the roadway and lane settings for that category, and
 * checkIfIsRailway reads the category back as a railway flag. CreateDisplacedSpline builds or
 * updates a spline running parallel to a base spline at a fixed sideways offset.
 */
using UnityEngine;
using System.Collections.Generic;
using FluffyUnderware.Curvy;


public class MGAiRoad : MonoBehaviour
{
    /// <summary>
    /// SetRoadWidthType sets roadway and lane counts from this category, leaving them as they are
    /// for undefined and Other; checkIfIsRailway treats singleR, doubleR and Other as railway.
    /// </summary>
    public enum roadWidthType
    {
        undefined = 0,
        singleA = 1,
        doubleA = 2,
        singleR = 3,
        doubleR = 4,
        Other = 5
    }

    public float roadwaySeparation;
    public bool isRailway;
    public CurvySpline mainRoadSpline;
    public List<MGAIRoadway> roadways; 
    public roadWidthType widthType;    
    public bool forceWidthType;
    public int roadwayCount = 1;
    public int defaultLaneCount = 2;
    public float defaultLaneSeparation = 5.2f;
    public float speedLimit = 10;
    public bool isAiEnabled = true;
    public bool isNavigationEnabled = true;
    
    public bool autoFlip = true;
    [Tooltip("Jeśli kolejne punkty mesha są bliżej siebie niż ten dystans, algorytm uzna, że punkty te należą do wspólnego łuku")]
    [SerializeField]
    public float thresholdDistance = 120f;
    [Tooltip("Jeśli końce łuków są bliżej do siebie niż ten dystans, to powinny znaleźć się pod jednym limitem prędkości")]
    public float maxDistToMergeArcs = 800f;
    [SerializeField]
    public int minArcPoints = 4;
    

    [System.Serializable]
    public class IndexRange
    {
        public int startPointIndex;
        public int endPointIndex;

        public IndexRange(int startIndex, int endIndex)
        {
            startPointIndex = startIndex;
            endPointIndex = endIndex;
        }

        /// <summary>
        /// Not a world position: the x component is the midpoint index, e.g. start 4 and end 9 give
        /// (6.5, 0, 0).
        /// </summary>
        public Vector3 GetPosition()
        {
            return new Vector3(0.5f * (startPointIndex + endPointIndex), 0, 0);
        }
    }

    [System.Serializable]
    public class SpeedLimitOverride : IndexRange
    {
        public float speedLimit;

        public SpeedLimitOverride(float speedLimit, int startIndex, int endIndex) : base(startIndex, endIndex)
        {
            this.speedLimit = speedLimit;
        }
    }

    [System.Serializable]
    public class Arc : IndexRange
    {
        public Vector3 startPointPos;
        public Vector3 endPointPos;

        public Arc(int startIndex, int endIndex, Vector3 startPoint, Vector3 endPoint) : base(startIndex, endIndex)
        {
            this.startPointPos = startPoint;
            this.endPointPos = endPoint;
        }

        /// <summary>
        /// Gap from this arc's end to the other's start, so a.Distance(b) and b.Distance(a)
        /// generally differ.
        /// </summary>
        public float Distance(Arc other)
        {
            return Vector3.Distance(endPointPos, other.startPointPos);
        }
    }


    /// <summary>
    /// Overwrites isRailway on every call, so a value set by hand lasts only until the next call.
    /// </summary>
    public bool checkIfIsRailway()
    {
        isRailway = widthType == roadWidthType.doubleR || widthType == roadWidthType.singleR || widthType == roadWidthType.Other;
        return isRailway;
    }

    /// <summary>
    /// Shifts each control point of baseSpline sideways by displacement and copies its handle
    /// settings, so the result has the same point count; with no targetSpline a new GameObject is
    /// made at the base spline's position.
    /// </summary>
    public static CurvySpline CreateDisplacedSpline(CurvySpline baseSpline, float displacement, string name, CurvySpline targetSpline = null)
    {
        if (targetSpline == null)
        {
            GameObject newSplineGo = new GameObject();
            newSplineGo.transform.position = baseSpline.transform.position;
            targetSpline = newSplineGo.AddComponent<CurvySpline>();
        }

        targetSpline.name = name;

        //Jest tu jeszcze usuwanie, bo poprzednia librarka nie usuwała niepotrzebnych punktow
        if (targetSpline.ControlPointCount > baseSpline.ControlPointCount)
        {
            // Deletes from the end down so the indices still to be deleted stay valid, e.g. 7
            // target points and 5 base points remove index 6, then index 5.
            for (int i = targetSpline.ControlPointCount - 1; i > baseSpline.ControlPointCount - 1; i--)
            {
                targetSpline.Delete(targetSpline[i]);
            }   
        }

        for (int i = 0; i < baseSpline.ControlPointCount; i++)
        {
            CurvySplineSegment controlPointSegment = baseSpline.ControlPoints[i];

            // The sideways direction is the tangent turned 90 degrees about the spline's up vector
            // at that point, so a negative displacement moves to the opposite side.
            Vector3 newPoint = controlPointSegment.position + Quaternion.AngleAxis(90, baseSpline.GetRotatedUp(controlPointSegment.TF, 0f)) * baseSpline.GetTangent(controlPointSegment.TF) * displacement;

            // Existing points are moved in place; only missing ones are appended.
            if (i < targetSpline.ControlPointCount)
            {
                targetSpline.ControlPoints[i].position = newPoint;
            }
            else
            {
                CurvySplineSegment newSegment = targetSpline.Add();
                newSegment.position = newPoint;
            }

            targetSpline.ControlPoints[i].AutoHandles = controlPointSegment.AutoHandles;
            targetSpline.ControlPoints[i].HandleIn = controlPointSegment.HandleIn;
            targetSpline.ControlPoints[i].HandleOut = controlPointSegment.HandleOut;
        }

        targetSpline.CheckTransform = false;

        return targetSpline;
    }

    /// <summary>
    /// With Other it returns before UndoRecorder.Record is called and changes nothing; with
    /// forceWidthType the current category is kept and only the settings below are applied.
    /// </summary>
    public void SetRoadWidthType()
    {
        if (widthType == roadWidthType.Other)
        {
            return;
        }

        UndoRecorder.Record(this);

        if (!forceWidthType)
        {
            widthType = roadWidthType.undefined;
            // prefName must not be null; ToLower makes the word match case-insensitive.
            string prefabName = prefName.ToLower();

            bool isRail = false;
            bool isSingle = false;
            bool isDouble = false;
            isDouble = prefabName.Contains("double");
            isSingle = prefabName.Contains("single");
            isRail = prefabName.Contains("rail");

            // A name with both or neither of the words is left undefined, e.g.
            // "single_double_road", so the settings below stay unchanged.
            if (isSingle == isDouble)
            {
                widthType = roadWidthType.undefined;
            }
            else if (isRail)
            {
                if ((isSingle == true) && (isDouble == false))
                {
                    widthType = roadWidthType.singleR;
                }
                else if ((isSingle == false) && (isDouble == true))
                {
                    widthType = roadWidthType.doubleR;
                }
            }
            else if ((isSingle == true) && (isDouble == false))
            {
                widthType = roadWidthType.doubleA;
            }
            else if ((isSingle == false) && (isDouble == true))
            {
                widthType = roadWidthType.doubleA;
            }
        }

        switch (widthType)
        {
            // singleR gives one roadway with one lane; the other three categories give two
            // roadways 5 apart with one lane each.
            case roadWidthType.singleR:
                roadwayCount = 1;
                roadwaySeparation = 0f;
                defaultLaneCount = 1;
                defaultLaneSeparation = 0;
                break;
            case roadWidthType.singleA:
                roadwayCount = 2;
                roadwaySeparation = 5f;
                defaultLaneCount = 1;
                defaultLaneSeparation = 0;
                break;
            case roadWidthType.doubleR:
                roadwayCount = 2;
                roadwaySeparation = 5f;
                defaultLaneCount = 1;
                defaultLaneSeparation = 0;
                break;
            case roadWidthType.doubleA:
                roadwayCount = 2;
                roadwaySeparation = 5f;
                defaultLaneCount = 1;
                defaultLaneSeparation = 0;
                break;
            default:
                break;
        }
    }

    public string prefName = string.Empty;
    public List<SpeedLimitOverride> speedLimitOverrides = new List<SpeedLimitOverride>();
    public List<Arc> arcs = new List<Arc>();
}

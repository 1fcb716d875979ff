/*
 * Base for roads and crossroads: by default the center is the transform position, the id is empty,
 * SetPoints does nothing, and GetPoints and GetNearBy return the live lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class MGRoadObject : MonoBehaviour
{
    public bool isEnabled = true;

    [HideInInspector]
    public List<MGRoadObject> nearByHills = new List<MGRoadObject>();
    [HideInInspector]
    public List<Vector3> points = new List<Vector3>();

    public virtual Vector3 GetCenter()
    {
        return transform.position;
    }

    public virtual string GetId()
    {
        return string.Empty;
    }
    public virtual void SetPoints()
    {
    }

    public virtual List<Vector3> GetPoints()
    {
        return points;
    }

    public virtual List<MGRoadObject> GetNearBy()
    {
        return nearByHills;
    }
}

using UnityEngine;

[ExecuteInEditMode]
public class MGCrossRoad : MGRoadObject
{
    public override string GetId()
    {
        // The id joins the rounded x and z with a separator, so x=12, z=3 ("12_3") and x=1, z=23
        // ("1_23") stay apart.
        return Mathf.RoundToInt(transform.position.x).ToString() + "_" + Mathf.RoundToInt(transform.position.z).ToString();
    }

    public override void SetPoints()
    {
        // Points are rebuilt on every call, and a crossroad contributes only its centre.
        points.Clear();
        points.Add(GetCenter());
    }
}

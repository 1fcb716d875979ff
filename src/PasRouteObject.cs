/*
 * Passenger route asset: a named ordered station list with timetable and distance arrays.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Passenger Mission Route")]
public class PasRouteObject : ScriptableObject {

    public string routeName;
    public List<PasMissionPointObject> stations;
    public int[] timeTable;
    public float[] distances;

}

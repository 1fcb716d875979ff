/*
 * Tags a city name object with an arrow type and use flag.
 */
using UnityEngine;

public class MGSignCityName : MonoBehaviour
{
    public bool isInUse;
    public MGCrossRoadPoints.ArrowType arrowType;
}

/*
 * Declares an empty component, referenced as the station gate in probe data.
 */
using UnityEngine;

public class RailwayStationGate : MonoBehaviour
{
}

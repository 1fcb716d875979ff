/*
 * Holds a sign board's big city name objects and, per board, an arrow type with its arrow and name
 * objects.
 */
using UnityEngine;

public class MGInfoSignBoardObject : MonoBehaviour
{
    [System.Serializable]
    public class MGInfoSignBoardType
    {
        public MGCrossRoadPoints.ArrowType arrowType;
        public GameObject arrow;
        public GameObject[] names;
        public int dirNum = 1;
    }

    public GameObject[] signBigCityNames;
    public MGInfoSignBoardType[] boards;
}

/*
 * A road object whose center comes from a stored field rather than its transform: that field gives
 * both its id and its center, and its spline's control points give its points. Its snapping, UV
 * and generation fields share names with those of MGRoadSettings.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class MGRoad : MGRoadObject
{
    private string Id = string.Empty;
    [Header("Debugowe")]
    public bool editable = true;
    /// <summary>
    /// roadIndex and roadHash start at -1, so the manager's HasHash(-1) matches any road still at
    /// that default.
    /// </summary>
    [DisableEdit]
    public int roadIndex = -1;
    [DisableEdit]
    public int roadHash = -1;

    [Tooltip("Nadpisanie nazwy gameObjectu drogi")]
    public string objectNameOverride = string.Empty;
    [Tooltip("Nadpisanie koloru gameObjectu drogi (wyswietlany w hierarchii)")]
    public Color debugColorOverride = Color.black;
    public bool showSideObjects = true;
    public bool showSigns = true;

    [Space]
    [Header("Co generowac")]
    public bool generateRoad = true;
    public bool generateMap = true;
    [DisableEdit]
    public MGRoadSettings currentSettings;
    [Tooltip("Powoduje blendowanie vertex colorow terenu przy snapowaniu 2 terenow")]
    public bool blendTerrainColorsOnSnapp = true;
    [Tooltip("Pokazuje wertex kolory terenu")]
    public bool showTerrainColors = false;
    [Tooltip("Jesli textura ma powtarzalny wzor to ile razy sie powtarza (np belki na torach)")]
    public float clampUVSegments = 8.0f;
    [Tooltip("Jak blisko siebie (m) musza byc drogi zeby sie zesnappowac")]
    public float roadSnapDistance = 1.0f;
    [Space]
    [Header("Ustawienia snapowania")]
    public bool snapYBegin = false;
    public bool snapYEnd = false;
    public bool snapZBegin = false;
    public bool snapZEnd = false;
    public bool clampUVsOnLastPoint = false;
    [Header("Jakies takie")]
    public Vector3 center = Vector3.zero;
    public CurvySpline spline;
    [HideInInspector]
    public MGRoadManager parentManager;
    [HideInInspector]
    public bool updateSpline = false;
    private bool initConnection = false;

    /// <summary>
    /// The id is built once from center and cached; moving center later leaves it as it was, so
    /// x=12, z=3 stays "12_3".
    /// </summary>
    public override string GetId()
    {
        if (Id == string.Empty)
        {
            Id = Mathf.RoundToInt(center.x).ToString() + "_" + Mathf.RoundToInt(center.z).ToString();
        }
        return Id;
    }

    /// <summary>
    /// Needs spline set; points are rebuilt in control point order, replacing the earlier list.
    /// </summary>
    public override void SetPoints()
    {
        points.Clear();
        foreach (var controlPoint in spline.ControlPoints)
        {
            points.Add(controlPoint.transform.position);
        }
    }

    public override Vector3 GetCenter()
    {
        return center;
    }
}

/*
 * A settings asset holding presets for road generation: mesh, prefab, terrain lines on each side,
 * snapping and UV options, sign links and shape values; the snapping, UV and generation fields
 * share names with MGRoad's.
 */
using UnityEngine;

public class MGRoadSettings : ScriptableObject
{
    /// <summary>
    /// Static, so Unity does not serialize it and all settings share one path.
    /// </summary>
    public static string savePath = "Assets/Road/Resources/RoadSettings/";

    public string debugName;
    public Color debugColor;

    public bool snapYBegin = false;
    public bool snapYEnd = false;
    public bool snapZBegin = false;
    public bool snapZEnd = false;
    public bool clampUVsOnLastPoint = false;
    public MGRoadSign[] signes;

    public Mesh originMesh;
    [Tooltip("Powoduje odbicie mesha wzgledem osi Z")]
    public bool mirrorMeshByZ = false;
    public GameObject roadPrefab;
    public Material overrideTerrainMat;
    public MGTerrainLine[] leftTerrain;
    public MGTerrainLine[] rightTerrain;
    public bool invertTerrainNormals;

    [Space(10)]
    public bool generateRoad = true;
    public bool generateMap = true;

    public bool blendTerrainColorsOnSnapp = true;

    [Tooltip("Jesli textura ma powtarzalny wzor to ile razy sie powtarza (np belki na torach)")]
    public float clampUVSegments = 8.0f;
    [Tooltip("Jak blisko siebie (m) musza byc drogi zeby sie zesnappowac")]
    public float roadSnapDistance = 1.0f;

    [ShowIf("mirrorMeshByZ", true)]
    public AnimationCurve middleGroundWidth = AnimationCurve.Linear(0, 0, 1, 50);
    /// <summary>
    /// Range only limits the inspector slider; values set from code are not clamped.
    /// </summary>
    [Range(1, 50)]
    public float angle = 5.0f;
    [Range(0, 10)]
    public float randomRange = 2.0f;

}

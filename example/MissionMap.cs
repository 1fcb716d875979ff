// The map of the mission board ("Missions" panel): a touch area that pans and pinch-zooms the
// map camera (MapPinchRect) and one marker per freight point and station (UIMissionPoint).
//
// Object names for commands: MissionsMap (MapPinchRect; pointer arguments x,y,dx,dy,id, with
// "call Input set_touchCount N" for the fingers held), MapPoint_<point asset name> (UIMissionPoint:
// "call MapPoint_KingsportYard:UIMissionPoint OnPointerClick 0,0").
using UnityEngine;

/// <summary>
/// Builds the board's map; the map camera is MapScene's "Map Camera".
/// </summary>
public static class MissionMap
{
    public static void Build(UIMissions board)
    {
        RectTransform map = UiPrefabs.Node(board.transform, "MissionsMap");
        map.sizeDelta = new Vector2(600f, 400f);
        map.gameObject.AddComponent<MapPinchRect>();
        map.gameObject.AddComponent<MapCameraRig>();
        foreach (MapMissionPoint point in Object.FindObjectsOfType<MapMissionPoint>())
        {
            Marker(map, point.missionPoint.name, board).freightPoint = point;
        }
        foreach (PasMapMissionPoint station in Object.FindObjectsOfType<PasMapMissionPoint>())
        {
            Marker(map, station.pasMissionPoint.name, board).station = station;
        }
    }

    static UIMissionPoint Marker(Transform map, string name, UIMissions board)
    {
        UIMissionPoint marker = UiPrefabs.Add<UnityEngine.UI.Image>(map, "MapPoint_" + name).gameObject.AddComponent<UIMissionPoint>();
        marker.board = board;
        return marker;
    }
}

/// <summary>
/// Moves the map camera as the map events ask: a drag of one pixel pans it by metresPerPixel
/// (the map follows the finger), a pinch lowers or raises it by zoomPerUnit per unit, within
/// minHeight..maxHeight.
/// </summary>
public class MapCameraRig : MonoBehaviour
{
    public float metresPerPixel = 2f;
    public float zoomPerUnit = 0.05f;
    public float minHeight = 100f;
    public float maxHeight = 2000f;

    Transform MapCamera
    {
        get { return CameraManager.Instance.mapCamera.transform; }
    }

    void OnEnable()
    {
        GameEvents.OnMoveMapCamera += Move;
        GameEvents.OnZoomMapCamera += Zoom;
    }

    void OnDisable()
    {
        GameEvents.OnMoveMapCamera -= Move;
        GameEvents.OnZoomMapCamera -= Zoom;
    }

    void Move(Vector2 movement)
    {
        MapCamera.position -= new Vector3(movement.x, 0f, movement.y) * metresPerPixel;
    }

    void Zoom(float pinch)
    {
        Vector3 position = MapCamera.position;
        position.y = Mathf.Clamp(position.y + pinch * zoomPerUnit, minHeight, maxHeight);
        MapCamera.position = position;
    }
}

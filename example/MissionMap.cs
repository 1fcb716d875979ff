// The map of the mission board ("Missions" panel): a touch area that pans and pinch-zooms the
// map camera (MapPinchRect; CameraManager moves it) and one marker per freight point and station
// (UIMissionPoint; GameController colours them).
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

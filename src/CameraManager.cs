using Jalnovio;
using UnityEngine;

/// <summary>
/// Holds the game camera and the camera that renders the map, and moves the map camera as the map
/// events ask: a drag of one pixel pans it by metresPerPixel (the map follows the finger), a pinch
/// lowers or raises it by zoomPerUnit per unit, within minHeight..maxHeight, and a selected city
/// brings it over that city's marked point.
/// </summary>
public class CameraManager : Singleton<CameraManager>
{
    public Camera mainCamera;
    public Camera mapCamera;
    public float metresPerPixel = 2f;
    public float zoomPerUnit = 0.05f;
    public float minHeight = 100f;
    public float maxHeight = 2000f;

    void OnEnable()
    {
        GameEvents.OnMoveMapCamera += Move;
        GameEvents.OnZoomMapCamera += Zoom;
        GameEvents.OnCitySelected += CitySelected;
    }

    void OnDisable()
    {
        GameEvents.OnMoveMapCamera -= Move;
        GameEvents.OnZoomMapCamera -= Zoom;
        GameEvents.OnCitySelected -= CitySelected;
    }

    void Move(Vector2 movement)
    {
        mapCamera.transform.position -= new Vector3(movement.x, 0f, movement.y) * metresPerPixel;
    }

    void Zoom(float pinch)
    {
        Vector3 position = mapCamera.transform.position;
        position.y = Mathf.Clamp(position.y + pinch * zoomPerUnit, minHeight, maxHeight);
        mapCamera.transform.position = position;
    }

    void CitySelected(IMissionPointObject city)
    {
        UIMissionPoint marker = Singleton<GameController>.Instance.uiMissionPoints.Find(m => m.Point == city);
        if (marker != null)
        {
            Vector3 point = marker.MapPoint.position;
            mapCamera.transform.position = new Vector3(point.x, mapCamera.transform.position.y, point.z);
        }
    }
}

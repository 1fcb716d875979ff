using Jalnovio;
using UnityEngine;

/// <summary>
/// Holds the game camera and the camera that renders the map.
/// </summary>
public class CameraManager : Singleton<CameraManager>
{
    public Camera mainCamera;
    public Camera mapCamera;
}

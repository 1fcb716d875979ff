using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the main camera and holds the current view mode. The mode button switches between the
/// driver's view and the outside view; the step buttons move the camera along the player's train.
/// </summary>
public class CamSwitch : MonoBehaviour
{
    public enum CamMode
    {
        DRIVER,
        STATION,
        OUTSIDE
    }

    public CamMode camMode;
    int vehicle;

    void OnEnable()
    {
        HUDEvents.OnCameraChangeMode += ChangeMode;
        HUDEvents.OnCameraMove += Move;
    }

    void OnDisable()
    {
        HUDEvents.OnCameraChangeMode -= ChangeMode;
        HUDEvents.OnCameraMove -= Move;
    }

    void ChangeMode(bool value)
    {
        camMode = camMode == CamMode.DRIVER ? CamMode.OUTSIDE : CamMode.DRIVER;
        HUDEvents.Instance.CameraChangedMode(camMode);
    }

    /// <summary>
    /// The camera keeps its place relative to the vehicle it follows: its local pose is kept.
    /// </summary>
    void Move(HUDEvents.CamMoveType type)
    {
        List<RailVehicle> vehicles = GameController.Instance.CurrentTrainSquad.vechicles;
        if (type == HUDEvents.CamMoveType.FIRST)
            vehicle = 0;
        else if (type == HUDEvents.CamMoveType.PREV)
            vehicle--;
        else if (type == HUDEvents.CamMoveType.NEXT)
            vehicle++;
        else
            vehicle = vehicles.Count - 1;
        vehicle = Mathf.Clamp(vehicle, 0, vehicles.Count - 1);
        transform.SetParent(vehicles[vehicle].Body.transform, false);
    }
}

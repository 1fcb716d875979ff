using UnityEngine;

/// <summary>
/// Sits on the main camera and holds the current view mode.
/// </summary>
public class CamSwitch : MonoBehaviour
{
    public enum CamMode
    {
        DRIVER,
        STATION
    }

    public CamMode camMode;
}

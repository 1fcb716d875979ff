using UnityEngine;

/// <summary>
/// A switch in the scene. Its connection must be the same object the lanes hold as
/// StartConnection/EndConnection, so setting connection.currentInternalIndex throws the switch.
/// </summary>
public class RailwaySwitch : MonoBehaviour
{
    public RailwaySwitchConnection connection;
}

using UnityEngine;

/// <summary>
/// Holds the zones around railway switchers in which no AI train is spawned (see
/// TrainAiManager.switcherZones).
/// </summary>
public class AiTrainsSwitchersZonesManager : MonoBehaviour
{
    /// <summary>
    /// A circle in track space (the stream offset is not taken off).
    /// </summary>
    [System.Serializable]
    public class Zone
    {
        public Vector3 position;
        public float radius;
    }
}

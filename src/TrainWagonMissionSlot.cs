using UnityEngine;

/// <summary>
/// Links a spawned vehicle to its entry in the profile; set by GameController.SpawnTrain.
/// </summary>
public class TrainWagonMissionSlot : MonoBehaviour
{
    public PlayerRailVehicle playerVehicle;
}

using UnityEngine;

/// <summary>
/// A mission marker on the map (GameController.LogMissionPoint keeps the list).
/// </summary>
public class UIMissionPoint : MonoBehaviour
{
}

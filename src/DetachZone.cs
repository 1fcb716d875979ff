using UnityEngine;

/// <summary>
/// Marks the area next to a turntable where wagons are left behind.
/// </summary>
public class DetachZone : MonoBehaviour
{
}

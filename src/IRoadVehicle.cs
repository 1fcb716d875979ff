using UnityEngine;

/// <summary>
/// A vehicle on the road lanes (AI car, its trailer, the player's car), as other vehicles and the
/// lanes see it.
/// </summary>
public interface IRoadVehicle
{
    Vector3 GetPosition();

    Vector3 GetForward();

    Vector3 GetVelocity();

    float GetSpeed();

    MGAiLane GetCurrentLane();

    bool GetIsActive();

    bool IsPlayer();

    /// <summary>
    /// True while the vehicle is overtaking or returning to its lane.
    /// </summary>
    bool IsOvertakingVehicle();
}

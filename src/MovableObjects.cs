using Jalnovio;
using UnityEngine;

/// <summary>
/// Root of the objects that follow the floating origin (free and AI squads, navigation lines): it
/// sits at -MGStreamManager.positionOffset, so children keep track positions as local positions.
/// </summary>
public class MovableObjects : Singleton<MovableObjects>
{
    /// <summary>
    /// Reparents keeping the world pose.
    /// </summary>
    public static void AttachTransform(Component component)
    {
        component.transform.SetParent(Instance.transform, true);
    }

    void LateUpdate()
    {
        transform.position = -MGStreamManager.positionOffset;
    }
}

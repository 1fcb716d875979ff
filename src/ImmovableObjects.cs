using UnityEngine;

/// <summary>
/// Objects that must not follow the floating origin, such as the controlled train, which sets the
/// origin itself. They sit at the scene root.
/// </summary>
public static class ImmovableObjects
{
    /// <summary>
    /// Moves the object to the scene root, keeping its world pose.
    /// </summary>
    public static void AttachTransform(Component component)
    {
        component.transform.SetParent(null, true);
    }
}

using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Returns a transform taken into another parent (the turntable) to where ImmovableObjects
    /// keeps the controlled train.
    /// </summary>
    public static void AttachTransform(this Transform transform)
    {
        ImmovableObjects.AttachTransform(transform);
    }
}

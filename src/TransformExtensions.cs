using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Puts a transform taken into another parent (the turntable) back where ImmovableObjects
    /// keeps the controlled train.
    /// </summary>
    public static void AttachTransform(this Transform transform)
    {
        ImmovableObjects.AttachTransform(transform);
    }
}

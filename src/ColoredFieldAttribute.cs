using UnityEngine;

/// <summary>
/// Inspector hint: the field is drawn in the given colour. The drawer is editor code and is not
/// part of this build.
/// </summary>
public class ColoredFieldAttribute : PropertyAttribute
{
    public ColoredFieldAttribute(float r, float g, float b)
    {
    }
}

using UnityEngine;

/// <summary>
/// Inspector hint: a note shown above the field. The drawer is editor code and is not part of
/// this build.
/// </summary>
public class InfoDecoratorAttribute : PropertyAttribute
{
    public InfoDecoratorAttribute(string info)
    {
    }
}

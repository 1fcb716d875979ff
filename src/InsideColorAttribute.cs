using UnityEngine;

/// <summary>
/// Inspector hint: the field is drawn inside the colour of the named field. The drawer is editor
/// code and is not part of this build.
/// </summary>
public class InsideColorAttribute : PropertyAttribute
{
    public InsideColorAttribute(string colorFieldName, int size, bool b)
    {
    }
}

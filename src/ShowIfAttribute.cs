using UnityEngine;

/// <summary>
/// Inspector hint: the field is shown only while the named field has the given value. The drawer
/// is editor code and is not part of this build.
/// </summary>
public class ShowIfAttribute : PropertyAttribute
{
    public ShowIfAttribute(string fieldName, bool value)
    {
    }
}

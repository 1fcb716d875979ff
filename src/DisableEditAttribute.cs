using UnityEngine;

/// <summary>
/// Inspector hint: the field is shown read-only. The drawer is editor code and is not part of
/// this build.
/// </summary>
public class DisableEditAttribute : PropertyAttribute
{
}

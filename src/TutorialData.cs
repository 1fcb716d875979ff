using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tutorial step, found by id.
/// </summary>
public class TutorialData : ScriptableObject
{
    public string id;
    /// <summary>
    /// Set when the step is shown; a shown step is not shown again.
    /// </summary>
    public bool Displayed;
    /// <summary>
    /// Screen areas the step highlights.
    /// </summary>
    public List<TutorialRect> rects;
}

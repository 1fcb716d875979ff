using UnityEngine;

/// <summary>
/// A highlighted area of a tutorial step, following a UI element.
/// </summary>
[System.Serializable]
public class TutorialRect
{
    public RectTransform gameObjectToFollow;
}

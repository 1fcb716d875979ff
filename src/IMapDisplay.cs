using UnityEngine;

/// <summary>
/// A panel that shows a map in a RenderTextureDisplay and takes clicks on it.
/// </summary>
public interface IMapDisplay
{
    /// <summary>
    /// point is the clicked pixel of the map texture.
    /// </summary>
    void SelectItem(Vector2 point);
}

using UnityEngine;

/// <summary>
/// Floating origin. Track positions are kept in world units, and a scene position is the track
/// position minus positionOffset. The controlled train moves the offset with its body, so the
/// player stays near the scene origin.
/// </summary>
public class MGStreamManager : MonoBehaviour
{
    static MGStreamManager _instance;

    public static Vector3 positionOffset;

    /// <summary>
    /// Set once the first offset is known; track to scene conversions are valid from then on.
    /// </summary>
    public bool initState;

    public static MGStreamManager GetInstance()
    {
        if (_instance == null)
            _instance = FindObjectOfType<MGStreamManager>();
        return _instance;
    }

    public void SetOffset(Vector3 offset)
    {
        positionOffset = offset;
        initState = true;
    }

    /// <summary>
    /// Debug teleport: moves the origin to a track position.
    /// </summary>
    public void DebugSetPosition(Vector3 position)
    {
        SetOffset(position);
    }

    /// <summary>
    /// Called when the game world is left: nothing is streamed in any more, so the origin waits
    /// for a new offset. The flag (false from src) has no use without streamed scenes.
    /// </summary>
    public void UnloadAssets(bool b)
    {
        initState = false;
        Resources.UnloadUnusedAssets();
    }
}

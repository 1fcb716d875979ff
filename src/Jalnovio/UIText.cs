namespace Jalnovio
{
    /// <summary>
    /// The game's label component; a UI Text.
    /// </summary>
    public class UIText : UnityEngine.UI.Text
    {
    }
}

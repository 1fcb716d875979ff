/// <summary>
/// Base of the game-map panels; the life cycle is Jalnovio.BasePanel's.
/// </summary>
public class SimplePanel : Jalnovio.BasePanel
{
}

using System.Collections.Generic;

/// <summary>
/// Base of the game-map panels: opening shows the panel (its subclasses only hide themselves) and
/// closing hides it.
/// </summary>
public class SimplePanel : Jalnovio.BasePanel
{
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        gameObject.SetActive(true);
    }

    public override void Close()
    {
        gameObject.SetActive(false);
    }
}

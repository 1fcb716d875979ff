using UnityEngine.UI;

/// <summary>
/// A ModalWindow button that also shows a price. In the prefab the label Text must come before
/// the price Text, since AddButton writes the label to the first Text.
/// </summary>
public class ModalWindowButtonWithPrice : Button
{
    public Text price;
}

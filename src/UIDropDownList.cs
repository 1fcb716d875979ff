using UnityEngine;

/// <summary>
/// The folding list of taken jobs in the pause panel.
/// </summary>
public class UIDropDownList : MonoBehaviour
{
}

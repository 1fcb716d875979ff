using UnityEngine;

/// <summary>
/// Something the player pays for. coinPrice is the price in coins (for a gem pack bought with
/// real money: the number of gems it gives), gemPrice the price in gems; packName and
/// formatedPrice are shown on store packs. The asset's name is its app-store product id.
/// </summary>
[CreateAssetMenu(menuName = "Inapp")]
public class Inapp : ScriptableObject
{
    public string packName;
    public string formatedPrice;
    public int coinPrice;
    public int gemPrice;
}

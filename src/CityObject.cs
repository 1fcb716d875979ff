using UnityEngine;

/// <summary>
/// A city on the map; freight mission points name the city they belong to.
/// </summary>
[CreateAssetMenu(menuName = "City")]
public class CityObject : ScriptableObject
{
}

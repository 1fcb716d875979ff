using UnityEngine;

/// <summary>
/// Game-wide configuration asset held by GameController: what a new profile starts with, the
/// store products, the scale of the map and the links shown in the credits.
/// </summary>
[CreateAssetMenu(menuName = "EnvironmentConfiguration")]
public class EnvironmentConfiguration : ScriptableObject
{
    public int startCoinsValue;
    public int startGemsValue;
    public StoreConfiguration store = new StoreConfiguration();

    /// <summary>
    /// Scene units per real metre: a navigation distance / 1000 / realUnitsRatio gives real km.
    /// </summary>
    public float realUnitsRatio = 1f;
    public int timeOffset;

    public string devPage;
    public string homepage;
    public string supportEmail;
    public string fanpageUrl;
    public string rateUrlAndroid;
}

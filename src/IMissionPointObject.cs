/// <summary>
/// Marks the mission point assets (freight points and passenger stations), so both kinds can be
/// listed together, for example on the map.
/// </summary>
public interface IMissionPointObject
{
}

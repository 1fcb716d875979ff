namespace Jalnovio.RailwayJunctionSystem
{
    /// <summary>
    /// Keeps the namespace, which PlayerSquad.cs imports, in existence. The junction types
    /// themselves are global, since files that do not import this namespace use them.
    /// </summary>
    internal static class RailwayJunctionSystemMarker
    {
    }
}

using System.Collections.Generic;
using Jalnovio;

/// <summary>
/// Track lengths and driving times measured between freight mission points, used to price and
/// time freight jobs.
/// </summary>
public class MeasurementData : Singleton<MeasurementData>
{
    /// <summary>
    /// The measured route between two mission points; it serves both directions.
    /// </summary>
    [System.Serializable]
    public class MeasurementDataCell
    {
        public MissionPointObject from;
        public MissionPointObject to;
        /// <summary>
        /// Track length in scene units.
        /// </summary>
        public float totalLength;
        /// <summary>
        /// Driving time in seconds when running at the switchers' speed limits.
        /// </summary>
        public float timeFromSwitcherSpeedLimits;
    }

    public List<MeasurementDataCell> cells = new List<MeasurementDataCell>();

    /// <summary>
    /// False, with cell null, when the route between the two points was not measured.
    /// </summary>
    public bool GetData(MissionPointObject from, MissionPointObject to, out MeasurementDataCell cell)
    {
        foreach (MeasurementDataCell item in cells)
        {
            if ((item.from == from && item.to == to) || (item.from == to && item.to == from))
            {
                cell = item;
                return true;
            }
        }
        cell = null;
        return false;
    }
}

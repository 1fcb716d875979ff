/*
 * Fills one row of a passenger job's schedule from missionElement: the station name, relative time
 * and relative distance. missionElement and the three Text fields must be set before Build, and
 * Build must be called again to refresh the row.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stop of a passenger job's schedule.
/// </summary>
public class PasMissionScheduleBox : MonoBehaviour
{
    public Text stationNameUI;
    public Text timeUI;
    public Text distanceUI;
    public PasMissionElement missionElement;

    public void Build()
    {
        stationNameUI.text = missionElement.station.stationName;
        timeUI.text = missionElement.GetFormattedRelativeTime();
        distanceUI.text = missionElement.GetFormattedRelativeDistance();
    }
}

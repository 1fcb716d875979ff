using Jalnovio;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A mission marker on the map of the mission board, for a freight point or a passenger station
/// (GameController.LogMissionPoint keeps the list while it is shown). A click shows that point's
/// jobs on the board.
/// </summary>
public class UIMissionPoint : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// The freight point marked, or null for a station.
    /// </summary>
    public MapMissionPoint freightPoint;

    public PasMapMissionPoint station;

    public UIMissions board;

    /// <summary>
    /// The point's asset (as the board's events name it) and its object on the map.
    /// </summary>
    public IMissionPointObject Point
    {
        get { return station != null ? (IMissionPointObject)station.pasMissionPoint : freightPoint.missionPoint; }
    }

    public Transform MapPoint
    {
        get { return station != null ? station.transform : freightPoint.transform; }
    }

    void OnEnable()
    {
        Singleton<GameController>.Instance.LogMissionPoint(this);
    }

    void OnDisable()
    {
        Singleton<GameController>.Instance.LogOutMissionPoint(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (station != null)
        {
            board.DisplayPasMissions(Singleton<GameController>.Instance.pasMissionPointList.IndexOf(station.pasMissionPoint));
        }
        else
        {
            board.DisplayFreightMissions(Singleton<GameController>.Instance.missionPointList.IndexOf(freightPoint.missionPoint));
        }
    }
}

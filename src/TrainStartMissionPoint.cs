/*
 * Marks the track where a freight mission is loaded. SetSlot attaches a mission and starts a
 * marker blinking every two seconds. While a mission is attached, trigger enter and exit on layer
 * 18 update a count. When the locomotive stops with more than two counted, TrainReadyForLoad is
 * raised, and a load or cancel event for that mission clears the slot.
 */
using UnityEngine;

using Jalnovio;

public class TrainStartMissionPoint : MonoBehaviour
{
    public MissionSlot missionSlot;
    public GameObject marker;

    public int wagonsOnTrack = 0;

    private GUIContent content;

    void OnEnable()
    {
        TrainEvents.OnLocoStopMoving += TrainStopMoving;
        // Both a finished load and a cancellation clear this point, since ClearSlot checks only
        // that the mission matches.
        GameEvents.OnTrainLoaded += ClearSlot;
        GameEvents.OnCancelFreightMission += ClearSlot;
    }

    void OnDisable()
    {
        TrainEvents.OnLocoStopMoving -= TrainStopMoving;
        GameEvents.OnTrainLoaded -= ClearSlot;
        GameEvents.OnCancelFreightMission -= ClearSlot;
    }

    void TrainStopMoving()
    {
        // Requires more than two counted entries.
        if (wagonsOnTrack > 2 && missionSlot != null)
        {
            GameEvents.Instance.TrainReadyForLoad(missionSlot);
        }
    }

    public void SetSlot(MissionSlot mission)
    {
        missionSlot = mission;
        // A delay of 0 and a rate of 2 toggle the marker now and then every two seconds.
        InvokeRepeating("ActivateMarker", 0f, 2.0f);
        content = new GUIContent("Mission Start:\n" + mission.product.productName + "\n" + mission.missionPoint.pointName);
    }
    public void ClearSlot(MissionSlot mission)
    {
        if (mission == missionSlot)
        {
            missionSlot = null;
            DeactivateMarker();
            content = null;
            wagonsOnTrack = 0;
        }
    }

    void ActivateMarker()
    {
        if (marker.activeSelf == true)
        {
            marker.SetActive(false);
        }
        else
        {
            marker.SetActive(true);
        }
    }

    void DeactivateMarker()
    {
        // Stops the repeating ActivateMarker call before hiding the marker.
        CancelInvoke();
        marker.SetActive(false);
    }

    private void OnTriggerEnter(Collider collider)
    {
        // With no mission attached the count is reset instead of tracked, so nothing counted
        // before SetSlot carries over.
        if (missionSlot == null)
        {
            wagonsOnTrack = 0;
            return;
        }

        // Every layer-18 collider counts, whatever mission it belongs to; a wagon with two such
        // colliders adds 2.
        if (collider.gameObject.layer == 18)
        {
            wagonsOnTrack++;
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (missionSlot == null)
        {
            wagonsOnTrack = 0;
            return;
        }

        if (collider.gameObject.layer == 18)
        {
            wagonsOnTrack--;
        }
        // Clamped at zero in case exits outnumber counted entries.
        if (wagonsOnTrack < 0)
            wagonsOnTrack = 0;
    }
}

/*
 * Marks the track where a freight mission's wagons are delivered and detects when the train is
 * ready to detach. A mission is attached with SetSlot, or with SetInactiveEndMissionSlot and later
 * activated by the OnTrainLoaded event; while active, a marker blinks every two seconds. Trigger
 * enter and exit on layer 18 count the wagons that belong to this mission. When the locomotive
 * stops with all of them inside, the mission becomes the profile's current one and
 * FreightTrainReadyForDetach is raised. Completion or cancellation events clear the slot, stop the
 * blinking and reset the counters.
 */
using System.Collections.Generic;
using UnityEngine;

using Jalnovio;

public class TrainEndMissionPoint : MonoBehaviour
{
    public MissionSlot missionSlot;
    public GameObject marker;
    /// <summary>
    /// Number of this mission's wagons now inside the trigger, kept at zero or above.
    /// </summary>
    public int wagonsOnTrack = 0;
    /// <summary>
    /// The collider object of the last matching wagon that entered.
    /// </summary>
    public GameObject wagon;

    BoxCollider missionTrigger;

    /// <summary>
    /// Label text, rebuilt whenever the mission or the wagon count changes.
    /// </summary>
    private GUIContent content;

    public void SetSlot(MissionSlot mission)
    {
        missionSlot = mission;
        // A delay of 0 and a rate of 2 call ActivateMarker now and then every two seconds, so the
        // marker is shown for two seconds, hidden for two, and so on.
        InvokeRepeating("ActivateMarker", 0f, 2.0f);
        content = new GUIContent("Mission End:\n" + mission.product.productName + "\n" + missionSlot.destination.pointName);
    }

    public void SetInactiveEndMissionSlot(MissionSlot mission)
    {
        missionSlot = mission;

        // With the collider off, no wagons are counted until TrainLoaded re-enables it for this
        // mission.
        BoxCollider col = GetComponent<BoxCollider>();
        col.enabled = false;
    }

    private void TrainLoaded(MissionSlot freightMission)
    {
        // Only the matching mission reactivates the point. missionTrigger is assigned in Start, so
        // this relies on Start having run.
        if (freightMission == missionSlot)
        {
            missionTrigger.enabled = true;
            InvokeRepeating("ActivateMarker", 0f, 2.0f);
            content = new GUIContent("Mission End:\n" + missionSlot.product.productName + "\n" + missionSlot.destination.pointName);
        }
    }
    public void ClearSlot(MissionSlot mission)
    {
        // Missions other than the current one are ignored. Clearing resets the counters, so the
        // next mission starts from zero.
        if(mission == missionSlot)
        {
            missionSlot = null;
            DeactivateMarker();
            content = null;
            wagonsOnTrack = 0;
            wagon = null;
        }
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps the static events from
        // calling a disabled or destroyed point.
        TrainEvents.OnLocoStopMoving += TrainStopMoving;
        GameEvents.OnFreightMissionCompleted += EndMission;
        GameEvents.OnCancelFreightMission += ClearSlot;
        GameEvents.OnTrainLoaded += TrainLoaded;
    }

    void OnDisable()
    {
        TrainEvents.OnLocoStopMoving -= TrainStopMoving;
        GameEvents.OnFreightMissionCompleted -= EndMission;
        GameEvents.OnCancelFreightMission -= ClearSlot;
        GameEvents.OnTrainLoaded -= TrainLoaded;
    }

    void TrainStopMoving()
    {
        if (missionSlot == null)
            return;

        // A mission already in the TrainEmpty state is not offered for detaching again.
        if (missionSlot.missionState == MissionSlot.MissionState.TrainEmpty)
            return;

        // Every wagon carrying the mission must stand in the trigger; with fewer the stop is ignored.
        if (wagonsOnTrack == 0 || wagonsOnTrack < missionSlot.GetMissionWagonsCount())
            return;

        // Set before the event is raised, so its handlers run with missionNow already pointing at
        // this mission.
        GameController.Instance.currentProfile.missionNow = missionSlot;

        Debug.Log("Train ready for detach!");
        GameEvents.Instance.FreightTrainReadyForDetach();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The first child is taken as the marker, replacing any value assigned in the Inspector.
        marker = transform.GetChild(0).gameObject;
        missionTrigger = GetComponent<BoxCollider>();
    }

    void ActivateMarker()
    {
        // Each call flips the marker's active state.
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
        // CancelInvoke with no arguments stops every pending Invoke on this component, including
        // the repeating ActivateMarker.
        CancelInvoke();
        marker.SetActive(false);
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!CheckTrigger(collider))
            return;

        TrainWagonMissionSlot cart = collider.GetComponentInParent<TrainWagonMissionSlot>();
        if (cart == null)
            return;

        // Locomotives are skipped, so only wagons are counted.
        if (cart.playerVehicle.IsLoco() == true)
            return;

        // Only wagons assigned to this mission count. For a three-wagon mission with two inside,
        // the label reads 2 / 3.
        if (missionSlot == ((PlayerWagon)cart.playerVehicle).mission)
        {
            wagonsOnTrack++;
            wagon = collider.gameObject;

            content = new GUIContent("Mission End:\n" + missionSlot.product.productName + "\n" + wagonsOnTrack + " / " + missionSlot.GetMissionWagonsCount());
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (!CheckTrigger(collider))
            return;

        TrainWagonMissionSlot cart = collider.GetComponentInParent<TrainWagonMissionSlot>();
        if (cart == null)
            return;

        if (cart.playerVehicle.IsLoco() == true)
            return;

        if (missionSlot == ((PlayerWagon)cart.playerVehicle).mission)
        {
            wagonsOnTrack--;
            // Clamped at zero in case exits outnumber counted entries.
            if (wagonsOnTrack < 0)
                wagonsOnTrack = 0;

            content = new GUIContent("Mission End:\n" + missionSlot.product.productName + "\n" + wagonsOnTrack + " / " + missionSlot.GetMissionWagonsCount());
        }
    }

    private bool CheckTrigger(Collider collider)
    {
        if (missionSlot == null)
            return false;

        // Only colliders on layer 18 take part in counting.
        if (collider.gameObject.layer != 18)
            return false;

        return true;
    }

    /// <summary>
    /// Logs an error on each call. Then, when all mission wagons are counted and the wagon's squad
    /// has no locomotives, it removes the mission from its point, destroys every player squad and
    /// opens the MissionCompleted panel.
    /// </summary>
    private void Check(TrainSquad a, TrainSquad b)
    {
        Debug.LogError("Obsolete!");

        if (wagon == null)
            return;

        if (missionSlot == null)
            return;

        TrainSquad newSquad = wagon.GetComponentInParent<TrainSquad>();
        if (newSquad.onlyLocomotives.Count > 0)
            return;

        if (missionSlot.GetMissionWagonsCount() > wagonsOnTrack)
            return;

        missionSlot.missionPoint.slots.Remove(missionSlot);
        missionSlot = null;
        wagon = null;
        wagonsOnTrack = 0;
        DeactivateMarker();

        foreach (PlayerSquad sq in GameController.Instance.currentProfile.playerSquads)
        {
            Destroy(sq.trainSquad.gameObject);
            Debug.Log("Destroy other squad");
        }

        Dictionary<string, object> options = new Dictionary<string, object>(2);
        options.Add("misjaTowarowa", missionSlot);
        options.Add("misjaPasazerska", null);

        PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("MissionCompleted"), options);
    }

    private void EndMission(MissionSlot freightMission)
    {
        // Reacts only to completion of this point's own mission: it removes the mission from its
        // mission point's slots and resets the point.
        if( missionSlot == freightMission)
        {
            missionSlot.missionPoint.slots.Remove(missionSlot);
            missionSlot = null;
            wagon = null;
            wagonsOnTrack = 0;
            DeactivateMarker();

            Debug.Log("End mission: " + freightMission.product.productName);
        }
    }


}

/*
 * Shows a train's fuel as an image fill, refreshed on each time-changed event and when a player
 * train spawns.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;
using UnityEngine.EventSystems;

public class TrainFuelItem : MonoBehaviour {
    public Image slider;
    public TrainFuel train;

    public void OnEnable() {
        GameEvents.OnTimeChanged += FuelUpdate;
        TrainEvents.OnPlayerTrainSpawn += FuelReset;
    }

    public void OnDisable() {
        GameEvents.OnTimeChanged -= FuelUpdate;
        TrainEvents.OnPlayerTrainSpawn -= FuelReset;
    }

    void FuelReset(TrainSquad squad) {
        FuelUpdate();
    }

    void FuelUpdate() {
        if (slider == null || train == null) {
            Debug.Log("Fuel update error!");
            return;
        }
        // The fill is the fuel fraction; for example, 30 of 120 gives 0.25.
        slider.fillAmount = train.currentFuel / train.maxFuel;
    }
}

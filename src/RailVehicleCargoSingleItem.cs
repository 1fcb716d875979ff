/*
 * Shows one vehicle of the player's train in the freight loading screen. A loco row shows power,
 * top speed and starting effort. A wagon row shows cargo name and weight, plus a load button that
 * is hidden when the wagon cannot take the mission's product, is full, or the train is already
 * loaded. Holding the load or unload button repeats a transfer of cargoPart units every 0.2 real
 * seconds through uIFreightMissionBegin and refreshes the cargo text after each step.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalnovio;
using UnityEngine.EventSystems;
using System.Timers;

public class RailVehicleCargoSingleItem : MonoBehaviour {

    public Text                     railVehicleName;
    public Text                     cargoLabel;
    public Text                     cargoName;
    public Text                     cargoWeight;
    public Button                   unloadCargoButton;
    public Button                   loadCargoButton;
    public UIFreightMissionBegin    uIFreightMissionBegin;

    public RectTransform            LocoInfoContainer;
    public Text                     LocoPowerValue;
    public Text                     LocoSpeedValue;
    public Text                     LocoEffortValue;

    public Image                    icon;    

    public PlayerRailVehicle        wagon;

    private string cargoMaxCapacityText;


    /// <summary>
    /// Amount moved per load or unload step.
    /// </summary>
    private float cargoPart = 10f;

    public void Build() {
        railVehicleName.text = wagon.railVehicleSO.modelName;

        // Locos return early, so the PlayerWagon casts below only run for wagons.
        if (wagon.IsLoco()) {
            ShowCargoInfo(false);
            ShowCargoButtons(false);
            ShowLocoInfo(true);

            icon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", wagon.railVehicleSO.iconName);
            return;
        }

        if (!((PlayerWagon)wagon).CanCarryProduct(uIFreightMissionBegin.productSO)) {
            ShowCargoButtons(false);
        }

        if (!((PlayerWagon)wagon).DoesProductFitToMission(uIFreightMissionBegin.mission)) {
            ShowCargoButtons(false);
        }

        if (((PlayerWagon)wagon).IsFull() || uIFreightMissionBegin.CheckIfTrainLoaded()) {
            ShowCargoButtons(false);
        }
        UpdateCargoInfo();
        icon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", wagon.railVehicleSO.iconName);
    }

    /// <summary>
    /// Loops until the wagon is full or the whole train counts as loaded, then hides this row's
    /// load button and, if the train is loaded, redisplays the mission panel.
    /// WaitForSecondsRealtime keeps the pace independent of Time.timeScale.
    /// </summary>
    IEnumerator LoadCargo() {
        while (!((PlayerWagon)wagon).IsFull() && !uIFreightMissionBegin.CheckIfTrainLoaded()) {
            uIFreightMissionBegin.LoadCargoFromStationToWagon((PlayerWagon)wagon, uIFreightMissionBegin.productSO, cargoPart, uIFreightMissionBegin.mission);
            UpdateCargoInfo();
            yield return new WaitForSecondsRealtime(0.2f);
        }
        loadCargoButton.gameObject.SetActive(false);

        if (uIFreightMissionBegin.CheckIfTrainLoaded()) {
            uIFreightMissionBegin.Display();
        }
    }

    void UnloadCargo() {
        if (((PlayerWagon)wagon).IsEmpty()) {
            return;
        }

        uIFreightMissionBegin.UnloadCargoFromWagonToStation((PlayerWagon)wagon, uIFreightMissionBegin.productSO, cargoPart, uIFreightMissionBegin.mission);
        UpdateCargoInfo();
    }

    public void LoadCargoButtonDown(bool down) {
        // Stopping first means a second press never runs two load loops at once, and a release
        // (down false) simply ends the current loop.
        StopAllCoroutines();
        if (down) {
            StartCoroutine(LoadCargo());
        }
    }

    public void UnloadCargoButtonDown(bool down) {
        // Unloading follows the same pattern with InvokeRepeating: the first call comes
        // immediately, then one every 0.2 s until release cancels it.
        CancelInvoke();
        if (down) {
            InvokeRepeating("UnloadCargo", 0f, 0.2f);
        }
    }


    public void UpdateCargoInfo() {
        string partString = string.Empty;
        cargoMaxCapacityText = ((PlayerWagon)wagon).GetCapacity().ToString();

        if (((PlayerWagon)wagon).IsEmpty()) {
            cargoName.text = "Empty";
            // Single-part products are shown as 0 or 1 out of 1 rather than in tonnes; otherwise,
            // for example, 30 of capacity 60 reads "30 / 60 T".
            if (uIFreightMissionBegin.productSO.onePart) {
                cargoWeight.text = "0 / 1";
            } else {
                cargoWeight.text = "0 / " + cargoMaxCapacityText + " T";
            }
        } else {
            if (uIFreightMissionBegin.productSO.onePart) {
                cargoWeight.text = "1 / 1";
            } else {
                cargoWeight.text = ((PlayerWagon)wagon).currentProductAmount.ToString() + " / " + cargoMaxCapacityText + " T";
            }
            cargoName.text = ((PlayerWagon)wagon).GetCurrentProductName();
        }
    }

    public void ShowCargoInfo(bool show) {
        cargoLabel.gameObject.SetActive(show);
        cargoName.gameObject.SetActive(show);
        cargoWeight.gameObject.SetActive(show);
    }

    public void ShowCargoButtons(bool show) {
        loadCargoButton.gameObject.SetActive(show);
    }

    void ShowLocoInfo(bool show) {
        LocoInfoContainer.gameObject.SetActive(show);
        if (show) {
            LocoPowerValue.text = ((LocoObject)wagon.railVehicleSO).power + " HP";
            // Speed is converted to miles per hour only when the units setting is exactly "miles".
            if (GameSettings.GetInstance().GetUnits() == "miles") {
                LocoSpeedValue.text = UnitsUtils.Km_to_Miles(((LocoObject)wagon.railVehicleSO).maxSpeed) + " MPH";
            } else {
                LocoSpeedValue.text = ((LocoObject)wagon.railVehicleSO).maxSpeed + " km/h";
            }            
            LocoEffortValue.text = ((LocoObject)wagon.railVehicleSO).tractiveEffortStart + " kN";
        }
    }

}

/*
 * Tracks diesel fuel for the player loco. On enable it loads the amount from the loco, filling the
 * tank on a new profile, and it burns fuel on each game-time change. Consumption comes from a
 * throttle-indexed table scaled by consumptionFactor, the perks factor and 1/60. An empty tank
 * disables the engine once; RefuelTrain enables it again when the loco reports fuel.
 */
using Jalnovio;
using UnityEngine;

public class TrainFuel : MonoBehaviour {

    public int consumptionIdx;
    /// <summary>
    /// Twelve entries, indexed by ceil(throttle × 10): throttle 0 gives index 0, 0.35 gives 4
    /// (12.0) and 1.0 gives 10.
    /// </summary>
    private static float[] consumption = new float[] {1.25f, 2.20f, 6.00f, 10.0f, 12.0f, 19.0f, 24.0f, 27.0f, 32.0f, 36.0f, 42.0f, 42.0f };
    public PlayerDieselLoco loco;

    public float currentConsumption(int i) {
        return consumption[i] * consumptionFactor;
    }

    public LocoEngineEffort engine;
    public float currentFuel;
    public float maxFuel;
    public float consumptionFactor = 1.0f;
    public float consumptionInterval = 1;
    private float timer = 0;
    /// <summary>
    /// Guards the engine shutdown so it happens once per empty tank; RefuelTrain resets it.
    /// </summary>
    private bool once = true;
    private TutorialData fuelData;

    private void OnEnable() {
        GameSceneLoaded();
        UpdateFuel();
        GameEvents.OnTimeChanged += UpdateFuel;
        TrainEvents.OnPlayerTrainSpawn += FuelReset;
    }

    private void OnDisable() {
        GameEvents.OnTimeChanged -= UpdateFuel;
        TrainEvents.OnPlayerTrainSpawn -= FuelReset;
    }

    private void GameSceneLoaded() {
        loco = base.GetComponent<TrainLocomotivePseudoPhysic>().GetPlayerDieselLoco;
        // Without a player loco the fuel fields keep their current values.
        if ((loco) == null) return;
        if (Singleton<GameController>.Instance.newProfile) {
            loco.SetCurrentFuelAmount(loco.maxFuel);
            currentFuel = loco.maxFuel;
            maxFuel = loco.maxFuel;
        }
        else {
            currentFuel = loco.GetCurrentFuelAmount();
            maxFuel = loco.maxFuel;
        }
    }

    private void FuelReset(TrainSquad squad) {
        UpdateFuel();
    }

    public void SetOnceCall(bool _once) {
        once = _once;
    }

    public void RefuelTrain() {
        // Only a positive stored amount refuels, re-arming the empty-tank shutdown.
        if (loco.GetCurrentFuelAmount() > 0) {
            SetOnceCall(true);
            currentFuel = loco.GetCurrentFuelAmount();
            engine.enabled = true;
            Debug.Log("Refuel");
        }
    }

    private void UpdateFuel() {
        // Only exactly 0 counts as empty.
        if (currentFuel == 0) {
            if (once) {
                engine.enabled = false;
                once = false;
            }
        }
        else {
            consumptionIdx = Mathf.CeilToInt(engine.newThrottleValue * 10);
            // E.g. index 4 with both factors 1 burns 12/60 = 0.2 per time change.
            loco.ConsumeFuel(currentConsumption(consumptionIdx) / 60.0f *
                             Singleton<PerksManager>.Instance.GetFuelConsumptionFactor());
            currentFuel = loco.GetCurrentFuelAmount();
            // At or below three quarters of the tank, the fuel tutorial popup is requested on each
            // tick until its data reports Displayed.
            if (currentFuel <= loco.maxFuel * 0.75f) {
                if (fuelData == null) {
                    fuelData = TutorialManager.GetTutorialData("Fuel");
                }

                if (fuelData == null || !fuelData.Displayed) {
                    TutorialManager.ShowTutorialPopup(fuelData);
                }
            }
        }
    }
}

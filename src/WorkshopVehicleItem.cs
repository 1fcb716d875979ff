/*
 * Workshop repair panel for one player vehicle. Build shows brake state and price for every
 * vehicle, and engine and fuel rows only for locos; each action button is visible only while that
 * part is not OK. Each click records in currentFix which repair was bought and starts a coin
 * purchase from the current profile. PurchaseSuccessful then applies that repair, redraws the
 * popup and autosaves the profile.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalnovio;
using UnityEngine.EventSystems;

public class WorkshopVehicleItem : MonoBehaviour {

    [Header("Inapps")]
    public Inapp FixBrakesPerPercentInapp;
    public Inapp FixEnginePerPercentInapp;
    public Inapp RefuelPer10GallonsInapp;

    [Header("Containers")]
    public RectTransform brakeContainer;
    public RectTransform engineContainer;
    public RectTransform refuelContainer;

    [Header("Buttons")]
    public Button fixBrakeButton;
    public Button fixEngineButton;
    public Button refuelButton;

    [Header("Text Fields")]
    public Text brakePriceValueUI;
    public Text enginePriceValueUI;
    public Text fuelPriceValueUI;

    public Text brakeStateValueUI;
    public Text engineStateValueUI;
    public Text fuelStateValueUI;

    [Header("Don t touch")]
    public UIWorkshopPopup workshopPopup;
    public PlayerRailVehicle playerRailVehicle;

    /// <summary>
    /// Each click sets this before the purchase call so the shared success handler knows which
    /// repair to apply.
    /// </summary>
    private enum CurrentFix { none, fuel, brakes, engine};
    private CurrentFix currentFix;

    public void Build() {
        if (playerRailVehicle == null) {
            Debug.LogError("playerRailVehicle = null");
            return;
        }
        bool isLoco = playerRailVehicle.IsLoco();
        engineContainer.gameObject.SetActive(isLoco);
        refuelContainer.gameObject.SetActive(isLoco);

        fixBrakeButton.gameObject.SetActive(!playerRailVehicle.IsBrakeOk());
        brakeStateValueUI.text = playerRailVehicle.GetFormattedBrakeState() + "%";
        brakePriceValueUI.text = playerRailVehicle.GetFixBrakePrice(FixBrakesPerPercentInapp).ToString();

        if (isLoco) {
            refuelButton.gameObject.SetActive(!playerRailVehicle.IsFuelOk());
            fuelPriceValueUI.text = playerRailVehicle.GetRefuelPrice(RefuelPer10GallonsInapp).ToString();
            // Current and maximum fuel are truncated to whole numbers; for example, 45.8 of 120.0
            // reads "45/120".
            fuelStateValueUI.text = ((int)playerRailVehicle.GetCurrentFuelAmount()).ToString() + "/" + ((int)((PlayerDieselLoco)playerRailVehicle).maxFuel).ToString();

            fixEngineButton.gameObject.SetActive(!playerRailVehicle.IsEngineOk());
            engineStateValueUI.text = playerRailVehicle.GetFormattedEngineState() + "%";            
            enginePriceValueUI.text = playerRailVehicle.GetFixEnginePrice(FixEnginePerPercentInapp).ToString();

        }
    }

    public void RefuelClick() {
        if (RefuelPer10GallonsInapp == null) {
            Debug.LogError("Refuel inapp null");
            return;
        }
        currentFix = CurrentFix.fuel;
        // Coins are passed by ref so the payment call can debit the profile field directly. The
        // quantity comes from the loco's refuel quantity, and the parameterless PurchaseSuccessful
        // is the success callback.
        MGPaymentSystem.GetInstance().InternalPurchaseDebet<GameObject>(RefuelPer10GallonsInapp, ref GameController.Instance.currentProfile.profileData.coins, PurchaseSuccessful, null,  ((PlayerDieselLoco)playerRailVehicle).GetRefuelQuantity());
        // The refuel event is raised as soon as the purchase call returns.
        TrainEvents.Instance.RefuelTrain();
    }

    public void FixEngineClick() {
        if (FixEnginePerPercentInapp == null) {
            Debug.LogError("Fix Engine inapp null");
            return;
        }
        currentFix = CurrentFix.engine;
        // Buys the missing percentage: an engine at 73% buys 27 units of the per-percent inapp.
        MGPaymentSystem.GetInstance().InternalPurchase(FixEnginePerPercentInapp, ref GameController.Instance.currentProfile.profileData.coins, this.gameObject, (100 - ((PlayerDieselLoco)playerRailVehicle).GetFormattedEngineState()));
    }

    public void FixBrakeClick() {
        if (FixBrakesPerPercentInapp == null) {
            Debug.LogError("Fix brakes inapp null");
            return;
        }
        currentFix = CurrentFix.brakes;
        MGPaymentSystem.GetInstance().InternalPurchase(FixBrakesPerPercentInapp, ref GameController.Instance.currentProfile.profileData.coins, this.gameObject, 100 - playerRailVehicle.GetFormattedBrakeState());
    }

    void PurchaseSuccessful() {
        PurchaseSuccessful(null);
    }


    void PurchaseSuccessful(GameObject go) {
        // With currentFix none, no repair is applied, but the popup is still redrawn and the
        // profile saved.
        switch (currentFix) {
            case CurrentFix.fuel:
                playerRailVehicle.Refuel();
                break;
            case CurrentFix.engine:
                ((PlayerDieselLoco)playerRailVehicle).FixEngine();
                break;
            case CurrentFix.brakes:
                playerRailVehicle.FixBrakes();
                break;
            default:
                break;
        }
        workshopPopup.Display(playerRailVehicle.railVehicleSO);
        workshopPopup.panel.OnlyRefresh();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }
    void PurchaseFailed() {
        Debug.LogError("Purchase failed");
    }
}

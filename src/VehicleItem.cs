/*
 * One vehicle entry in the dealer list. Build sets the locked animation flag, the owned-count
 * badge and the icon, and it reruns whenever a purchase event names this item's vehicle. Clicking
 * passes the vehicle to the dealer panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class VehicleItem : MonoBehaviour {

    public Animator vehicleItemAnimator;
    public UILocoWagonDealer locoWagonDealerPanel;
    public Toggle toggle;
    public bool locked = false;
    public RailVehicleObject vehicleSO;
    public Text vehicleCountUI;
    public Image image;
    public GameObject vehicleCountContainer;

    void OnEnable() {
        GameEvents.OnVehicleBought += Refresh;
    }

    void OnDisable() {
        GameEvents.OnVehicleBought -= Refresh;
    }

    void Refresh(RailVehicleObject rvo) {
        if (rvo == vehicleSO)
            Build();
    }

    public void Build() {
        Profile profile = GameController.Instance.currentProfile;

        bool isLocked = true;

        int level = profile.GetPlayerLevel();

        // Below player level 2 every vehicle stays locked. From level 2 a vehicle unlocks when the
        // player level reaches its level or the player already owns one; for example, at level 3 a
        // level 5 vehicle stays locked unless owned.
        if (level >= 2) {
            if (level >= vehicleSO.level) {
                isLocked = false;
            }

            foreach (PlayerDieselLoco loco in profile.playerLocos) {
                if (loco.railVehicleSO == vehicleSO) {
                    isLocked = false;
                }
            }

            foreach (PlayerRailVehicle wagon in profile.playerWagons) {
                if (wagon.railVehicleSO == vehicleSO) {
                    isLocked = false;
                }
            }
        }
        vehicleItemAnimator.SetBool("IsLocked", isLocked);

        int count = vehicleSO.GetVehiclesCount();

        // A count of zero hides the badge.
        if (count == 0) {
            vehicleCountUI.text = string.Empty;
            vehicleCountContainer.SetActive(false);
        } else {
            vehicleCountUI.text = vehicleSO.GetVehiclesCount().ToString();
            vehicleCountContainer.SetActive(true);
        }
        image.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", vehicleSO.iconName);
    }

    public void Click() {
        vehicleItemAnimator.SetBool("IsActive", toggle.isOn);
        locoWagonDealerPanel.SelectVehicleItem(vehicleSO, this);
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One free vehicle in the connection popup. Its button couples the vehicle and refreshes the
/// popup, which hides itself when no vehicle of the model is left.
/// </summary>
public class ConnectionVehicleItem : MonoBehaviour
{
    public Text vehicleNameUI;
    public Image icon;
    public Button connectButton;
    public UISquadGarage uISquadGarage;
    public UISquadGarageConnectionPopup uISquadGarageConnectionPopup;

    PlayerRailVehicle vehicle;
    bool begin;

    public void Build(PlayerRailVehicle vehicle, bool begin)
    {
        this.vehicle = vehicle;
        this.begin = begin;
        vehicleNameUI.text = vehicle.railVehicleSO.modelName;
        icon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", vehicle.railVehicleSO.iconName);
        connectButton.onClick.AddListener(ConnectClick);
    }

    void ConnectClick()
    {
        uISquadGarage.SeriousConnect(vehicle, begin);
        uISquadGarageConnectionPopup.Display(vehicle, begin);
    }
}

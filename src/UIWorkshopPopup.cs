/*
 * Fills the workshop popup with one row for each vehicle in the current profile that is of the
 * given model. Display clears the container, then passes locomotives and then wagons through
 * AddItem. AddItem instantiates a row from the prefab, links it back to this popup and to its
 * PlayerRailVehicle, and calls Build.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Repair and refuel popup: one WorkshopVehicleItem row per owned vehicle of a model.
/// </summary>
public class UIWorkshopPopup : MonoBehaviour
{
    public Text header;
    public UIWorkshop panel;
    public RectTransform itemsContainer;
    public RectTransform workshopVehicleItemPrefab;

    public void Display(RailVehicleObject vehicle)
    {
        UIUtils.ClearContainer(itemsContainer);
        Profile profile = GameController.Instance.currentProfile;
        foreach (PlayerRailVehicle playerVehicle in profile.playerLocos)
        {
            AddItem(playerVehicle, vehicle);
        }
        foreach (PlayerRailVehicle playerVehicle in profile.playerWagons)
        {
            AddItem(playerVehicle, vehicle);
        }
    }

    void AddItem(PlayerRailVehicle playerVehicle, RailVehicleObject vehicle)
    {
        // Vehicles of any other model are skipped, so a model the player doesn't own leaves the
        // list empty.
        if (playerVehicle.railVehicleSO != vehicle)
        {
            return;
        }
        WorkshopVehicleItem item = UIUtils.InstantiateItem(workshopVehicleItemPrefab, itemsContainer).GetComponent<WorkshopVehicleItem>();
        item.workshopPopup = this;
        item.playerRailVehicle = playerVehicle;
        item.Build();
    }
}

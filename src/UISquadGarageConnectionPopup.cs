/*
 * Builds a popup listing the vehicles of the same type as a given vehicle that can still be
 * connected to the consist. Display clears the list, hides the popup when there are no candidates,
 * and sizes the window by vehicle kind. It then adds one item per vehicle that passes the filters.
 * Each item gets references to the garage and to this popup. ClickClose refreshes the garage, then
 * clears and hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISquadGarageConnectionPopup : MonoBehaviour
{
	public Text label;
	public Text connectedCountValue;

	public RectTransform vehiclesContainer;
	public RectTransform connectionVehicleItemPrefab;

	public UISquadGarage uISquadGarage;

	[Header("Skalowanie okna")]
	public RectTransform popupScaler;
	public float wideWidth = 895f;
	public float narrowWidth = 595f;

	public void Display(PlayerRailVehicle playerRailVehicle , bool begin)
	{
		// Clearing comes before the empty check, so stale items from an earlier call are gone even
		// when the popup then hides itself.
		UIUtils.ClearContainer(vehiclesContainer);
		
		List<PlayerRailVehicle> playerVehicles = playerRailVehicle.GetDisconectedPlayerRailVehiclesOfThisType();

		// With no candidates, the popup deactivates without updating the label or the count.
		if(playerVehicles.Count < 1)
		{
			gameObject.SetActive(false);
			return;
		}

		label.text = playerRailVehicle.railVehicleSO.modelName;

		if(popupScaler != null)
		{
			// Locomotives get wideWidth (895 by default); every other vehicle gets narrowWidth
			// (595).
			float wantedWidth = playerRailVehicle.IsLoco() ? wideWidth : narrowWidth;
			if(popupScaler.GetWidth() != wantedWidth)
				popupScaler.SetWidth(wantedWidth);
		}

		foreach(PlayerRailVehicle vehicle in playerVehicles)
		{
			// Connected vehicles are skipped, and so are PlayerWagon freight wagons locked after a
			// freight mission. A freight vehicle that is not a PlayerWagon is still listed.
			if(vehicle.IsConnected()) continue;

			if(vehicle.IsFreightWagon())
			{
				PlayerWagon wagon = vehicle as PlayerWagon;
				if(wagon != null)
				{
					if(wagon.lockedAfterFreightMission)continue;
				}
			}

			 ConnectionVehicleItem item = UIUtils.InstantiateItem(connectionVehicleItemPrefab , vehiclesContainer).GetComponent<ConnectionVehicleItem>();
			 // Both references are assigned before Build runs.
			 item.uISquadGarage = uISquadGarage;
			 item.uISquadGarageConnectionPopup = this;
			 item.Build(vehicle , begin);
		}

		// The connected count comes from the vehicle itself, so the filters above do not change
		// it.
		connectedCountValue.text = "Connected to the consist: " + playerRailVehicle.GetConectedPlayerRailVehiclesCountOfThisType();
	}

	public void ClickClose()
	{
		uISquadGarage.OnlyRefresh();
		UIUtils.ClearContainer(vehiclesContainer);
		gameObject.SetActive(false);
	}
	

}

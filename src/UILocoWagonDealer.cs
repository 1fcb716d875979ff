/*
 * Dealer screen that lists every loco or every wagon from GameController as toggles. The player
 * selects one, sees its stats and 3D model, and buys it with coins or unlocks it with gems.
 * ChangePanel picks the category, sets showLocos and rebuilds the list. SelectVehicleItem stores
 * the choice, refreshes the info and spawns the model. showLocos then decides the casts, prefab
 * folders and info rows used everywhere else, so it must match the category of vehiclesModelsList.
 * PurchaseSuccessful adds the bought vehicle to the profile, switches the buttons to the owned
 * state and autosaves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;
using System;

public class UILocoWagonDealer : Panel
{
	[Header("Animators")]
	public Animator dealerAnimator;
	public Animator infoPanelAnimator;
	public Animator dealerVehicleName;

	[Header("---------")]
	public UISquadGarage garagePanel;
	public ToggleGroup toggleGroup;

	public Text vehicleNameUI;

	public RectTransform vehicleItem;
	public RectTransform vehiclesListContainer;
	
	/// <summary>
	/// Replaced with a new list on each ChangePanel; DisplayVehiclesList builds one item per entry.
	/// </summary>
	List<RailVehicleObject> vehiclesModelsList;

	public RectTransform lockIcon;
	public Button buyButton;
	public Button unlockButton;
	public Text buyPriceUI;
	public Text unlockPriceUI;
	public Text requiredLevelUI;

	[Header("Info Panel")]
	public Text VehModelNameUI;
	public Text LocoPowerValueUI;
	public Text LocoEffortValueUI;
	public Text LocoSpeedValueUI;
	public Text LocoMultipleValueUI;
	public Text VehMassValueUI;
	public Text WagonCapacityValueUI;
	public Text WagonComfortValueUI;
	public Text WagonCargoNamesUI;
	public Text VehTypeNameUI;
	
	public List<RectTransform> locoRows;
	public List<RectTransform> pasWagonRows;
	public List<RectTransform> freightWagonRows;

	string lastState;

	/// <summary>
	/// Cleared by ChangePanel and set by SelectVehicleItem; Resume re-toggles it, and the buy,
	/// unlock and purchase code act on it.
	/// </summary>
	RailVehicleObject selectedVehicleSO;
	VehicleItem selectedItem;
	/// <summary>
	/// Mirrors the info panel animator's IsOpen flag.
	/// </summary>
	bool infoPanelState = false;

	GameObject vehicleGO1;
	GameObject vehicleGO2;

	bool showLocos = true;

	#region PANEL INTERFACE
	
	//will be invoked when the screen is opened
	override public void Open(Dictionary<string, object> panelParams = null)
	{
		// Opening passes resume = false, so the category comes from tutorial state or the
		// animator's last flag; Resume passes true to keep the previous list and selection.
		ShowPanel(false);
	}
	
	//will be invoked when the screen is resumed (activated)
	override public void Resume()
	{
		ShowPanel(true);
	}
	
	//will be invoked when the screen is paused (inactive)
	override public void Pause()
	{
		HidePanel();
	}
	
	//will be invoked when the screen is closed
	override public void Close()
	{
		HidePanel();
	}

	#endregion


	void HidePanel()
	{
		if(vehicleGO1 != null) Destroy(vehicleGO1);
		if(vehicleGO2 != null) Destroy(vehicleGO2);
		HUDEvents.Instance.CameraGarageDealer(false);

		// Runs after the models are destroyed, so their loaded prefab assets can be unloaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		// Pause and Close both deactivate the panel; ShowPanel reactivates it.
		gameObject.SetActive(false);
	}

	void ShowPanel(bool resume = false)
	{
		gameObject.SetActive(true);
		RenderSettings.fog = false;
		HUDEvents.Instance.CameraGarageDealer(true);
		GameEvents.Instance.GameStateChange(GameController.GameState.Dealer);

		//HARD CODED
		if(!TutorialManager.AlreadyDisplayed("Dealer"))
		{
			dealerAnimator.SetBool("ShowLocomotives", false);
			ChangePanel("wagon");
		}
		else if(resume)
		{
			// On resume the list is rebuilt from the existing vehiclesModelsList with the previous
			// vehicle toggled, and the animator flag is restored from showLocos.
			DisplayVehiclesList(selectedVehicleSO);
			dealerAnimator.SetBool("ShowLocomotives", showLocos);
		}
		else if(dealerAnimator.GetBool("ShowLocomotives"))
		{
			ChangePanel("loco");
		}
		else
		{
			ChangePanel("wagon");
		}
	}

	//called form unity UI
	public void ChangePanel(string panelName)
	{
		// Any name other than "wagon" falls through to the loco branch via default.
		switch(panelName)
		{
		case "wagon":
			// Clearing the selection makes DisplayVehiclesList toggle the first item of the new
			// list.
			selectedVehicleSO = null;
			selectedItem = null;
			vehiclesModelsList = new List<RailVehicleObject>(GameController.Instance.wagonList.Cast<RailVehicleObject>());	
			dealerAnimator.SetBool("ShowLocomotives", false);
			showLocos = false;
			break;

		case "loco":
		default:
			selectedVehicleSO = null;
			selectedItem = null;
			vehiclesModelsList = new List<RailVehicleObject>(GameController.Instance.locoList.Cast<RailVehicleObject>());	
			dealerAnimator.SetBool("ShowLocomotives", true);
			showLocos = true;
			break;
		}

		lastState = panelName;

		DisplayVehiclesList();
	}

	void DisplayVehiclesList(RailVehicleObject toggleVehicleSO = null)
	{
		foreach(Transform child in vehiclesListContainer.transform)
		{
			// Destroy is deferred to the end of the frame, so old items stay under the container
			// until then.
			Destroy(child.gameObject);
		}

		int i = 0;
		foreach(RailVehicleObject vehSO in vehiclesModelsList)
		{
			RectTransform itemTransform = Instantiate(vehicleItem);
			itemTransform.SetParent(vehiclesListContainer);
			// SetParent keeps world position by default, so scale and local position are reset to
			// fit the container.
			itemTransform.GetComponent<RectTransform>().localScale = Vector3.one;
			itemTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;

			VehicleItem vehItem = itemTransform.GetComponent<VehicleItem>();
			
			vehItem.locoWagonDealerPanel = this;
			vehItem.toggle.group = toggleGroup;
			vehItem.vehicleSO = vehSO;
			
			vehItem.Build();
			
			// With no vehicle to restore, the first item is turned on; otherwise only the item
			// with a matching vehicleSO is. If none matches, no item is turned on here.
			if(i == 0 && toggleVehicleSO == null)
			{
				vehItem.toggle.isOn = true;
				selectedItem = vehItem;
			}
			else if(vehItem.vehicleSO == toggleVehicleSO)
			{
				vehItem.toggle.isOn = true;
				selectedItem = vehItem;
			}
			i++;
		}

		if(!TutorialManager.AlreadyDisplayed("Dealer")) StartCoroutine(ShowTutorialPage());
	}

	IEnumerator ShowTutorialPage()
	{
		yield return new WaitForEndOfFrame();
		
		TutorialManager.ShowTutorialPopup("Dealer");
	}
	
	public void SelectVehicleItem(RailVehicleObject vehicleSO, VehicleItem item)
	{
		selectedVehicleSO = vehicleSO;
		selectedItem = item;
		
		UpdateInfo(vehicleSO);
		InstatntiateVehicle(vehicleSO);
	}
	
	public void InfoPanelClick()
	{
		// The assignment flips the flag and passes the new value in one step.
		infoPanelAnimator.SetBool("IsOpen", infoPanelState = !infoPanelState);
	}

	void UpdateInfo(RailVehicleObject vehicleSO)
	{
		vehicleNameUI.text = vehicleSO.modelName;

		Profile profile = GameController.Instance.currentProfile;

		// Starts locked, so at player level 1 or below every vehicle stays locked.
		bool isLocked = true;
		int playerLevel = profile.GetPlayerLevel(-1);

		//if playerLevel = 1 there is noGameData
		if(playerLevel > 1)
		{
			// Example: level 5 against a vehicle level of 7 is locked; level 7 or higher unlocks
			// it.
			if(playerLevel < vehicleSO.level) isLocked = true;
			else isLocked = false;
			
			//if player has this loco already - unlocked
			foreach(PlayerDieselLoco loco in profile.playerLocos) if(loco.railVehicleSO == selectedVehicleSO) isLocked = false;
			// Ownership is checked against selectedVehicleSO, not the parameter, so
			// SelectVehicleItem must set it before calling UpdateInfo.
			foreach(PlayerRailVehicle wagon in profile.playerWagons) if(wagon.railVehicleSO == selectedVehicleSO) isLocked = false;
		}
		
		if(isLocked)
		{
			requiredLevelUI.gameObject.SetActive(true);
			requiredLevelUI.text = "Required level: " + vehicleSO.level;

			dealerVehicleName.SetBool("IsLocked", true);

			//1st time - HARD CODED
			if(playerLevel > 1)
			{
				// Above level 1 a locked vehicle offers gem unlocking; at level 1 or below neither
				// button is shown.
				buyButton.gameObject.SetActive(false);
				unlockButton.gameObject.SetActive(true);

				StartCoroutine(DelayedBuyTutorial());	//TUTORIAL
			}
			else
			{
				buyButton.gameObject.SetActive(false);
				unlockButton.gameObject.SetActive(false);
			}
			unlockPriceUI.text = vehicleSO.gemPrice.ToString();
		}
		else
		{
			requiredLevelUI.gameObject.SetActive(false);

			dealerVehicleName.SetBool("IsLocked", false);
			buyButton.gameObject.SetActive(true);
			unlockButton.gameObject.SetActive(false);
			buyPriceUI.text = vehicleSO.coinPrice.ToString();

			StartCoroutine(DelayedBuyTutorial());	//TUTORIAL
		}

		// Loco rows are shown only in loco mode; the wagon rows are set below per case.
		foreach(RectTransform row in locoRows)
		{
			row.gameObject.SetActive(showLocos);
		}

		VehModelNameUI.text = vehicleSO.modelName;
		VehMassValueUI.text = vehicleSO.mass + " T";

		if(showLocos)
		{
			// The cast holds only while showLocos matches the category of vehiclesModelsList.
			DieselLocoObject locoSO = (DieselLocoObject)vehicleSO;
			LocoPowerValueUI.text = locoSO.power + " HP";
			LocoEffortValueUI.text = locoSO.tractiveEffortStart + " kN";

			switch(locoSO.consist)
			{
			// A consist of 0 or 1 shows "no"; e.g. 3 shows "3".
			case 1: case 0: LocoMultipleValueUI.text = "no"; break;
			default:		LocoMultipleValueUI.text = locoSO.consist.ToString(); break;
			}

			if(GameSettings.GetInstance().GetUnits() == "miles") LocoSpeedValueUI.text = UnitsUtils.Km_to_Miles(locoSO.maxSpeed) + " MPH";
			else LocoSpeedValueUI.text = locoSO.maxSpeed + " km/h";

			VehTypeNameUI.text = locoSO.locoType.ToString();

			InfoShowWagons(true, false);
			InfoShowWagons(false, false);
		}
		else
		{
			WagonObject wagonSO = (WagonObject)vehicleSO;
			// Any wagonType other than Freight is shown as a passenger wagon.
			if(wagonSO.wagonType == WagonObject.WagonType.Freight)
			{
				WagonCapacityValueUI.text = wagonSO.capacity + " T";
				VehTypeNameUI.text = "Freight";

				string cargoNames = string.Empty;
				
				foreach(ProductObject product in wagonSO.products)
				{
					// Null products and products without a name are skipped. Example: Coal and Ore
					// build "Coal, Ore, ", and the trailing separator is then removed.
					if(product == null || product.productName == string.Empty) continue;
					cargoNames += product.productName + ", ";
				}

				//remove last ', ' (none when no product was named)
				if(cargoNames != string.Empty) cargoNames = cargoNames.Remove(cargoNames.Length - 2);
				WagonCargoNamesUI.text = cargoNames;

				InfoShowWagons(true, false);
				InfoShowWagons(false, true);
			}
			else
			{
				WagonComfortValueUI.text = wagonSO.maxComfort + " %";
				VehTypeNameUI.text = "Passenger";
				InfoShowWagons(true, true);
				InfoShowWagons(false, false);
			}
		}
	}

	IEnumerator DelayedBuyTutorial()
	{
		// Waits two frames before showing the popup.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		//TUTORIAL
		TutorialManager.ShowTutorialPopup("DealerBuy");
	}

	void InfoShowWagons(bool passenger, bool show)
	{
		// The passenger flag picks which row list to toggle, and show sets it active or inactive.
		if(passenger)
		{
			foreach(RectTransform row in pasWagonRows)
			{
				row.gameObject.SetActive(show);
			}
		}
		else
		{
			foreach(RectTransform row in freightWagonRows)
			{
				row.gameObject.SetActive(show);
			}
		}
	}

	void InstatntiateVehicle(RailVehicleObject vehicleSO)
	{
		HUDEvents.Instance.CameraGarageDealer(true);

		if(vehicleGO1 != null) Destroy(vehicleGO1);
		if(vehicleGO2 != null) Destroy(vehicleGO2);

		// Locos load from the Locos folder with an optional second unit coupled at z = 0 as in the
		// garage; wagons load a single prefab from the Cars folder.
		if(showLocos)
		{
			vehicleGO1 = Instantiate(Resources.Load("Prefabs/Trains/Locos/" + vehicleSO.prefabName), Vector3.zero, Quaternion.identity) as GameObject;

			if(vehicleSO.prefabBName != string.Empty)
			{
				vehicleGO2 = Instantiate(Resources.Load("Prefabs/Trains/Locos/" + vehicleSO.prefabBName), Vector3.zero, Quaternion.identity) as GameObject;

				// Negating each joint's z puts the back joint of the first unit and the front
				// joint of the second at the origin.
				vehicleGO1.transform.position = new Vector3(0, 0, -vehicleGO1.GetComponent<TrainLocomotivePseudoPhysic>().JointBack.transform.position.z);
				vehicleGO2.transform.position = new Vector3(0, 0, -vehicleGO2.GetComponent<TrainLocomotivePseudoPhysic>().JointFront.transform.position.z);

				SetLayer(vehicleGO2);
			}
		}
		else
		{
			vehicleGO1 = Instantiate(Resources.Load("Prefabs/Trains/Cars/" + vehicleSO.prefabName), Vector3.zero, Quaternion.identity) as GameObject;
		}

		// Layer 24 is applied to the whole hierarchy, including inactive children.
		SetLayer(vehicleGO1);

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	void SetLayer(GameObject vehicleGO)
	{
		foreach(Transform t in vehicleGO.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = 24;
		}
	}

	public void BuyVehicleClick()
	{
		// The coins field is passed by ref, so the payment system works directly on the profile's
		// balance.
		MGPaymentSystem.GetInstance().InternalPurchase(selectedVehicleSO, ref GameController.Instance.currentProfile.profileData.coins, gameObject);
	}

	public void UnlockVehicleClick()
	{
		MGPaymentSystem.GetInstance().InternalPurchase(selectedVehicleSO, ref GameController.Instance.currentProfile.profileData.gems, gameObject, 1, selectedVehicleSO.gemPrice);
	}

	void PurchaseSuccessful()
	{
		// A bought loco becomes a refuelled PlayerDieselLoco in playerLocos; wagons go through
		// GameController.BuyWagon.
		if(showLocos)
		{
			PlayerDieselLoco pdLoco = new PlayerDieselLoco((DieselLocoObject)selectedVehicleSO);
			pdLoco.Refuel();
			GameController.Instance.currentProfile.playerLocos.Add(pdLoco);
		}
		else
		{
			GameController.Instance.BuyWagon((WagonObject)selectedVehicleSO);
		}
		GameEvents.Instance.VehicleBought(selectedVehicleSO);
		
		// The UI moves to the owned state: level text hidden, buy button shown with the coin
		// price, unlock button hidden.
		requiredLevelUI.gameObject.SetActive(false);
		
		dealerVehicleName.SetBool("IsLocked", false);
		buyPriceUI.text = selectedVehicleSO.coinPrice.ToString();
		buyButton.gameObject.SetActive(true);
		unlockButton.gameObject.SetActive(false);

		// The profile is autosaved right after the purchase is recorded.
		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);

		//TUTORIAL
		TutorialManager.ShowTutorialPopup("SquadEditor");
	}

	void PurchaseFailed()
	{

	}

	public void RideClick()
	{
		// Hands off to the garage panel's Ride.
		garagePanel.Ride();
	}
}

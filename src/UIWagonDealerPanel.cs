/*
 * Runs a dealer screen that shows a 3D preview of one wagon model from GameController's wagon
 * list, together with its stats, price and the profile's owned wagons. Open and Resume switch the
 * game into the Dealer state and enable the dealer camera. They then reload the model list, spawn
 * the preview and fill the texts. Pause and Close destroy the preview and turn the camera off.
 * NextWagon and PrevWagon cycle through the list, wrapping at both ends, and rebuild the preview
 * and texts each time. Purchases go through MGPaymentSystem against the profile's coins.
 * PurchaseSuccessful registers the wagon with GameController and refreshes the texts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jalnovio;
using UnityEngine.UI;

public class UIWagonDealerPanel : SimplePanel {

	/// <summary>
	/// This is the spawned preview instance. InstatntiateWagon destroys the old one before creating
	/// the next, so at most one exists at a time.
	/// </summary>
	GameObject wagon;
	public List<WagonObject> wagonModelsList;
	/// <summary>
	/// This is the index into wagonModelsList. ShowPanel does not reset it, so reopening the panel
	/// shows the last selected model.
	/// </summary>
	int selectedWagonNr;
	[Header("Buttons")]
	public Button prevWagonButton;
	public Button nextWagonButton;

	[Header("Wagon Params")]
	public Text paramModelName;
	public Text paramCapacity;
	public Text paramMass;
	public Text paramProductList;

	[Header("Wagon List")]
	public Text wagons;

	[Header("Other")]
	public Text buyPrice;

	public override void Open(Dictionary<string, object> panelParams = null)
	{
		ShowPanel(true);
		base.Open(panelParams);
	}

	public override void Resume()
	{
		ShowPanel(false);
		base.Open(null);
	}

	public override void Pause()
	{
		HidePanel();
	}

	public override void Close()
	{
		HidePanel();
		base.Close();
	}

	void ShowPanel(bool refreshTruck)
	{
		Singleton<GameEvents>.Instance.GameStateChange(GameController.GameState.Dealer);
		Singleton<HUDEvents>.Instance.CameraGarageDealer(true, null);

		// The list is fetched again on every show, so it reflects GameController's current
		// wagonList.
		wagonModelsList = Singleton<GameController>.Instance.wagonList;
		InstatntiateWagon();
		UpdateWagonParams();
	}

	void HidePanel()
	{
		if(wagon != null) Destroy(wagon);

		Singleton<HUDEvents>.Instance.CameraGarageDealer(false, null);
		gameObject.SetActive(false);
	}

	public void NextWagon()
	{
		selectedWagonNr++;
		// Wrap-around example with 3 models: Next from index 2 goes to 0, and Prev from index 0
		// goes to 2.
		if(selectedWagonNr >= wagonModelsList.Count)
		{
			selectedWagonNr = 0;
		}
		InstatntiateWagon();
		UpdateWagonParams();
	}

	public void PrevWagon()
	{
		selectedWagonNr--;
		if(selectedWagonNr < 0)
		{
			selectedWagonNr = wagonModelsList.Count-1;
		}
		InstatntiateWagon();
		UpdateWagonParams();
	}

	void InstatntiateWagon()
	{
		if(wagon != null)
		{
			Destroy(wagon);
		}
		
		// The prefab is loaded by name from the Resources folder Prefabs/Trains/Cars and placed at
		// the origin with no rotation.
		wagon = (GameObject)Instantiate(Resources.Load("Prefabs/Trains/Cars/"+wagonModelsList[selectedWagonNr].prefabName), Vector3.zero, Quaternion.identity);
		// Passing true includes inactive children, so every part, including hidden ones, is moved
		// to layer 24.
		foreach(Transform wagonParts in wagon.GetComponentsInChildren<Transform>(true))
				wagonParts.gameObject.layer = 24;		
	}

	void UpdateWagonParams()
	{
		WagonObject selected = wagonModelsList[selectedWagonNr];
		paramModelName.text = "Model: " + selected.modelName;
		paramMass.text = "Empty Mass: " + selected.mass + " T";
		
		// Only freight wagons show a " T" unit on capacity; other types show the bare number.
		if(selected.wagonType == WagonObject.WagonType.Freight)
		{
			paramCapacity.text ="Capacity: " + selected.capacity + " T";
		}
		else
		{
			paramCapacity.text ="Capacity: " + selected.capacity;
		}

		string productsList = string.Empty;
		
		foreach(ProductObject product in selected.products)
		{
			// Each product name goes on its own line.
			productsList += product.productName +"\n";
		}
		paramProductList.text = productsList;

		buyPrice.text = selected.coinPrice.ToString();
				
		string wagonsList = string.Empty;
		foreach(PlayerWagon playerWagon in Singleton<GameController>.Instance.currentProfile.playerWagons)
		{
			wagonsList += playerWagon.railVehicleSO.modelName + "\n";
		}

		// If the profile owns no wagons, the text is not overwritten and keeps whatever it showed
		// before.
		if( wagonsList != string.Empty)
		{
			wagons.text = wagonsList;
		}

		Singleton<GameController>.Instance.GetWagonCount(selected);
	}

	public void BuySelectedWagon()
	{
		// Coins are passed by ref, so the payment call can change the profile's balance in place.
		MGPaymentSystem.GetInstance().InternalPurchase(wagonModelsList[selectedWagonNr], ref Singleton<GameController>.Instance.currentProfile.profileData.coins, gameObject, 1, 0);
	}

	public void Buy10()
	{
		// This makes ten separate single purchases of the currently selected model rather than one
		// batch call.
		for(int i = 0; i<10; i++)
		{
			BuySelectedWagon();
		}
	}

	void PurchaseSuccessful()
	{		
		// After the wagon is registered, the texts are refreshed so the owned-wagon list is
		// rebuilt from the profile.
		Singleton<GameController>.Instance.BuyWagon(wagonModelsList[selectedWagonNr]);
		UpdateWagonParams();
	}

	void PurchaseFailed()
	{
	}
}

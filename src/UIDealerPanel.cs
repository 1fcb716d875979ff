/*
 * Dealer panel that browses the game controller's loco list and shows the selected model in the
 * garage, as one or two units, with its stats and price. It also starts a coin purchase of that
 * model. Open loads the list, spawns the model, fills the texts and switches to the garage camera,
 * and NextLoco and PrevLoco move a wrapping index and refresh both. HidePanel, used by Pause and
 * Close, destroys the models, releases the camera and deactivates the panel.
 */
using UnityEngine;
using System;
using Jalnovio;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIDealerPanel : SimplePanel {

	public List<LocoObject> locoModelsList;

	[Header("Buttons")]
	public Button prevLocoButton;
	public Button nextLocoButton;

	[Header ("Loco Params")]
	public UnityEngine.UI.Text paramModelName;
	public UnityEngine.UI.Text paramPower;
	public UnityEngine.UI.Text paramMaxSpeed;
	public UnityEngine.UI.Text paramMass;
	public UnityEngine.UI.Text paramLocoType;

	[Header ("Other")]
	public UnityEngine.UI.Text buyPrice;
    public Camera garageCamera;

	GameObject loco;
	GameObject locoB;
	int selectedLocoNr = 0;

    public override void Open(Dictionary<string, object> panelParams = null)
    {
        ShowPanel(true);
        base.Open(panelParams);

        // The list must be set before InstatntiateLoco and UpdateLocoParams, which both index into
        // it.
        locoModelsList = (Singleton<GameController>.Instance).locoList;

        InstatntiateLoco();
        UpdateLocoParams();
        Singleton<HUDEvents>.Instance.CameraGarageDealer(true, garageCamera);
    }
	
    public override void Resume () {}
	
	public override void Pause ()
	{
		HidePanel();
	}
	
	public override void Close ()
	{
		HidePanel();
		base.Close();
	}

	
	void ShowPanel(bool refreshTruck)
	{}
	
	void HidePanel()
	{
		if ( loco != null ) 
		{
			Destroy(loco);
		}
		if ( locoB != null )
		{
			Destroy(locoB);
		}
        Singleton<HUDEvents>.Instance.CameraGarageDealer(false, garageCamera);
        gameObject.SetActive(false);
    }


	public void NextLoco(){
		selectedLocoNr++;
		if( selectedLocoNr >= locoModelsList.Count )
			selectedLocoNr=0;
		InstatntiateLoco();
		UpdateLocoParams ();
	}

	public void PrevLoco(){
		selectedLocoNr--;
		if( selectedLocoNr < 0)
			selectedLocoNr=locoModelsList.Count-1;
		InstatntiateLoco();
		UpdateLocoParams ();
	}

	private void InstatntiateLoco()
	{
		if ( loco != null ) 
		{
			Destroy(loco);
		}
		if ( locoB != null )
		{
			Destroy(locoB);
		}

		loco = (GameObject)Instantiate( Resources.Load("Prefabs/Trains/Locos/" + locoModelsList[selectedLocoNr].prefabName), Vector3.zero, Quaternion.identity);
		foreach (Transform child in loco.GetComponentsInChildren<Transform>(true))
		{
			child.gameObject.layer = 24;
		}
		
		string prefabBName = locoModelsList[selectedLocoNr].prefabBName;
		// An empty second prefab name means a single-unit loco; otherwise a second unit is spawned
		// and coupled.
		if ( prefabBName != string.Empty )
		{
			locoB = (GameObject)Instantiate( Resources.Load("Prefabs/Trains/Locos/" + locoModelsList[selectedLocoNr].prefabBName), Vector3.zero, Quaternion.identity);
			// Both units start at the origin, so each is moved by minus its joint's z: a rear
			// joint at z -5 moves loco to z 5 and a front joint at z 5 moves locoB to z -5, so
			// both joints meet at z 0.
			loco.transform.position = new Vector3(0, 0, -loco.GetComponent<TrainLocomotivePseudoPhysic>().JointBack.transform.position.z);
			locoB.transform.position = new Vector3(0, 0, -locoB.GetComponent<TrainLocomotivePseudoPhysic>().JointFront.transform.position.z);
			foreach (Transform child in locoB.GetComponentsInChildren<Transform>(true))
			{
				child.gameObject.layer = 24;
			}
		}
	}

	void UpdateLocoParams()
	{
		LocoObject locoModel = locoModelsList [selectedLocoNr];
		string twoUnitSuffix = string.Empty;

		// Two-unit models get an x2 suffix on the power and mass texts; the numbers themselves are
		// not doubled.
		if(locoModel.prefabBName != string.Empty )
			twoUnitSuffix = " x2";

		paramModelName.text = "Model: " + locoModel.modelName ;
		paramPower.text = "Power: " + locoModel.power.ToString() + " HP" + twoUnitSuffix;
		paramMaxSpeed.text = "Max Speed: " + locoModel.maxSpeed.ToString() + " km/h";
		paramMass.text = "Mass: " + locoModel.mass.ToString() +" T"+twoUnitSuffix;
		paramLocoType.text = "Type: " + locoModel.locoType.ToString();
		buyPrice.text = locoModel.coinPrice.ToString();
	}
	
	public void BuySelectedLoco()
	{

		// Passes the coin balance by reference, so the payment system can change the profile's
		// coins in place, along with this panel's GameObject.
		MGPaymentSystem.GetInstance().InternalPurchase(locoModelsList[selectedLocoNr],
		                                               ref ((GameController)Singleton<GameController>.Instance).currentProfile.profileData.coins,
		                                               this.gameObject);
	}

	/// <summary>
	/// Adds the bought model to the owned locos, always wrapped as a PlayerDieselLoco whatever its
	/// loco type.
	/// </summary>
	private void PurchaseSuccessful()
	{
		((GameController)Singleton<GameController>.Instance).currentProfile.playerLocos.Add(new PlayerDieselLoco(locoModelsList[selectedLocoNr]));
	}

	private void PurchaseFailed()
	{

	}
	
	
}

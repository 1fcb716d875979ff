/*
 * Shows the current profile's owned locomotives one at a time: it spawns the selected model in the
 * scene and fills text fields with its stats. Open rebuilds locoModelsList from the profile's
 * playerLocos in the same order, so selectedLocoNr indexes both lists at once. NextLoco and
 * PrevLoco wrap that index and respawn the model. Each selection also replaces the profile's
 * playerSquad. Pause and Close destroy the spawned models, and Resume respawns them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class UIGaragePanel : SimplePanel
{
	/// <summary>
	/// Refilled on every Open from playerLocos in profile order; UpdateLocoParams relies on its
	/// indices matching playerLocos.
	/// </summary>
	public List<LocoObject> locoModelsList;

	[Header("Buttons")]
	public Button prevLocoButton;
	public Button nextLocoButton;

	[Header("Loco Params")]
	public Text paramModelName;
	public Text paramPower;
	public Text paramMaxSpeed;
	public Text paramMass;
	public Text paramLocoType;

	/// <summary>
	/// The spawned model, plus a second unit for two-unit locos; both are destroyed before every
	/// respawn and on hide.
	/// </summary>
	GameObject loco;
	GameObject locoB;

	int selectedLocoNr = 0;

	#region PANEL INTERFACE

	//will be invoked when the screen is opened
	override public void Open(Dictionary<string, object> panelParams = null)
	{
		ShowPanel(true);
		base.Open(panelParams);

		// Cleared first so repeated Opens do not append duplicates; the explicit cast requires
		// each owned loco's railVehicleSO to be a LocoObject.
		locoModelsList.Clear();
		foreach(PlayerLoco pLoco in GameController.Instance.currentProfile.playerLocos)
		{
			locoModelsList.Add((LocoObject)pLoco.railVehicleSO);
		}
		InstatntiateLoco();
		UpdateLocoParams();
	}

	//will be invoked when the screen is resumed (activated)
	override public void Resume()
	{
		ShowPanel(false);
		// Pause destroyed the models: the shown loco comes back.
		InstatntiateLoco();
		base.Open();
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
		base.Close();
	}

	#endregion

	void ShowPanel(bool refreshTruck)
	{
		HUDEvents.Instance.CameraGarageDealer(true);
	}

	void HidePanel()
	{
		if(loco != null) Destroy(loco);
		if(locoB != null) Destroy(locoB);
		HUDEvents.Instance.CameraGarageDealer(false);
	}

	public void NextLoco()
	{
		++selectedLocoNr;
		// Wraps forward: with three locos, index 2 becomes 3 and then 0.
		if(selectedLocoNr >= locoModelsList.Count) selectedLocoNr = 0;
		
		InstatntiateLoco();
		UpdateLocoParams();
	}
	
	public void PrevLoco()
	{
		--selectedLocoNr;
		// Wraps backward: index 0 becomes -1 and then Count - 1, e.g. 2 for three locos.
		if(selectedLocoNr < 0) selectedLocoNr = locoModelsList.Count - 1;

		InstatntiateLoco();
		UpdateLocoParams();
	}

	void InstatntiateLoco()
	{
		if(loco != null) Destroy(loco);
		if(locoB != null) Destroy(locoB);

		loco = Instantiate(Resources.Load("Prefabs/Trains/Locos/" + locoModelsList[selectedLocoNr].prefabName), Vector3.zero, Quaternion.identity) as GameObject;
		// The true argument includes inactive children, so the root and the whole hierarchy land
		// on layer 24.
		foreach(Transform t in loco.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = 24;
		}

		// A non-empty prefabBName marks a two-unit loco, whose second unit is spawned and coupled
		// to the first.
		if(locoModelsList[selectedLocoNr].prefabBName != string.Empty)
		{
			locoB = Instantiate(Resources.Load("Prefabs/Trains/Locos/" + locoModelsList[selectedLocoNr].prefabBName), Vector3.zero, Quaternion.identity) as GameObject;

			// Both units were spawned at the origin unrotated, so each joint's z is its offset;
			// negating it puts the back joint of loco and the front joint of locoB at z = 0.
			// Example: JointBack at z = -5 moves loco to z = 5.
			loco.transform.position = new Vector3(0, 0, -loco.GetComponent<TrainLocomotivePseudoPhysic>().JointBack.transform.position.z);
			locoB.transform.position = new Vector3(0, 0, -locoB.GetComponent<TrainLocomotivePseudoPhysic>().JointFront.transform.position.z);

			foreach(Transform t in locoB.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.layer = 24;
			}
		}
	}

	void UpdateLocoParams()
	{
		LocoObject selectedLocoModel = locoModelsList[selectedLocoNr];

		string locoBtext = string.Empty;
		// The " x2" suffix is added to power and mass for two-unit locos; the numbers themselves
		// are the model's own values.
		if(selectedLocoModel.prefabBName != string.Empty) locoBtext = " x2";

		paramModelName.text = "Model: " + selectedLocoModel.modelName;
		paramPower.text = "Power: " + selectedLocoModel.power + " HP" + locoBtext;
		paramMaxSpeed.text = "Max Speed: " + selectedLocoModel.maxSpeed + " km/h";
		paramMass.text = "Mass: " + selectedLocoModel.mass + " T" + locoBtext;
		paramLocoType.text = "Type: " + selectedLocoModel.locoType.ToString();

		// Each selection replaces the profile's squad with a new one holding only the PlayerLoco
		// at the same index in playerLocos.
		PlayerSquad squad = new PlayerSquad();
		GameController.Instance.currentProfile.playerSquad = squad;
		squad.playerRailVehicles.Add(GameController.Instance.currentProfile.playerLocos[selectedLocoNr]);
	}
}

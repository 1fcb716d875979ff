/*
 * Garage panel for building the player's train squad: it lists the profile's locos followed by its
 * wagons, shows the selected one as a model and edits the profile's squad list. ShowPanel rebuilds
 * the list, switches the game state and garage camera, and spawns the model. Next and Prev move a
 * wrapping index and respawn the model, while the add and remove methods change the squad and
 * refresh its text. Pause and Close destroy the model and release the garage camera.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Jalnovio;
using UnityEngine.UI;

public class UICreateSquadPanel : SimplePanel
{

	[Header("Current Train Squad")]
	public UnityEngine.UI.Text squad;
	
	private GameObject railVehicleGO;
	int selectedVehicleNr = 0;

	public List<PlayerRailVehicle> playerRailVehicles;
	
	public override void Open (Dictionary<string, object> panelParams = null)
	{
		ShowPanel(true);
		base.Open(panelParams);
	}
	
	/// <summary>
	/// Resume rebuilds the vehicle list and model, then reopens the base panel without parameters.
	/// </summary>
	public override void Resume ()
	{
		ShowPanel(false);
		base.Open(null);
	}
	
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
	{
		playerRailVehicles = new List<PlayerRailVehicle>();
		foreach (PlayerLoco loco in Singleton<GameController>.Instance.currentProfile.playerLocos)
		{
			playerRailVehicles.Add(loco);
		}
		foreach (PlayerWagon wagon in Singleton<GameController>.Instance.currentProfile.playerWagons)
		{
			playerRailVehicles.Add(wagon);
		}

		Singleton<GameEvents>.Instance.GameStateChange(GameController.GameState.Garage);
		Singleton<HUDEvents>.Instance.CameraGarageDealer(true, null);
		InstantiateVehicle();
		UpdateSquadInfo();
	}
	
	void HidePanel()
	{
		if (railVehicleGO != null)
		{
			Destroy(railVehicleGO);
		}
		if (railVehicleGO != null)
		{
			Destroy(railVehicleGO);
		}
		Singleton<HUDEvents>.Instance.CameraGarageDealer(false, null);
	}
	
	
	public void Next()
	{
		// Wraps around: with three vehicles, index 2 goes to 0.
		selectedVehicleNr++;
		if (selectedVehicleNr >= playerRailVehicles.Count)
			selectedVehicleNr = 0;
		InstantiateVehicle();
	}
	
	public void Prev()
	{
		selectedVehicleNr--;
		// Wraps backwards: index 0 goes to the last vehicle.
		if (selectedVehicleNr < 0)
			selectedVehicleNr = playerRailVehicles.Count - 1;
		InstantiateVehicle();
	}
	
	/// <summary>
	/// Appends to the end of the squad only if the vehicle is not already in it, a wagon is not the
	/// first vehicle, and a locomotive is not placed behind a wagon; otherwise it logs an error and
	/// leaves the squad unchanged.
	/// </summary>
	public void AddVehicleToSquad()
	{
		if (Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Contains(playerRailVehicles[selectedVehicleNr]))
		{
			Debug.LogError("Juz jest podczepiony!");
			return;
		}
		
		if (Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Count == 0 && playerRailVehicles[selectedVehicleNr].railVehicleSO.GetType().Equals(typeof (WagonObject)))
		{
			Debug.LogError("Najpierw podczep lokomotywe!");
			return;
		}
		
		// E.g. with a squad of [loco, wagon], a selected loco is rejected while another wagon is
		// appended.
		if (Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Count > 0 && Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles[Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Count-1].railVehicleSO.GetType().Equals(typeof (WagonObject)) && !playerRailVehicles[selectedVehicleNr].railVehicleSO.GetType().Equals(typeof(WagonObject)))
		{
			Debug.LogError("Nie mozesz podczepic loco za wagonem!");
			return;
		}
		
		Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Add(playerRailVehicles[selectedVehicleNr]);
		UpdateSquadInfo();
	}
	
	/// <summary>
	/// Replaces the squad with every owned loco followed by every wagon, without the checks
	/// AddVehicleToSquad applies.
	/// </summary>
	public void AddAllVehiclesToSquad()
	{
		Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Clear();
		Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.AddRange(Singleton<GameController>.Instance.currentProfile.playerLocos);
		Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.AddRange(Singleton<GameController>.Instance.currentProfile.playerWagons);
		UpdateSquadInfo();
	}
	
	public void RemoveVehicleFromSquad()
	{
		if (Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Count == 0)
		{
			Debug.LogError("Sklad jest pusty!");
			return;
		}
		
		// Only the last vehicle is removed, so the squad is undone in reverse order of adding.
		Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.RemoveAt(Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles.Count-1);
		UpdateSquadInfo();
	}
	
	private void InstantiateVehicle()
	{
		if (railVehicleGO != null)
		{
			Destroy(railVehicleGO);
		}
		if (railVehicleGO != null)
		{
			Destroy(railVehicleGO);
		}
		
		string prefabFolder = string.Empty;
		
		// Compares the exact runtime type, so only WagonObject itself picks the cars folder; any
		// other type loads from the locos folder.
		if (playerRailVehicles[selectedVehicleNr].railVehicleSO.GetType().Equals(typeof(WagonObject)))
			prefabFolder = "Prefabs/Trains/Cars/";
		else
			prefabFolder = "Prefabs/Trains/Locos/";
		
		railVehicleGO = (GameObject)Instantiate(Resources.Load(prefabFolder + playerRailVehicles[selectedVehicleNr].railVehicleSO.prefabName), Vector3.zero, Quaternion.identity);
		// The true flag includes inactive children, so the whole model moves to layer 24.
		foreach (Transform child in railVehicleGO.GetComponentsInChildren<Transform>(true))
		{
			child.gameObject.layer = 24;
		}
	}
	
	private void UpdateSquadInfo()
	{
		string squadText = string.Empty;
		// The text is rebuilt from scratch with one model name per line, and is empty for an empty
		// squad.
		foreach(PlayerRailVehicle vehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles)
		{
			squadText += vehicle.railVehicleSO.modelName + "\n";
		}
		
		squad.text = squadText;
	}
}

/*
 * Holds the player's train composition as an ordered list of PlayerRailVehicle entries and answers
 * questions about it: mass, locomotive and wagon counts, passenger or freight makeup and average
 * comfort. ReflectSquadFromGameToProfile rebuilds the list from a spawned TrainSquad, while
 * ConnectOneVehicle edits it and raises squadChanged. Disassemble cancels the profile's missions,
 * keeps only locomotives and calls SpawnTrain. SpawnTrain destroys the current train object,
 * spawns a new one from the profile's squad and clears squadChanged.
 */
using Jalnovio;
using Jalnovio.RailwayJunctionSystem;

using System.Collections.Generic;


using UnityEngine;

public class PlayerSquad
{
	/// <summary>
	/// Ordered front to back: ConnectOneVehicle inserts at index 0 for the front and appends for
	/// the back.
	/// </summary>
	public List<PlayerRailVehicle> playerRailVehicles;

	public RailwayLaneController.TransformInfo transformInfo;

	public TrainSquad trainSquad = null;

	/// <summary>
	/// Set by ConnectOneVehicle and Disassemble, and cleared by SpawnTrain once a fresh train has
	/// been built from the list.
	/// </summary>
	private bool _squadChanged = false;

	public PlayerSquad ()
	{
		if (playerRailVehicles == null) {
			playerRailVehicles = new List<PlayerRailVehicle> ();
		}
	}

	public bool squadChanged {
		get {
			return _squadChanged;
		}
		set {
			_squadChanged = value;
		}
	}

	/// <summary>
	/// Links this profile squad and the game TrainSquad both ways, then rebuilds the list in the
	/// TrainSquad's vehicle order. It reads the profile vehicle from each vehicle's
	/// TrainWagonMissionSlot, so every vehicle must carry that component.
	/// </summary>
	public void ReflectSquadFromGameToProfile (TrainSquad trainSquad)
	{
		this.trainSquad = trainSquad;
		trainSquad.playerSquad = this;
		playerRailVehicles = new List<PlayerRailVehicle> ();
		foreach (RailVehicle vehicle in trainSquad.vechicles) {
			playerRailVehicles.Add (vehicle.GetComponent<TrainWagonMissionSlot> ().playerVehicle);
		}
	}

	/// <summary>
	/// Only freight wagons push their cargo to the scene; locomotives and passenger wagons are
	/// skipped.
	/// </summary>
	public void ReflectCargo ()
	{
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (vehicle.IsFreightWagon ()) {
				(vehicle as PlayerWagon).ReflectCargo ();
			}
		}
	}

	public float GetTotalMass ()
	{
		float mass = 0;
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			mass += vehicle.GetTotalMass ();
		}
		return mass;
	}

	/// <summary>
	/// True only when no wagon is a freight wagon and exactly five non-locomotive, non-freight
	/// vehicles are present. One locomotive plus five passenger wagons passes, while four or six
	/// wagons fail; locomotives do not count toward the five.
	/// </summary>
	public bool IsPasSquad ()
	{
		int pasCount = 0;
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco () && vehicle.IsFreightWagon ()) {
				return false;
			}
			if (!vehicle.IsLoco () && !vehicle.IsFreightWagon ()) {
				pasCount += 1;
			}
		}
		if (pasCount != 5) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Locomotives are ignored, so an empty or locomotive-only squad returns true here and in
	/// OnlyFreightWagons.
	/// </summary>
	public bool OnlyPasWagons ()
	{
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco () && vehicle.IsFreightWagon ()) {
				return false;
			}
		}
		return true;
	}

	public bool OnlyFreightWagons ()
	{
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco () && vehicle.IsPasWagon ()) {
				return false;
			}
		}
		return true;
	}

	public int GetPasWagonCount ()
	{
		int pasWagonCount = 0;
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco () && vehicle.IsPasWagon ()) {
				pasWagonCount += 1;
			}
		}
		return pasWagonCount;
	}

	public int GetFreightWagonCount ()
	{
		int freightCount = 0;
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco () && vehicle.IsFreightWagon ()) {
				freightCount += 1;
			}
		}
		return freightCount;
	}

	/// <summary>
	/// Returns true as soon as any vehicle is not a locomotive; an empty squad returns false.
	/// </summary>
	public bool HasWagons ()
	{
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (!vehicle.IsLoco ()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Czy vehicle jest w składzie gracza.
	/// </summary>
	/// <returns><c>true</c>, jeżeli jest w składzie, <c>false</c> jeżeli go nie ma</returns>
	/// <param name="vehicle">Wagon.</param>
	public bool IsConected (PlayerRailVehicle vehicle)
	{
		return playerRailVehicles.Exists (w => w == vehicle);
	}

	public void DisconnectOneVehicle (PlayerRailVehicle vehicle)
	{
		// Removes the first matching entry; unlike ConnectOneVehicle, it leaves squadChanged as it
		// is.
		playerRailVehicles.Remove (vehicle);
	}


	public void ConnectOneVehicle (PlayerRailVehicle vehicle, bool front)
	{
		// A vehicle that reports itself as connected is refused with a logged error, and the list
		// and squadChanged stay untouched.
		if (vehicle.IsConnected ()) {
			Debug.LogError ("Vehicle is connected");
			return;
		}

		if (front) {
			playerRailVehicles.Insert (0, vehicle);
		} else {
			playerRailVehicles.Add (vehicle);
		}
		squadChanged = true;
	}

	public bool ContainsLoco ()
	{
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (vehicle.IsLoco ()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Liczy lokomotywy.
	/// </summary>
	/// <returns>Ilość lokomotyw.</returns>
	public int GetLocosCount ()
	{
		int count = 0;
		foreach (PlayerRailVehicle vehicle in playerRailVehicles) {
			if (vehicle.IsLoco ()) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Rozladuj towary z misji.
	/// </summary>
	/// <param name="freightMission">Mission.</param>
	public void ClearFreightWagons (MissionSlot freightMission)
	{
		foreach (PlayerRailVehicle v in playerRailVehicles) {
			// The freight check comes first, so the cast to PlayerWagon is only made on freight
			// wagons.
			if (v.IsFreightWagon () && (v as PlayerWagon).mission == freightMission) {
				(v as PlayerWagon).Clear ();
			}
		}
	}

	/// <summary>
	/// Maksymalne overallComfort składu pasażerskiego.
	/// </summary>
	/// <returns>Komfort.</returns>
	public int GetMaxPasSquadComfort ()
	{
		int wagonsCount = 0;
		int sumOfComfort = 0;
		foreach (PlayerRailVehicle v in playerRailVehicles) {
			if (v.IsFreightWagon ()) {
				Debug.LogError ("Liczymy komfort dla skladu pasazerskiego, a sklad zawiera wagon towarowy?");
			} else if (v.IsPasWagon ()) {
				wagonsCount++;
				sumOfComfort += (v.railVehicleSO as WagonObject).maxComfort;
			}
		}
		// An empty or locomotive-only squad returns 0 rather than dividing by zero.
		if (wagonsCount == 0) {
			return 0;
		}
		// Integer average of the passenger wagons' maxComfort. Comforts 70, 80 and 85 sum to 235,
		// and 235 / 3 gives 78 with the remainder dropped; freight wagons only log an error and
		// are left out.
		return sumOfComfort / wagonsCount;
	}

	/// <summary>
	/// Sums the penalty of the current passenger mission and of each entry in CurrentMissions. It
	/// only reads them, while Disassemble actually cancels them.
	/// </summary>
	public int GetDisassembleCost ()
	{
		int disassembleCost = 0;
		if (GameController.Instance.currentProfile.currentPasMission != null) {
			disassembleCost += GameController.Instance.currentProfile.currentPasMission.GetPenalty ();
		}
		if (GameController.Instance.currentProfile.CurrentMissions != null) {
			for (int i = 0; i < GameController.Instance.currentProfile.CurrentMissions.Count; i++) {
				disassembleCost += GameController.Instance.currentProfile.CurrentMissions [i].GetPenalty ();
			}
		}
		return disassembleCost;
	}

	public void Disassemble ()
	{
		GameEvents.Instance.DisassembleSquad ();
		if (GameController.Instance.currentProfile.currentPasMission != null) {
			GameController.Instance.currentProfile.currentPasMission.CancelMission ();
		}
		if (GameController.Instance.currentProfile.CurrentMissions != null) {
			// Counts down so that, if cancelling removes a mission from CurrentMissions, the
			// indices still to visit stay valid.
			for (int i = GameController.Instance.currentProfile.CurrentMissions.Count - 1; i >= 0; i--) {
				GameController.Instance.currentProfile.CurrentMissions [i].CancelMission ();
			}
		}

		// Only locomotives survive disassembly; wagons are dropped from the list before the train
		// is respawned.
		playerRailVehicles.RemoveAll (v => !v.IsLoco ());
		GameController.Instance.currentProfile.playerSquad.squadChanged = true;
		SpawnTrain ();
	}

	public void SpawnTrain ()
	{
		// The old train object is destroyed first so only the new one remains. The spawn reads the
		// profile's squad, which is not necessarily this instance.
		if (GameController.Instance.CurrentTrainSquad != null) {
			Object.Destroy (GameController.Instance.CurrentTrainSquad.gameObject);
		}
		GameController.Instance.SpawnTrain (GameController.Instance.currentProfile.playerSquad);
		GameController.Instance.currentProfile.playerSquad.squadChanged = false;
	}
}

/*
 * Moves one mission's cargo between the station and the player's wagons, either loading at the
 * start of a freight mission or unloading at its end. ShowPanel reads the current mission from the
 * profile, picks the mode from its state and sets the station-side counters. Display then builds
 * one cargo row per rail vehicle and hands each row this panel. The load and unload methods keep
 * the station amount between zero and the mission total, and OkClick continues only once the
 * station side is empty when loading or full when unloading.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Jalnovio;

public class UIFreightMissionBegin : Panel {
  public RectTransform RailVehicleCargoBoxPrefab;
  public RectTransform RailVehiclesListContainer;
  public RectTransform modalButtonPrefab;
  public Text cargoTypeUIText;
  public Text currgoUIText;
  public Text destinationUIText;
  public Text distanceUIText;
  public Text trainMassUIText;
  public Text cargoButtonUIText;

  /// <summary>
  /// Station-side amounts: current is what is still at the station, total is the mission's full
  /// amount. One-part products use the counts, the others use the masses.
  /// </summary>
  private float currentCargoMass;
  private float totalCargoMass;
  private int currentCargoCount;
  private int totalCargoCount;
  private float totalTrainMass;
  public MissionSlot mission;
  public ProductObject productSO;
  /// <summary>
  /// True while loading; false while unloading.
  /// </summary>
  private bool missionBegin = false;

  public override void Open(Dictionary<string, object> panelParams = null){
    base.Open(panelParams);
    ShowPanel(panelParams);
  }

  public override void Resume() {
    // Shows the panel as it was paused: ShowPanel would reset the station counters while the
    // wagons keep what they loaded.
    gameObject.SetActive(true);
  }

  public override void Pause() {
    HidePanel();
  }

  public override void Close() {
    HidePanel();
  }

  public void CancelTakingLoad() {
		// Destroys every cargo row and puts the station back at its full amount, in step with
		// ClearFreightWagons removing this mission's cargo from the wagons.
		for (int i = RailVehiclesListContainer.childCount - 1;i >= 0; i--){
			Destroy(RailVehiclesListContainer.GetChild(i).gameObject);
		}
    currentCargoCount = totalCargoCount;
    currentCargoMass = totalCargoMass;
    Singleton<GameController>.Instance.currentProfile.playerSquad.ClearFreightWagons(mission);
  }

  public void BackClick() {
    CancelTakingLoad();
    PanelsManager.Instance.Close();
  }

  void HidePanel() {
    gameObject.SetActive (false);
  }
  
  void ShowPanel(Dictionary<string, object> panelParams = null) {
    mission = Singleton<GameController>.Instance.currentProfile.missionNow;
    // Checked before the state is read: with no mission the panel stays hidden.
    if(mission == null) {
      Debug.LogError("Mission = null!");
      return;
    } else {
      if(mission.product == null) {
        Debug.LogError("Mission product = null!");
      }
    }

    // TrainEmpty means loading: the station starts full and the button reads Take Cargo. Any other
    // state starts the station empty so cargo can be left there.
    if(mission.missionState == MissionSlot.MissionState.TrainEmpty) {
      missionBegin = true;
    } else {
      missionBegin = false;
    }

    if(missionBegin) {
      currentCargoCount = mission.cargoCount;
      currentCargoMass = mission.cargoMass;
      cargoButtonUIText.text = "Take Cargo";
    } else {
      currentCargoCount = 0;
      currentCargoMass = 0.0f;
      cargoButtonUIText.text = "Leave Cargo";
    }

    productSO = mission.product;

    // Totals come from the mission in both modes, so the counters are always measured against the
    // same limit.
    totalCargoCount = mission.cargoCount;
    totalCargoMass = mission.cargoMass;
  
    destinationUIText.text = mission.destination.pointName;
    distanceUIText.text = mission.GetFormattedTotalDistance();

    Display();
    UpdateInfo();
    gameObject.SetActive (true);
  }

  public void Display() {
    // Children are removed from last to first, so each index stays valid while the list is
    // cleared.
    for (int i = RailVehiclesListContainer.childCount - 1;i >= 0; i--){
      Destroy(RailVehiclesListContainer.GetChild(i).gameObject);
    }

    foreach(PlayerRailVehicle railVehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles) {
      RectTransform instance = Instantiate(RailVehicleCargoBoxPrefab);
      instance.SetParent(RailVehiclesListContainer);
      // SetParent keeps the world transform, so scale and local position are reset to fit the row
      // into the container.
      instance.GetComponent<RectTransform>().localScale = Vector3.one;
      instance.GetComponent<RectTransform>().localPosition = Vector3.zero;

      RailVehicleCargoSingleItem cargoSingleItem = instance.GetComponent<RailVehicleCargoSingleItem>();
      cargoSingleItem.wagon = railVehicle;
      cargoSingleItem.uIFreightMissionBegin = this;
      cargoSingleItem.Build();
    }
    
  }

  public void LoadCargoFromStationToWagon(PlayerWagon wagon, ProductObject cargo, float mass, MissionSlot mission) {
    // One-part products move one unit per call whatever the mass, and the count drops only by what
    // the wagon reports as loaded.
    if(cargo.onePart) {
      if(currentCargoCount > 0) {
        currentCargoCount -= wagon.LoadOnePartProduct(cargo, 1, mission);
      }
    } else {
      // The request is capped at what remains: asking for 30 with 12 left loads at most 12, and
      // the station loses only the mass the wagon reports as taken.
      if(mass > currentCargoMass) {
        mass = currentCargoMass;
      }
      currentCargoMass -= wagon.LoadProduct(cargo, mass, mission);
      if(currentCargoMass < 0.0f) {
        Debug.LogError("Nie ma juz wiecej towaru!");
        currentCargoMass = 0.0f;
      }
    }
    UpdateInfo();
  }

  public void UnloadCargoFromWagonToStation(PlayerWagon wagon, ProductObject cargo, float mass, MissionSlot mission) {
    if(cargo.onePart) {
      // Once the count equals the total the station is full, so no unit is taken back.
      if(currentCargoCount == totalCargoCount) {
        return;
      } else {
        currentCargoCount += wagon.UnloadOnePartProduct(cargo, 1, mission);
      }
    } else {    
      // The request is capped at the free room: with a total of 50 and 42 already at the station,
      // at most 8 is unloaded.
      if(mass > totalCargoMass - currentCargoMass) {
        mass = totalCargoMass - currentCargoMass;
      }
      currentCargoMass += wagon.UnloadProduct(cargo, mass, mission);
      if(currentCargoMass > totalCargoMass) {
        Debug.LogError("Nie za duzo towaru!?");
        currentCargoMass = totalCargoMass;
      }
    }
    UpdateInfo();
  }

  private void UpdateInfo() {
    // Shows the station amount against the total, for example a mass product with 12 of 50 left
    // shows its name followed by 12 / 50 Tons.
    if(productSO.onePart) {
      cargoTypeUIText.text = productSO.productName + " " + currentCargoCount + " / " + totalCargoCount;
    } else {
      cargoTypeUIText.text = productSO.productName + " " + currentCargoMass + " / " + totalCargoMass + " Tons";
    }
    // Train mass is re-read from the squad on each update, so it follows every load and unload.
    trainMassUIText.text = (Singleton<GameController>.Instance.currentProfile.playerSquad.GetTotalMass()).ToString() + " Tons";
  }

  public void OkClick() {
    if(missionBegin) {
      // The modal blocks leaving while the station still holds cargo.
      if(!CheckIfTrainLoaded()) {
        ModalWindow mw = ModalWindow.Instance;
        mw.Initialize();
        mw.SetDescription("There's still some cargo left to load!");
        mw.AddButton(modalButtonPrefab, "Ok", new UnityEngine.Events.UnityEvent(), "okButton");
        mw.Show();
        return;
      }
      PanelsManager.Instance.Close();
      // The state is set to TrainLoaded before the events fire and the autosave runs, so the saved
      // profile records the train as loaded.
      mission.missionState = MissionSlot.MissionState.TrainLoaded;
      ///Uruchamianie misji
      Singleton<GameEvents>.Instance.TrainLoaded(mission);
      Singleton<GameController>.Instance.currentProfile.playerSquad.ReflectCargo();
      Singleton<GameEvents>.Instance.DisplayFreightMission(mission);
      Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    } else {
			Debug.LogError("Obsolete!");
      if(!CheckIfTrainUnloaded()) {
        ModalWindow mw = ModalWindow.Instance;
        mw.Initialize();
        mw.SetDescription("There's still some cargo left to unload!");
        mw.AddButton(modalButtonPrefab, "Ok", new UnityEngine.Events.UnityEvent(), "okButton");
        mw.Show();
        return;
      }
      PanelsManager.Instance.Close();
      // After unloading, the completion panel is opened with the mission passed under the misja
      // key.
      Singleton<GameEvents>.Instance.TrainUnloaded(mission);
      Singleton<GameController>.Instance.currentProfile.playerSquad.ReflectCargo();
      Dictionary<string, object> args = new Dictionary<string, object>(1);
      args.Add("misja", mission);
      PanelsManager.Instance.Open(PanelsManager.Instance.GetPanelById("FreightMissionCompleted"), args);
    }
  }

  public bool CheckIfTrainLoaded() {
    // Loaded means nothing is left at the station: the count for one-part products, the mass
    // otherwise.
    return  (mission.product.onePart && currentCargoCount <= 0) || (!mission.product.onePart && currentCargoMass <= 0);
  }

  bool CheckIfTrainUnloaded() {
    // Unloaded means the station holds the full mission amount again.
    return  (mission.product.onePart && currentCargoCount >= totalCargoCount) ||
            (!mission.product.onePart && currentCargoMass >= totalCargoMass);
  }
}

/*
 * Central event hub: each action is a static event with a public instance method that raises it.
 * Publishers call the raise method on Singleton<GameEvents>.Instance, and listeners such as
 * GameController add handlers in OnEnable and remove them in OnDisable. Each raise method checks
 * the event for null first, so raising with no listeners does nothing. Handlers run synchronously
 * in subscription order, on the caller's stack.
 */
using Jalnovio;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Because the events are static, a subscription outlives any one instance of this class and has to
/// be removed by its subscriber.
/// </summary>
public class GameEvents : Singleton<GameEvents>
{
    public delegate void GameStateChangeAction(GameController.GameState gameState);
    /// <summary>
    /// GameController copies the new state into its gameState field.
    /// </summary>
    public static event GameStateChangeAction OnGameStateChange;

    public delegate void GamePausedAction();
    /// <summary>
    /// GameController.PauseGame raises this after Time.timeScale is already 0.
    /// </summary>
    public static event GamePausedAction OnGamePaused;

    public delegate void GameUnpausedAction();
    /// <summary>
    /// Raised after the chosen time scale has been restored.
    /// </summary>
    public static event GameUnpausedAction OnGameUnpaused;

    public delegate void UILoadedAction(); //hud
    public static event UILoadedAction OnUILoaded;

    public delegate void AfterUILoadedAction(); //hud
    public static event AfterUILoadedAction OnAfterUILoaded;

    public delegate void GameSceneLoadedAction(); //mapa gry
    /// <summary>
    /// GameController sets TrainEngineUnlocked on this.
    /// </summary>
    public static event GameSceneLoadedAction OnGameSceneLoaded;

    public delegate void MenuLoadedAction();
    public static event MenuLoadedAction OnMenuLoaded;

    public delegate void SaveGameAction();
    public static event SaveGameAction OnSaveGame;

    public delegate void GameSavedAction();
    public static event GameSavedAction OnGameSaved;

    public delegate void GameLoadedAction(bool newProfile);
    /// <summary>
    /// The flag comes from the caller. GameController's own newProfile flag is set by OnNewProfile
    /// instead.
    /// </summary>
    public static event GameLoadedAction OnGameLoaded;

    public delegate void ThrottleValueChangedAction(float val);
    public static event ThrottleValueChangedAction OnThrottleValueChange;

    public delegate void FreightMissionCompletedAction(MissionSlot mission);
    public static event FreightMissionCompletedAction OnFreightMissionCompleted;

    public delegate void PasMissionCompletedAction(PasMission pasMission);
    public static event PasMissionCompletedAction OnPasMissionCompleted;

    public delegate void TrainReadyForLoadCargoAction(MissionSlot mission);
    /// <summary>
    /// This and the unload event below both feed GameController.SetMissionNow.
    /// </summary>
    public static event TrainReadyForLoadCargoAction OnTrainReadyForLoadCargo;

    public delegate void TrainReadyForUnloadCargoAction(MissionSlot mission);
    public static event TrainReadyForUnloadCargoAction OnTrainReadyForUnloadCargo;

    public delegate void FreightTrainReadyForDetachAction();
    public static event FreightTrainReadyForDetachAction OnFreightTrainReadyForDetach;

    public delegate void TrainLoadedAction(MissionSlot mission);
    public static event TrainLoadedAction OnTrainLoaded;

    public delegate void CancelFreightMissionAction(MissionSlot mission);
    public static event CancelFreightMissionAction OnCancelFreightMission;

    public delegate void DisplayFreightMissionAction(MissionSlot mission);
    /// <summary>
    /// A null mission clears the profile's selected freight mission id to -1.
    /// </summary>
    public static event DisplayFreightMissionAction OnDisplayFreightMission;

    public delegate void CancelPasMissionAction(PasMission mission);
    public static event CancelPasMissionAction OnCancelPasMission;

    public delegate void TrainUnloadedAction(MissionSlot mission);
    public static event TrainUnloadedAction OnTrainUnloaded;

    public delegate void PasMissionElementChangeAction(PasMission mission);
    public static event PasMissionElementChangeAction OnPasMissionElementChange;

    public delegate void SelectMissionPointsAction(List<IMissionPointObject> missionPointsSO, bool pasMode);
    /// <summary>
    /// Order matters to GameController: the first and last entries are coloured active and the ones
    /// between intermediate. A null list colours every marker inactive.
    /// </summary>
    public static event SelectMissionPointsAction OnSelectMissionPoints;

    public delegate void TimeChangedAction();
    public static event TimeChangedAction OnTimeChanged;

    public delegate void DuskAction();
    public static event DuskAction OnDusk;

    public delegate void DawnAction();
    public static event DawnAction OnDawn;

    public delegate void VehicleBoughtAction(RailVehicleObject rvo);
    public static event VehicleBoughtAction OnVehicleBought;

    public delegate void SpeedChangedAction(float currentSpeed);
    public static event SpeedChangedAction OnSpeedChanged;

    public delegate void DisplayTutorialAction(TutorialData data);
    public static event DisplayTutorialAction OnDisplayTutorial;

    public delegate void GPSToFreightMissionDestinationAction(MissionSlot mission);
    public static event GPSToFreightMissionDestinationAction OnGPSToFreightMissionDestination;

    public delegate void GPSToPasMissionDestinationAction(PasMission mission);
    public static event GPSToPasMissionDestinationAction OnGPSToPasMissionDestination;

    public delegate void GPSToDestinationAction(GameObject destination);
    public static event GPSToDestinationAction OnGPSToDestination;

    public delegate void DisableGPSAction();
    public static event DisableGPSAction OnDisableGPS;

    public delegate void DisassembleSquadAction();
    public static event DisassembleSquadAction OnDisassembleSquad;

    public delegate void WrongDirectionAction(bool isDirectionWrong);
    public static event WrongDirectionAction OnWrongDirection;

    public delegate void CenterMapOnTransformAction(UnityEngine.Transform target);
    public static event CenterMapOnTransformAction OnCenterMapOnTransform;

    public delegate void MapCameraOrthoSizeChangedAction(float newOrthoSize);
    public static event MapCameraOrthoSizeChangedAction OnMapCameraOrthoSizeChanged;

    public delegate void CitySelectedAction(IMissionPointObject city);
    public static event CitySelectedAction OnCitySelected;

    public delegate void MoveMapCameraAction(Vector2 movement);
    public static event MoveMapCameraAction OnMoveMapCamera;

    public delegate void ZoomMapCameraAction(float zoom);
    public static event ZoomMapCameraAction OnZoomMapCamera;

    public delegate void NewProfileAction();
    /// <summary>
    /// GameController sets its newProfile flag on this, and nothing there resets it.
    /// </summary>
    public static event NewProfileAction OnNewProfile;

    public delegate void LocoTriggerActivatedAction(bool reconfigure);
    public static event LocoTriggerActivatedAction OnLocoTriggerActivated;

    /// <summary>
    /// Checks the event, then invokes it. An exception in one handler skips the handlers after it
    /// and reaches the caller.
    /// </summary>
    public void GameStateChange(GameController.GameState gameState)
    {
        if (OnGameStateChange != null)
        {
            OnGameStateChange(gameState);
        }
    }

    /// <summary>
    /// Called from PauseGame, so listeners already see a zero time scale.
    /// </summary>
    public void GamePaused()
    {
        if (OnGamePaused != null)
        {
            OnGamePaused();
        }
    }

    /// <summary>
    /// Called from UnpauseGame after the slider's scale is restored.
    /// </summary>
    public void GameUnpaused()
    {
        if (OnGameUnpaused != null)
        {
            OnGameUnpaused();
        }
    }

    public void UILoaded()
    {
        if (OnUILoaded != null)
        {
            OnUILoaded();
        }
    }

    public void AfterUILoaded()
    {
        if (OnAfterUILoaded != null)
        {
            OnAfterUILoaded();
        }
    }

	public void GameSceneLoaded()
    {
        if (OnGameSceneLoaded != null)
        {
            OnGameSceneLoaded();
        }
    }

    public void MenuLoaded()
    {
        if (OnMenuLoaded != null)
        {
            OnMenuLoaded();
        }
    }

    public void SaveGame()
    {
        if (OnSaveGame != null)
        {
            OnSaveGame();
        }
    }

    public void GameSaved()
    {
        if (OnGameSaved != null)
        {
            OnGameSaved();
        }
    }

    /// <summary>
    /// The value is forwarded as given; this class keeps no state of its own.
    /// </summary>
    public void GameLoaded(bool newProfile)
    {
        if (OnGameLoaded != null)
        {
            OnGameLoaded(newProfile);
        }
    }

    public void ThrottleChanged(float val)
    {
        if (OnThrottleValueChange != null)
        {
            OnThrottleValueChange(val);
        }
    }

    public void ZoomMapCamera(float val)
    {
        if (OnZoomMapCamera != null)
        {
            OnZoomMapCamera(val);
        }
    }

    public void MoveMapCamera(Vector2 val)
    {
        if (OnMoveMapCamera != null)
        {
            OnMoveMapCamera(val);
        }
    }

	public void GPSToFreightMissionDestination(MissionSlot mission)
	{
		if(OnGPSToFreightMissionDestination != null)
		{
			OnGPSToFreightMissionDestination(mission);
		}
	}

	public void DisableGPS()
	{
		if(OnDisableGPS != null)
		{
			OnDisableGPS();
		}
	}

	public void DisassembleSquad()
	{
		if(OnDisassembleSquad != null)
		{
			OnDisassembleSquad();
		}
	}

    public void WrongDirection(bool isDirectionWrong)
    {
        if (OnWrongDirection != null)
        {
            OnWrongDirection(isDirectionWrong);
        }
    }

    public void CenterMapOnTransform(UnityEngine.Transform target)
    {
        if (OnCenterMapOnTransform != null)
        {
            OnCenterMapOnTransform(target);
        }
    }

    public void MapCameraOrthoSizeChanged(float newOrthoSize)
    {
        if (OnMapCameraOrthoSizeChanged != null)
        {
            OnMapCameraOrthoSizeChanged(newOrthoSize);
        }
    }

    public void CitySelected(IMissionPointObject city)
    {
        if (OnCitySelected != null)
        {
            OnCitySelected(city);
        }
    }

    public void GPSToPasMissionDestination(PasMission mission)
    {
        if (OnGPSToPasMissionDestination != null)
        {
            OnGPSToPasMissionDestination(mission);
        }
    }

    public void GPSToDestination(GameObject destinaion)
    {
        if (OnGPSToDestination != null)
        {
            OnGPSToDestination(destinaion);
        }
    }

    public void FreightMissionCompleted(MissionSlot mission)
    {
        if (OnFreightMissionCompleted != null)
        {
            OnFreightMissionCompleted(mission);
        }
    }

    public void PasMissionCompleted(PasMission pasMission)
    {
        if (OnPasMissionCompleted != null)
        {
            OnPasMissionCompleted(pasMission);
        }
    }

    /// <summary>
    /// The mission reaches GameController, which stores it as the profile's missionNow.
    /// </summary>
    public void TrainReadyForLoad(MissionSlot mission)
    {
        if (OnTrainReadyForLoadCargo != null)
        {
            OnTrainReadyForLoadCargo(mission);
        }
    }

    /// <summary>
    /// Shares GameController's handler with the load event, so the most recent of the two decides
    /// missionNow.
    /// </summary>
    public void TrainReadyForUnload(MissionSlot mission)
    {
        if (OnTrainReadyForUnloadCargo != null)
        {
            OnTrainReadyForUnloadCargo(mission);
        }
    }

	public void FreightTrainReadyForDetach()
	{
		if(OnFreightTrainReadyForDetach != null)
		{
			OnFreightTrainReadyForDetach();
		}
	}

    public void TrainLoaded(MissionSlot mission)
    {
        if (OnTrainLoaded != null)
        {
            OnTrainLoaded(mission);
        }
    }

    public void TrainUnloaded(MissionSlot mission)
    {
        if (OnTrainUnloaded != null)
        {
            OnTrainUnloaded(mission);
        }
    }

    /// <summary>
    /// Passing null is allowed and means no mission is displayed.
    /// </summary>
    public void DisplayFreightMission(MissionSlot freightMission)
    {
        if (OnDisplayFreightMission != null)
        {
            OnDisplayFreightMission(freightMission);
        }
    }

    /// <summary>
    /// The list is passed by reference, so a listener sees any later change the caller makes to it.
    /// </summary>
    public void SelectMissionPoints(List<IMissionPointObject> missionPointsSO, bool pasMode)
    {
        if (OnSelectMissionPoints != null)
        {
            OnSelectMissionPoints(missionPointsSO, pasMode);
        }
    }

    public void PasMissionElementChange(PasMission mission)
    {
        if (OnPasMissionElementChange != null)
        {
            OnPasMissionElementChange(mission);
        }
    }

    public void CancelFreightMission(MissionSlot mission)
    {
        if (OnCancelFreightMission != null)
        {
            OnCancelFreightMission(mission);
        }
    }

    public void CancelPasMission(PasMission mission)
    {
        if (OnCancelPasMission != null)
        {
            OnCancelPasMission(mission);
        }
    }

    public void LocoTriggerActivated(bool reconfigure)
    {
        if (OnLocoTriggerActivated != null)
        {
            OnLocoTriggerActivated(reconfigure);
        }
    }

	public void TimeChanged()
	{
		if(OnTimeChanged != null)
		{
			OnTimeChanged();
		}
	}

	public void Dusk()
	{
		if(OnDusk != null)
		{
			OnDusk();
		}
	}

	public void Dawn()
	{
		if(OnDawn != null)
		{
			OnDawn();
		}
	}

	public void VehicleBought(RailVehicleObject rvo)
	{
		if(OnVehicleBought != null)
		{
			OnVehicleBought(rvo);
		}
	}

    /// <summary>
    /// Raised as often as the caller calls it; no rate limit or change check happens here.
    /// </summary>
    public void SpeedChanged(float currentSpeed)
    {
        if (OnSpeedChanged != null)
        {
            OnSpeedChanged(currentSpeed);
        }
    }

    /// <summary>
    /// data is forwarded unchecked, null included.
    /// </summary>
    public void DisplayTutorial(TutorialData data)
    {
        if (OnDisplayTutorial != null)
        {
            OnDisplayTutorial(data);
        }
    }

    /// <summary>
    /// With no listener nothing is recorded, so a profile created before GameController is enabled
    /// leaves its flag unset.
    /// </summary>
    public void NewProfile()
    {
        if (OnNewProfile != null)
        {
            OnNewProfile();
        }
    }
}

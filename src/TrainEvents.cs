/*
 * Broadcasts the player train's lifecycle and condition to the rest of the game: spawning,
 * coupling, sound, repairs, brake and engine heat and damage, doors, fuel, speed limits, motion,
 * station mode, obstacles, turning and platforms. Each raiser forwards its arguments unchanged to
 * the static event's current subscribers and keeps nothing. A listener that attaches after the
 * train has spawned therefore does not receive OnPlayerTrainSpawn and must get the squad some
 * other way.
 */
using Jalnovio;
using UnityEngine;

/// <summary>
/// Train events, in the pattern of GameEvents: static events with instance raisers, so every
/// subscriber must remove itself. A raiser with no subscribers does nothing.
/// </summary>
public class TrainEvents : Singleton<TrainEvents>
{
    /// <summary>
    /// Raised by GameController once the player's train is spawned and set as CurrentTrainSquad.
    /// </summary>
    public delegate void PlayerTrainSpawnAction(TrainSquad trainSquad);
    public static event PlayerTrainSpawnAction OnPlayerTrainSpawn;

    /// <summary>
    /// Attach and detach pass the two squads in the order the caller gives them. Nothing here marks
    /// which one is the player's, so listeners cannot rely on position alone.
    /// </summary>
    public delegate void AttachPlayerTrainAction(TrainSquad first, TrainSquad second);
    public static event AttachPlayerTrainAction OnAttachPlayerTrain;

    public delegate void DetachPlayerTrainAction(TrainSquad first, TrainSquad second);
    public static event DetachPlayerTrainAction OnDetachPlayerTrain;

    public delegate void AttachTrainSoundAction(GameObject go);
    public static event AttachTrainSoundAction OnAttachTrainSound;

    /// <summary>
    /// Nothing raises BrakesFix, so it has no raiser.
    /// </summary>
    public delegate void BrakesFixAction();
    public static event BrakesFixAction OnBrakesFix;

    public delegate void EngineFixAction();
    public static event EngineFixAction OnEngineFix;

    /// <summary>
    /// The argument is named progress, but no range is checked here. A listener that drives a gauge
    /// must clamp the value if it needs bounds.
    /// </summary>
    public delegate void BrakesTemperatureChangedAction(float progress);
    public static event BrakesTemperatureChangedAction OnBrakesTemperatureChanged;

    /// <summary>
    /// The average damage over the squad's vehicles.
    /// </summary>
    public delegate void BrakesTotalDamageChangedAction(float totalDamage);
    public static event BrakesTotalDamageChangedAction OnBrakesTotalDamageChanged;

    public delegate void EngineTemperatureChangedAction(float progress);
    public static event EngineTemperatureChangedAction OnEngineTemperatureChanged;

    public delegate void EngineTotalDamageChangedAction(float totalDamage);
    public static event EngineTotalDamageChangedAction OnEngineTotalDamageChanged;

    /// <summary>
    /// This event carries no value. A listener that also needs the damage figure must take it from
    /// OnEngineTotalDamageChanged, because the two have separate raisers and neither calls the
    /// other.
    /// </summary>
    public delegate void EngineTotalMaxDamageReachedAction();
    public static event EngineTotalMaxDamageReachedAction OnEngineTotalMaxDamageReached;

    /// <summary>
    /// Nothing raises ComfortChanged, so it has no raiser.
    /// </summary>
    public delegate void ComfortChangedAction(float comfort);
    public static event ComfortChangedAction OnComfortChanged;

    /// <summary>
    /// Each flag names a side, so DoorOpen(true, false) reports the left side only. Both flags
    /// false still reaches every listener.
    /// </summary>
    public delegate void DoorOpenAction(bool left, bool right);
    public static event DoorOpenAction OnDoorOpen;

    public delegate void DoorCloseAction(bool left, bool right);
    public static event DoorCloseAction OnDoorClose;

    /// <summary>
    /// Raised by the controlled squad when its total fuel reaches 0.
    /// </summary>
    public delegate void FuelEndAction();
    public static event FuelEndAction OnFuelEnd;

    /// <summary>
    /// RefuelTrain carries no amount, so listeners learn only that a refuel happened.
    /// </summary>
    public delegate void RefuelTrainAction();
    public static event RefuelTrainAction OnRefuelTrain;

    /// <summary>
    /// This event carries no value, unlike OnSpeedLimitChanged, which passes the limit as a float.
    /// Listeners of this one must read the current state elsewhere.
    /// </summary>
    public delegate void IsSpeedLimitChangedAction();
    public static event IsSpeedLimitChangedAction OnIsSpeedLimitChanged;

    public delegate void SpeedLimitChangedAction(float speedLimit);
    public static event SpeedLimitChangedAction OnSpeedLimitChanged;

    /// <summary>
    /// TrainEngine raises these when the speed leaves or reaches 0.
    /// </summary>
    public delegate void LocoStartMovingAction();
    public static event LocoStartMovingAction OnLocoStartMoving;

    public delegate void LocoStopMovingAction();
    public static event LocoStopMovingAction OnLocoStopMoving;

    /// <summary>
    /// Enable and disable are separate raisers. Nothing checks that they alternate, so a listener
    /// may receive the same one twice in a row.
    /// </summary>
    public delegate void StationModeEnableAction();
    public static event StationModeEnableAction OnStationModeEnable;

    public delegate void StationModeDisableAction();
    public static event StationModeDisableAction OnStationModeDisable;

    public delegate void TrainHitObstacleAction();
    public static event TrainHitObstacleAction OnTrainHitObstacle;

    public delegate void TrainTurnedAction();
    public static event TrainTurnedAction OnTrainTurned;

    public delegate void ActivatePlatformAction();
    public static event ActivatePlatformAction OnActivatePlatform;

    public void PlayerTrainSpawn(TrainSquad trainSquad)
    {
        // As with every raiser here, testing the event and calling it are two steps. The
        // subscribers run synchronously, in the order they were added, before PlayerTrainSpawn
        // returns.
        if (OnPlayerTrainSpawn != null)
        {
            OnPlayerTrainSpawn(trainSquad);
        }
    }

    public void AttachPlayerTrain(TrainSquad first, TrainSquad second)
    {
        if (OnAttachPlayerTrain != null)
        {
            OnAttachPlayerTrain(first, second);
        }
    }

    public void DetachPlayerTrain(TrainSquad first, TrainSquad second)
    {
        if (OnDetachPlayerTrain != null)
        {
            OnDetachPlayerTrain(first, second);
        }
    }

    /// <summary>
    /// The GameObject is passed on without any check of its components, and null is forwarded as
    /// well.
    /// </summary>
    public void AttachTrainSound(GameObject go)
    {
        if (OnAttachTrainSound != null)
        {
            OnAttachTrainSound(go);
        }
    }

    public void EngineFix()
    {
        if (OnEngineFix != null)
        {
            OnEngineFix();
        }
    }

    public void BrakesTemperatureChanged(float progress)
    {
        if (OnBrakesTemperatureChanged != null)
        {
            OnBrakesTemperatureChanged(progress);
        }
    }

    public void BrakesTotalDamageChanged(float totalDamage)
    {
        if (OnBrakesTotalDamageChanged != null)
        {
            OnBrakesTotalDamageChanged(totalDamage);
        }
    }

    public void EngineTemperatureChanged(float progress)
    {
        if (OnEngineTemperatureChanged != null)
        {
            OnEngineTemperatureChanged(progress);
        }
    }

    public void EngineTotalDamageChanged(float totalDamage)
    {
        if (OnEngineTotalDamageChanged != null)
        {
            OnEngineTotalDamageChanged(totalDamage);
        }
    }

    public void EngineTotalMaxDamageReached()
    {
        if (OnEngineTotalMaxDamageReached != null)
        {
            OnEngineTotalMaxDamageReached();
        }
    }

    public void DoorOpen(bool left, bool right)
    {
        if (OnDoorOpen != null)
        {
            OnDoorOpen(left, right);
        }
    }

    public void DoorClose(bool left, bool right)
    {
        if (OnDoorClose != null)
        {
            OnDoorClose(left, right);
        }
    }

    /// <summary>
    /// Nothing here stops FuelEnd from being raised again, so a listener reacting to it may run
    /// more than once.
    /// </summary>
    public void FuelEnd()
    {
        if (OnFuelEnd != null)
        {
            OnFuelEnd();
        }
    }

    public void RefuelTrain()
    {
        if (OnRefuelTrain != null)
        {
            OnRefuelTrain();
        }
    }

    public void IsSpeedLimitChanged()
    {
        if (OnIsSpeedLimitChanged != null)
        {
            OnIsSpeedLimitChanged();
        }
    }

    /// <summary>
    /// The limit is forwarded as given, with no check of its range or unit.
    /// </summary>
    public void SpeedLimitChanged(float speedLimit)
    {
        if (OnSpeedLimitChanged != null)
        {
            OnSpeedLimitChanged(speedLimit);
        }
    }

    public void LocoStartMoving()
    {
        if (OnLocoStartMoving != null)
        {
            OnLocoStartMoving();
        }
    }

    public void LocoStopMoving()
    {
        if (OnLocoStopMoving != null)
        {
            OnLocoStopMoving();
        }
    }

    public void StationModeEnable()
    {
        if (OnStationModeEnable != null)
        {
            OnStationModeEnable();
        }
    }

    public void StationModeDisable()
    {
        if (OnStationModeDisable != null)
        {
            OnStationModeDisable();
        }
    }

    /// <summary>
    /// No obstacle or impact data is passed, so listeners learn only that a hit occurred.
    /// </summary>
    public void TrainHitObstacle()
    {
        if (OnTrainHitObstacle != null)
        {
            OnTrainHitObstacle();
        }
    }

    public void TrainTurned()
    {
        if (OnTrainTurned != null)
        {
            OnTrainTurned();
        }
    }

    /// <summary>
    /// No platform is passed, so listeners must find the platform to act on themselves.
    /// </summary>
    public void ActivatePlatform()
    {
        if (OnActivatePlatform != null)
        {
            OnActivatePlatform();
        }
    }
}

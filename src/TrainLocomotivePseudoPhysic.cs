/*
 * Adds diesel loco data to a rail vehicle. It resolves the player's diesel loco lazily from the
 * mission slot component's playerVehicle and caches it once found. It returns null while no slot
 * exists, and the explicit cast throws if playerVehicle is another type.
 */
using Jalnovio;
using UnityEngine;

public class TrainLocomotivePseudoPhysic : RailVehicle {

    public bool isDouble;
    public float maxEngineForce;

    public DieselLocoObject data;

    private PlayerDieselLoco _playerDieselLoco;

    public PlayerDieselLoco GetPlayerDieselLoco {
        get {
            if (_playerDieselLoco == null) {
                if (_trainWagonMissionSlot == null) {
                    _trainWagonMissionSlot = GetComponent<TrainWagonMissionSlot>();
                }

                if (_trainWagonMissionSlot != null) {
                    _playerDieselLoco = (PlayerDieselLoco) _trainWagonMissionSlot.playerVehicle;
                }
            }

            return _playerDieselLoco;
        }
    }

    public void LoadDataFromSO(DieselLocoObject inData) {
        data = inData;
    }
}

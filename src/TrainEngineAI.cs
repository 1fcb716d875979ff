/*
 * Drives an AI train at a fixed speed each physics step and hands it back for disassembly once it
 * has moved out of range of the player. Both its first and last axle must be more than
 * spawnDistance plus 20 from the player squad's first axle.
 */
using Jalnovio;
using UnityEngine;

public class TrainEngineAI : MonoBehaviour {
    private TrainPseudoPhysicAI _trainPseudoPhysicAi;
    private TrainSquad _squad;

    [Header("current state")]
    public float currentSpeed;
    public float setSpeed;

    public TrainPseudoPhysicAI getTrainPseudoPhysicAi {
        get {
            if (_trainPseudoPhysicAi == null) {
                _trainPseudoPhysicAi = GetComponent<TrainPseudoPhysicAI>();
            }
            return _trainPseudoPhysicAi;
        }
    }

    public TrainSquad getSquad {
        get {
            if (_squad == null) {
                _squad = GetComponent<TrainSquad>();
            }
            return _squad;
        }
    }

    private void FixedUpdate() {
        // No easing: speed jumps straight to setSpeed.
        currentSpeed = setSpeed;
        
        getTrainPseudoPhysicAi.Speed = currentSpeed;
        // Requires the player squad to have a first axle; the AI squad's last axle is read only
        // when its first exists.
        if (getSquad.GetFirstAxle != null &&
            FartherThan(getSquad.GetFirstAxle.transform.position, Singleton<GameController>.Instance.CurrentTrainSquad.GetFirstAxle.transform.position, TrainAiManager.Instance.spawnDistance, 20) &&
            FartherThan(getSquad.GetLastAxle.transform.position, Singleton<GameController>.Instance.CurrentTrainSquad.GetFirstAxle.transform.position, TrainAiManager.Instance.spawnDistance, 20)) {
            TrainAiRandomSquadGenerator.Instance.disassemblyTrain(this);
        }
    }
    
    /// <summary>
    /// The threshold gives a margin; with spawnDistance 500, only distances beyond 520 count.
    /// </summary>
    private static bool FartherThan(Vector3 pos1, Vector3 pos2, float distance, float threshold) {
        return Vector3.Distance(pos1, pos2) > distance + threshold;
    }
}

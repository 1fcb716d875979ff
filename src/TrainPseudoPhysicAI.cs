/*
 * Moves an AI train forward along its spline each frame, like the player train's forward branch
 * but with the offset flag always false. A zero or negative speed changes only the stored spline
 * position, and no vehicle moves.
 */
using UnityEngine;

/// <summary>
/// Class that recalc train position for AI train
/// </summary>
public class TrainPseudoPhysicAI : MonoBehaviour
{
    // TransformSquad(train) value
    public TrainSquad _squad;

    // negative speed for back move
    public float Speed;


    void Start()
    {
        _squad = GetComponent<TrainSquad>();
    }

    void Update()
    {
        var deltaPosition = Speed * Time.deltaTime;
        _squad.transformInfo.splinePosition += deltaPosition;
        MoveForwardStraight(deltaPosition);
    }

    public void MoveForwardStraight(float deltaPosition)
    {
        if (_squad.isEmpty)
        {
            return;
        }
        if (deltaPosition > 0)
        {
            if (_squad.GetFirstVechicle.TryMoveForward(deltaPosition, true, false))
            {
                for (int i = 1; i < _squad.vechicles.Count; i++)
                {
                    _squad.vechicles[i].MoveWagonPositionByPrevious(deltaPosition, _squad.vechicles[i - 1]);
                }
            }
            else
            {
                // When the lead vehicle is blocked, this train's engine is handed to the random
                // squad generator's disassemblyTrain instead of raising an obstacle event.
                TrainAiRandomSquadGenerator.Instance.disassemblyTrain(gameObject.GetComponent<TrainEngineAI>());
            }
        }
    }
}

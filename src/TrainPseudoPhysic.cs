/*
 * Advances a train along its spline each frame by Speed times frame time, then moves the lead
 * vehicle in the direction of travel and drags the rest of the squad after it. Forward motion
 * starts at the first vehicle and walks the list front to back, placing each wagon relative to the
 * one before. Backward motion starts at the last vehicle and walks back to front. If the lead
 * vehicle cannot move, the train-hit-obstacle event fires and the other vehicles are not moved.
 */
using UnityEngine;

/// <summary>
/// Class that recalc train position
/// </summary>
public class TrainPseudoPhysic : MonoBehaviour
{
    // TransformSquad(train) value
    public TrainSquad _squad;

    // negative speed for back move
    public float Speed;

    /// <summary>
    /// Axlebox Array
    /// </summary>
    public TrainAxleboxPseudoPhysic[] Cars;

    /// <summary>
    /// Max of wagon displasment
    /// </summary>

    public float waggonsDistanceLimit = 0.2f;

    void Start ()
    {
        _squad = GetComponent<TrainSquad>();
    }

    void Update()
    {
        var deltaPosition = Speed * Time.deltaTime;
        // The stored spline position is advanced before Move runs, even when the squad is empty or
        // the lead vehicle is blocked.
        _squad.transformInfo.splinePosition += deltaPosition;
        Move(deltaPosition);
    }
    
    public void Move(float deltaPosition)
    {
        if (_squad.isEmpty)
        {
            return;
        }
        if (deltaPosition > 0)
        {
            if(_squad.GetFirstVechicle.TryMoveForward(deltaPosition, true, _squad.isOffsetter))
            {
                for (int i = 1; i < _squad.vechicles.Count; i++)
                {
                    _squad.vechicles[i].MoveWagonPositionByPrevious(deltaPosition, _squad.vechicles[i - 1]);
                }
            }
            else
            {
                Jalnovio.Singleton<TrainEvents>.Instance.TrainHitObstacle();
            }
        }
        else if (deltaPosition < 0)
        {
            if (_squad.GetLastVechicle.TryMoveBack(deltaPosition, true, _squad.isOffsetter))
            {
                for (int i = _squad.vechicles.Count-2; i >= 0; i--)
                {
                    _squad.vechicles[i].MoveWagonPositionByNext(deltaPosition, _squad.vechicles[i+1]);
                }
            }
            else
            {
                Jalnovio.Singleton<TrainEvents>.Instance.TrainHitObstacle();
            }
        }
    }
}

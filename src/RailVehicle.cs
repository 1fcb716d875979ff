/*
 * Places a wagon's scene object on the track using two axleboxes, each driven by its own track
 * controller. Each positioning method places one axle first, copies that axle's controller
 * settings to the other and shifts the other by AxleboxDistance. Neighbouring wagons are chained
 * through ResetWagonPositionByPrevious and the MoveWagonPositionBy methods using the overhang
 * lengths. SetBodyPosition then refreshes both axles' visuals and puts the body between them.
 * GetPlayerVehicle links the scene object back to the profile vehicle through
 * TrainWagonMissionSlot.
 */
using UnityEngine;

public class RailVehicle : MonoBehaviour
{

    [Header("Physic")]
    public float withLoadMass;

    [Header("Parts")]
    public TrainAxleboxPseudoPhysic AxleFront;
    public TrainAxleboxPseudoPhysic AxleBack;
    public GameObject Body;
    public TrainJoint JointFront;
    public TrainJoint JointBack;

    [Header("Display & Logic")]
    public float totalLength;
    public float totalHeight;
    public float jointsHeight;
    public float FrontLength;
    public float BackLength;
    public float AxleboxDistance;
    public float FrontAxleboxDistance;
    public float BackAxleboxDistance;
    /// <summary>
    /// Weights that blend the two axle positions into the body position, so 0.5 and 0.5 put the
    /// body midway; the offsetter uses the same blend.
    /// </summary>
    public float FrontAxleboxFactor;
    public float BackAxleboxFactor;

    [Header("Camera")]
    public Transform camHandle;

    [Header("Fuel")]
    public bool noFuel;

    /// <summary>
    /// Resolved lazily and cached, but only once non-null, so a missing component or vehicle is
    /// looked up again on each read.
    /// </summary>
    public PlayerRailVehicle GetPlayerVehicle
    {
        get
        {
            if (_playerVehicle == null)
            {
                if (_trainWagonMissionSlot == null)
                {
                    _trainWagonMissionSlot = GetComponent<TrainWagonMissionSlot>();
                }
                if (_trainWagonMissionSlot != null)
                {
                    _playerVehicle = _trainWagonMissionSlot.playerVehicle;
                }
            }
            return _playerVehicle;
        }
    }

    protected TrainWagonMissionSlot _trainWagonMissionSlot = null;

    protected PlayerRailVehicle _playerVehicle = null;

    #region set position


    public void ResetWagonPosition(RailwayLaneController.TransformInfo sourceInfo, bool isOffsetter)
    {

        AxleFront.Controller.info.CopySettings(sourceInfo);
        AxleFront.Controller.SetPosition(sourceInfo.roadPosition);
        // The front axle takes the source settings and road position and is reset by -0.0001. The
        // back axle then copies the front's controller and is shifted by -AxleboxDistance.
        AxleFront.Reset(-0.0001f);

        AxleBack.Controller.CopySettings(AxleFront.Controller);
        AxleBack.Reset(-AxleboxDistance);

        SetBodyPosition(isOffsetter);

    }

    public void ResetWagonPositionByPrevious(RailVehicle previousWagon)
    {

        AxleFront.Controller.CopySettings(previousWagon.AxleBack.Controller);
        // The front axle starts from the previous wagon's back axle and is shifted back by both
        // overhangs. A previous BackLength of 3 plus an own FrontLength of 2.5 gives -5.5.
        AxleFront.Reset(-(previousWagon.BackLength + FrontLength));

        AxleBack.Controller.CopySettings(AxleFront.Controller);
        AxleBack.Reset(-AxleboxDistance);

        SetBodyPosition(false);
    }
    #endregion

    #region public methods

    public float GravityForce(float gravity)
    {
        // Along-track share of weight, from the axle height difference over AxleboxDistance. Mass
        // 1000 and gravity 9.81 with the back axle 0.5 higher over 10 gives 490.5; the result is
        // positive when the back is higher than the front.
        return withLoadMass * gravity * (AxleBack.transform.position.y - AxleFront.transform.position.y) / AxleboxDistance;
    }


    public bool TryMoveForward(float deltaPosition, bool callsRailwayEvents, bool isOffsetter)
    {
        bool retValue = AxleFront.TryMove(deltaPosition, deltaPosition, callsRailwayEvents);
        // The back axle follows only if the front axle could move. The body is refreshed either
        // way, and the result tells the caller whether the move succeeded.
        if (retValue)
        {

            AxleBack.Controller.CopySettings(AxleFront.Controller);
            AxleBack.Reset(-AxleboxDistance, deltaPosition);
        }

        SetBodyPosition(isOffsetter);
        return retValue;
    }

    public bool TryMoveBack(float deltaPosition, bool callsRailwayEvents, bool isOffsetter)
    {
        // Mirror of TryMoveForward: the back axle leads, and the front axle is shifted by
        // +AxleboxDistance from it.
        bool retValue = AxleBack.TryMove(deltaPosition, deltaPosition, callsRailwayEvents);
        if (retValue)
        {
            AxleFront.Controller.CopySettings(AxleBack.Controller);
            AxleFront.Reset(AxleboxDistance, deltaPosition);
        }
        SetBodyPosition(isOffsetter);
        return retValue;
    }

    public void MoveWagonPositionByPrevious(float deltaPosition, RailVehicle previousWagon)
    {

        AxleFront.Controller.CopySettings(previousWagon.AxleBack.Controller);
        AxleFront.Reset(-(previousWagon.BackLength + FrontLength), deltaPosition);

        AxleBack.Controller.CopySettings(AxleFront.Controller);
        AxleBack.Reset(-AxleboxDistance, deltaPosition);

        SetBodyPosition(false);
    }

    public void MoveWagonPositionByNext(float deltaPosition, RailVehicle nextWagon)
    {

        AxleBack.Controller.CopySettings(nextWagon.AxleFront.Controller);
        // The back axle is shifted by +(next FrontLength + own BackLength) from the next wagon's
        // front axle, and the front axle is then shifted a further AxleboxDistance.
        AxleBack.Reset(nextWagon.FrontLength + BackLength, deltaPosition);

        AxleFront.Controller.CopySettings(AxleBack.Controller);
        AxleFront.Reset(AxleboxDistance, deltaPosition);

        SetBodyPosition(false);
    }


    public MGAiLane Spline
    {
        get { return this.AxleFront.Controller.info.spline; }

        set
        {
            // Both axles get the same lane, while the getter reads only the front axle.
            this.AxleFront.Controller.info.spline = value;
            this.AxleBack.Controller.info.spline = value;

        }
    }
    #endregion
    private void SetBodyPosition(bool isOffsetter)
    {
        // Only an offsetter passes the blended expected position to MGStreamManager.SetOffset, and
        // it does so before the visuals are refreshed.
        if (isOffsetter)
            MGStreamManager.GetInstance().SetOffset(this.AxleFront.Controller.expectedPos*
            this.FrontAxleboxFactor + this.AxleBack.Controller.expectedPos * this.BackAxleboxFactor);
        this.AxleFront.Controller.RefreshVisualPosition();
        this.AxleBack.Controller.RefreshVisualPosition();

        Body.transform.position = this.AxleFront.transform.position * FrontAxleboxFactor + AxleBack.transform.position * BackAxleboxFactor;
        // Turns the body to face the front axle.
        Body.transform.LookAt(AxleFront.transform);
    }

    void OnDrawGizmosSelected()
    {
        // Draws 8-unit vertical markers at the joints, the axles, the blended body point and the
        // actual body, so a body away from the blended point shows as two separate markers.
        if (JointFront != null)
        {
            Gizmos.DrawLine(JointFront.transform.position, JointBack.transform.position);
            Gizmos.DrawLine(JointFront.transform.position, JointFront.transform.position + Vector3.up * 8);
            Gizmos.DrawLine(JointBack.transform.position, JointBack.transform.position + Vector3.up * 8);
        }

        Gizmos.DrawLine(AxleFront.transform.position, AxleFront.transform.position + Vector3.up * 8);
        Gizmos.DrawLine(AxleBack.transform.position, AxleBack.transform.position + Vector3.up * 8);


        Gizmos.DrawLine(AxleFront.transform.position * FrontAxleboxFactor + AxleBack.transform.position * BackAxleboxFactor,
            AxleFront.transform.position * FrontAxleboxFactor + AxleBack.transform.position * BackAxleboxFactor + Vector3.up * 8);

        Gizmos.DrawLine(Body.transform.position, Body.transform.position + Vector3.up * 8);
    }

    void Start()
    {
        // Checks at start that the placement dimensions are positive and logs the wagon by name if
        // any is not; the wagon still runs.
        if ((totalLength <= 0) || (jointsHeight <= 0) || (FrontLength <= 0) || (BackLength <= 0) || (AxleboxDistance <= 0) || (FrontAxleboxDistance <= 0)
            || (BackAxleboxDistance <= 0) || (FrontAxleboxFactor <= 0) || (BackAxleboxFactor <= 0))
            Debug.LogError("coś jest mocno nie tak z tym wagonem: " + this.name + ". jeden lub więcej wymiarów ==0 ", this);

    }
}

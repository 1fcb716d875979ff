/*
 * Drives one pooled car along chained spline lanes. TurnOn takes a car from the pool and places
 * it. Each LateUpdate then aims two forward rays at a probe point raySize ahead on the lane,
 * brakes or accelerates by what they hit, and calls Move to advance the lane position. Move picks
 * a random connected lane near a lane's end. The car goes back to the pool, inactive, when it runs
 * off a lane with no successor or strays beyond spawnDistanceMax from the origin. Pool membership
 * lives in AICarManager.availableAICars, which the spawn points also draw from.
 */
using UnityEngine;
using System.Collections.Generic;
public class AICar : MonoBehaviour
{

    /// <summary>
    /// Lane and distance along it that place the car; TurnOn fills it and Move advances it.
    /// </summary>
    public RailwayLaneController.TransformInfo info;

    [HideInInspector]
    public bool useProbe;
    private Vector3 probePosition;

    [HideInInspector]
    public RailwayLaneController.TransformInfo probeInfo;

    /// <summary>
    /// TurnOn sets mainSpeed, currentMaxSpeed and currentSpeed to the spawn speed; LateUpdate keeps
    /// currentSpeed between 0 and currentMaxSpeed.
    /// </summary>
    public float mainSpeed;
    public float currentMaxSpeed;
    public float currentSpeed;
    float currentAngleToDo;

    /// <summary>
    /// rayDistance only sets the double-braking threshold, at half its value; the rays themselves
    /// are raySize long, and raySize is also how far ahead the probe sits.
    /// </summary>
    public float rayDistance;
    public Vector3 rayHeight;
    public float raySize;
    public LayerMask raycastMask;

    /// <summary>
    /// Distance to the nearest forward hit this frame; 1000 means nothing was hit.
    /// </summary>
    public float collisionDistanceTotal = 1000;

    //helpers
    public bool knowWhereToGoNext;
    /// <summary>
    /// knowWhereToGoNext is set once the car is within 30 units of its lane's end and nextLane has
    /// been picked, so the random choice happens once per lane; a null nextLane makes the car leave
    /// at the lane's end.
    /// </summary>
    public MGAiLane nextLane;

    public Transform LightTransformLeft;
    public Transform LightTransformRight;
    private Ray rayForwardLeft0 = new Ray();
    private Ray rayForwardLeft1 = new Ray();
    private Ray rayForwardLeft2 = new Ray();
    private Ray rayForwardRight0 = new Ray();
    private Ray rayForwardRight1 = new Ray();
    private Ray rayForwardRight2 = new Ray();
    private RaycastHit hitInfoForwardLeft0 = new RaycastHit();
    private RaycastHit hitInfoForwardLeft1 = new RaycastHit();
    private RaycastHit hitInfoForwardLeft2 = new RaycastHit();
    private RaycastHit hitInfoForwardRight0 = new RaycastHit();
    private RaycastHit hitInfoForwardRight1 = new RaycastHit();
    private RaycastHit hitInfoForwardRight2 = new RaycastHit();
    private Collider myCollider;


    /// <summary>
    /// Speed gained per second on a free road and lost per second while blocked; the loss doubles
    /// when the hit is closer than rayDistance / 2.
    /// </summary>
    public float acc = 30;
    public float brakeForce = 30;

    public bool collisionTotal;

    // --------------- Ray creator functions ---------------
    private Ray CreateRayForwardRight0()
    {
        // Rays start at the light transforms, so the LookAt in RefreshProbe decides where they
        // point.
        return new Ray(LightTransformRight.position, LightTransformRight.forward);
    }
    private Ray CreateRayForwardRight1()
    {
        // The 1 and 2 variants bend sideways by 0.2 and by 1 times the transform's right axis,
        // outward on each side.
        return new Ray(LightTransformRight.position, LightTransformRight.forward + LightTransformRight.right * 0.2f);
    }
    private Ray CreateRayForwardRight2()
    {
        return new Ray(LightTransformRight.position, LightTransformRight.forward + LightTransformRight.right);
    }
    private Ray CreateRayForwardLeft0()
    {
        return new Ray(LightTransformLeft.position, LightTransformLeft.forward);
    }
    private Ray CreateRayForwardLeft1()
    {
        return new Ray(LightTransformLeft.position, LightTransformLeft.forward + LightTransformLeft.right * -0.2f);
    }
    private Ray CreateRayForwardLeft2()
    {
        return new Ray(LightTransformLeft.position, LightTransformLeft.forward + LightTransformLeft.right * -1f);
    }
    // --------------- Ray creator functions ---------------

    bool _available = true;
    /// <summary>
    /// Reads pool membership straight from AICarManager.availableAICars. Setting it to true adds
    /// the car once and deactivates it; setting it to false removes the car and reactivates it, so
    /// the pooled and active states change together here.
    /// </summary>
    private bool Available
    {
        get
        {
            return AICarManager.Instance.availableAICars.Contains(this);
        }
        set
        {
            if (value)
            {
                if (!AICarManager.Instance.availableAICars.Contains(this))
                {
                    AICarManager.Instance.availableAICars.Add(this);
                }
                this.gameObject.SetActive(false);
            }
            else
            {
                AICarManager.Instance.availableAICars.Remove(this);
                this.gameObject.SetActive(true);
            }
        }
    }
    void Start()
    {
        // Collider that CastRays discounts, so a ray whose first hit is the car's own body counts
        // as no hit.
        myCollider = GetComponent<Collider>();
    }
    /// <summary>
    /// Starts the car at sourceSpeed on sourceInfo's lane. It clears any lane choice left from a
    /// previous run, resets all three speeds and snaps the rotation, so the car does not turn in
    /// from its old heading.
    /// </summary>
    public void TurnOn(float sourceSpeed, RailwayLaneController.TransformInfo sourceInfo)
    {
        useProbe = true;
        knowWhereToGoNext = false;
        nextLane = null;
        currentSpeed = currentMaxSpeed = mainSpeed = sourceSpeed;
        // The car keeps one TransformInfo of its own, made on first use and afterwards refilled
        // from sourceInfo by CopySettings.
        if (info == null)
        {
            info = new RailwayLaneController.TransformInfo(sourceInfo);
        }
        else
        {
            info.CopySettings(sourceInfo);
        }
        // The car leaves the pool first, so a start beyond spawnDistanceMax sends it back there.
        Available = false;
        PlaceMe(true);
    }
    public void TurnOff()
    {
        Available = true;
    }

    /// <summary>
    /// Turns info into a world pose. The position is shifted by MGStreamManager.positionOffset, and
    /// the distance limit is measured from the origin of that shifted space.
    /// </summary>
    public void PlaceMe(bool immediate = false)
    {
        info.calculatePositionAndRotation();
        transform.position = info.position - MGStreamManager.positionOffset;
        // A car farther than spawnDistanceMax from the origin goes back to the pool and is not
        // rotated.
        if (transform.position.magnitude > AICarManager.Instance.spawnDistanceMax)
        {
            TurnOff();
            return;
        }
        if (immediate)
        {
            transform.rotation = info.rotation;
        }
        else
        {
            currentAngleToDo = Quaternion.Angle(transform.rotation, info.rotation);

            // Turning is capped at 90 degrees per second at speed 20 and scales with speed. With
            // deltaTime 0.02 and speed 20, maxAngle is 1.8, so a 9 degree gap lerps 0.2 of the way
            // and a 1 degree gap snaps shut. At speed 0 the car does not turn.
            float maxAngle = 90 * Time.deltaTime * (currentSpeed / 20f);
            if (currentAngleToDo <= maxAngle)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, info.rotation, 1);
            }
            else
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, info.rotation, maxAngle / currentAngleToDo);
            }
        }
    }

    public void Move(float distance)
    {
        info.splinePosition += distance;
        // Within the last 30 units the next lane is picked once, so the probe can already look
        // onto it.
        if (info.splinePosition > info.spline.linearSpline.Length - 30)
        {
            if (!knowWhereToGoNext)
            {
                knowWhereToGoNext = true;

                nextLane = info.spline.GetRandomConnectedLane();
            }
            if (info.splinePosition > info.spline.linearSpline.Length)
            {
                // Without a successor the car leaves at the lane's end.
                if (nextLane == null)
                {
                    TurnOff();
                    return;
                }
                // The excess carries over: on a lane 100 long, position 98 plus 5 gives 103, which
                // becomes 3 on nextLane. Clearing knowWhereToGoNext lets the new lane get its own
                // pick.
                info.splinePosition -= info.spline.linearSpline.Length;
                info.spline = nextLane;
                knowWhereToGoNext = false;
            }
        }
        PlaceMe();
    }

    /// <summary>
    /// Moves a copy of info raySize ahead and points both light transforms at it, so the rays
    /// follow the lane through curves and onto nextLane.
    /// </summary>
    void RefreshProbe()
    {
        if (useProbe)
        {

            probeInfo.CopySettings(info);
            probeInfo.splinePosition += raySize;
            // Past the lane's end the probe wraps onto nextLane; without one,
            // calculatePositionAndRotation is not called for it.
            if (probeInfo.splinePosition > probeInfo.spline.linearSpline.Length)
            {
                if (nextLane != null)
                {
                    probeInfo.splinePosition -= probeInfo.spline.linearSpline.Length;
                    probeInfo.spline = nextLane;
                    probeInfo.calculatePositionAndRotation();
                }
            }
            else
            {
                probeInfo.calculatePositionAndRotation();
            }

            // Raised one unit and shifted into the same space as transform.position. A target
            // closer than 5 is replaced by a point 5 ahead along the car's forward.
            probePosition = probeInfo.position + Vector3.up - MGStreamManager.positionOffset;
            if (Vector3.Distance(transform.position, probePosition) < 5)
            {
                probePosition = transform.position + transform.forward * 5;
            }
            LightTransformLeft.LookAt(probePosition, Vector3.up);
            LightTransformRight.LookAt(probePosition, Vector3.up);
        }
    }

    /// <summary>
    /// Casts the two straight rays, raySize long and filtered by raycastMask, and keeps the nearest
    /// hit distance in collisionDistanceTotal.
    /// </summary>
    public void CastRays()
    {
        // Reset to the no-hit value before any ray can lower it.
        collisionDistanceTotal = 1000;


        rayForwardLeft0 = CreateRayForwardLeft0();
        rayForwardRight0 = CreateRayForwardRight0();

        bool hit0left = Physics.Raycast(rayForwardLeft0, out hitInfoForwardLeft0, raySize, raycastMask.value) && hitInfoForwardLeft0.collider != myCollider;
        bool hit0right = Physics.Raycast(rayForwardRight0, out hitInfoForwardRight0, raySize, raycastMask.value) && hitInfoForwardRight0.collider != myCollider;

        if (hit0left && hitInfoForwardLeft0.distance < collisionDistanceTotal) collisionDistanceTotal = hitInfoForwardLeft0.distance;
        if (hit0right && hitInfoForwardRight0.distance < collisionDistanceTotal) collisionDistanceTotal = hitInfoForwardRight0.distance;

        collisionTotal = hit0left || hit0right;
    }

    /// <summary>
    /// Order matters: the probe aims the light transforms, the rays then read them, and the speed
    /// they settle is what Move uses this frame.
    /// </summary>
    void LateUpdate()
    {
        RefreshProbe();
        CastRays();

        if (collisionTotal)
        {
            // Example with brakeForce 30 and deltaTime 0.02: 0.6 speed is lost per frame, or 1.2
            // when the hit is within rayDistance / 2. Under 2 units the speed drops straight to 0,
            // and the clamp keeps it there.
            float maxfallof = brakeForce * Time.deltaTime;
            if (collisionDistanceTotal < 2)
            {
                currentSpeed = 0;
            }
            else if (collisionDistanceTotal < rayDistance / 2)
            {
                maxfallof *= 2;
            }
            currentSpeed = Mathf.Clamp(currentSpeed - maxfallof, 0, currentMaxSpeed);
        }
        else
        {
            // On a free road speed rises by acc per second, up to currentMaxSpeed.
            if (currentSpeed < currentMaxSpeed)
            {
                currentSpeed = Mathf.Clamp(currentSpeed + acc * Time.deltaTime, 0, currentMaxSpeed);
            }
        }
        Move(currentSpeed * Time.deltaTime);
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (useProbe)
        {

            Gizmos.DrawWireCube(probePosition, Vector3.one * 0.2f);
        }
        Gizmos.color = new Color(1, 1, 1, 1);
        Gizmos.DrawWireCube(LightTransformLeft.position, Vector3.one * 0.2f);
        Gizmos.DrawWireCube(LightTransformRight.position, Vector3.one * 0.2f);

        Gizmos.DrawRay(rayForwardLeft0.origin, rayForwardLeft0.direction * raySize);
        Gizmos.DrawRay(rayForwardRight0.origin, rayForwardRight0.direction * raySize);

        // Red cube above the car while a ray is blocked, green otherwise.
        Gizmos.color = collisionTotal ? new Color(1, 0, 0, 1) : new Color(0, 1, 0, 1);
        Gizmos.DrawCube(transform.position + rayHeight * 2, Vector3.one * 2);
    }
}

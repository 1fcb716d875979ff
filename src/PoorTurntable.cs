/*
 * Lets a train squad be turned on a turntable and keeps the HUD told about the squad's position
 * and motion. Trigger callbacks remember the locomotive and squad that entered, and the static
 * locomotive start and stop events re-check whether the whole locomotive stands on the disc. A
 * turn request parents the squad under the turntable, then a coroutine snaps the disc to its new
 * angle while the screen is faded out. The squad is then handed back with its saved state and set
 * up on a reversed lane. The turn ends with a turned event and an autosave.
 */
using Jalnovio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PoorTurntable : MonoBehaviour
{
    public Transform turntableTransform;
    public SphereCollider turntableCollider;
    public float radiusOffset = 1;
    /// <summary>
    /// Applied to the sphere collider in Start, so the trigger radius is always 13 whatever the
    /// collider was set to in the scene.
    /// </summary>
    private float detectRadius = 13f;
    public BoxCollider detachZoneCollider;
    private DetachZone dz;
    public Vector3 detachColliderSize = new Vector3(80f, 20f, 30f);
    public TrainSquad caughtSquad;
    public Transform originalSquadTransformParent;
    /// <summary>
    /// Filled in by catchTrainSquad and written back to the squad by releaseTrainSquad, so those
    /// two calls must come in pairs.
    /// </summary>
    public TrainSquad.SquadState originalCaughtSquadState = TrainSquad.SquadState.Controlled;
    public bool rotating;
    public bool squadInside;
    public bool trainIsStopped;
    public RectTransform okBtn;
    public RectTransform detachBtn;
    public float dist;
    /// <summary>
    /// Compared against squared distances, so 100 means each axle must lie within 10 units of the
    /// centre.
    /// </summary>
    public float sqrRadius = 100;
    private TrainLocomotivePseudoPhysic loco;
    private int currentPosition;
    private int nextPosition;
    private Quaternion startRotation;
    private Quaternion endRotation;
    private int positionsCount = 2;
    private float progress;
    private float speed = 400f;
    private float distance;

    private void Start()
    {
        turntableCollider.radius = detectRadius;
    }
    /// <summary>
    /// Remembers the squad's parent and state before moving it under the turntable, so the squad
    /// turns with the disc; it is set Free for the duration of the turn.
    /// </summary>
    void catchTrainSquad()
    {
        originalSquadTransformParent = caughtSquad.transform.parent;
        caughtSquad.transform.SetParent(turntableTransform);
        originalCaughtSquadState = caughtSquad.state;
        caughtSquad.state = TrainSquad.SquadState.Free;
    }
    /// <summary>
    /// Runs after the disc has been rotated, restoring the state saved by catchTrainSquad before
    /// the lane is rebuilt.
    /// </summary>
    void releaseTrainSquad()
    {
        caughtSquad.transform.AttachTransform();
        caughtSquad.state = originalCaughtSquadState;
        SetNewSquadLane();
    }

    /// <summary>
    /// Copies the first axle controller's lane info into the squad, reverses it on that lane and
    /// resets the wagons, so after a turn the squad drives the other way along the same lane.
    /// </summary>
    void SetNewSquadLane()
    {
        caughtSquad.transformInfo.CopySettings(caughtSquad.GetFirstAxle.Controller.info);
        caughtSquad.transformInfo.ReverseOnCurrentLane();
        caughtSquad.ResetWagons();
    }
    void TrainStopped()
    {
        trainIsStopped = true;
        if (IsWholeLocoOnTurntable())
            HUDEvents.Instance.TurntableStateChanged(this);        
    }
    /// <summary>
    /// Tests both main-locomotive axles against the turntable centre and stores the result in
    /// squadInside, which also sets the gizmo colour. With no argument it uses caughtSquad, and it
    /// returns false when there is no squad or no main locomotive.
    /// </summary>
    private bool IsWholeLocoOnTurntable(TrainSquad tmpSquad = null)
    {
        squadInside = false;
        if (!tmpSquad) tmpSquad = caughtSquad;

        if (tmpSquad != null && tmpSquad.GetMainLoco != null)
        {
            // The stream manager's position offset is added to the turntable position so the
            // centre is compared in the same space as the spline centres.
            Vector3 trunatblecenter = transform.position + MGStreamManager.positionOffset;

            bool frontInside = (tmpSquad.GetMainLoco.AxleFront.Controller.info.spline.Center - trunatblecenter).sqrMagnitude < sqrRadius;
            bool backInside = (tmpSquad.GetMainLoco.AxleBack.Controller.info.spline.Center - trunatblecenter).sqrMagnitude < sqrRadius;

            squadInside = frontInside && backInside;

            return squadInside;
        }

        return false;
    }

    void TrainStarted()
    {
        trainIsStopped = false;
        if (IsWholeLocoOnTurntable())
            HUDEvents.Instance.TurntableStateChanged(this);        
    }
    void CheckIfOnTurnatble(bool status)
    {
        caughtSquad.isOnTurntable = status;
    }

    private void Awake()
    {
    }
    /// <summary>
    /// Subscribes to the static locomotive events, which OnDisable removes again. It also keeps
    /// RectTransforms taken from the button prefab assets loaded from Resources.
    /// </summary>
    private void OnEnable()
    {
        TrainEvents.OnLocoStartMoving += TrainStarted;
        TrainEvents.OnLocoStopMoving += TrainStopped;
        GameObject orangeBtnPF = Resources.Load("Prefabs/UI/ModalWindowOrangeButton") as GameObject;
        GameObject grayBtnPF = Resources.Load("Prefabs/UI/ModalWindowGrayButton") as GameObject;
        okBtn = orangeBtnPF.GetComponent<RectTransform>();
        detachBtn = grayBtnPF.GetComponent<RectTransform>();

    }

    private void OnDisable()
    {
        TrainEvents.OnLocoStartMoving -= TrainStarted;
        TrainEvents.OnLocoStopMoving -= TrainStopped;
    }

    /// <summary>
    /// The locomotive is looked up above the collider that entered, and the squad above that
    /// locomotive. Both must be found before the HUD is told of the entry.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        TrainLocomotivePseudoPhysic loco = other.GetComponentInParent<TrainLocomotivePseudoPhysic>();

        if (loco != null)
        {
            TrainSquad squad = loco.GetComponentInParent<TrainSquad>();
            if (squad != null)
            {
                this.loco = loco;
                caughtSquad = squad;
                HUDEvents.Instance.TurntableEnter(this);
            }
        }
    }
    /// <summary>
    /// Clears only the locomotive; caughtSquad stays set after the exit.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        TrainLocomotivePseudoPhysic loco = other.GetComponentInParent<TrainLocomotivePseudoPhysic>();

        if (loco != null)
        {
            this.loco = null;
            HUDEvents.Instance.TurntableExit(this);
        }
    }
    /// <summary>
    /// The squad must be caught before the coroutine starts, because Rotate releases it once the
    /// new angle is set.
    /// </summary>
    public void RotateMePleaseRight()
    {
        catchTrainSquad();
        if (turntableTransform != null)
            startRotation = turntableTransform.localRotation;

        nextPosition++;
        // Integer arithmetic with two positions: nextPosition 1 gives 180 degrees and 2 gives 360,
        // so each call adds half a turn.
        endRotation = Quaternion.Euler(0f, nextPosition * 360 / positionsCount, 0f);
        rotating = true;
        StartCoroutine(Rotate());
        HUDEvents.Instance.TurntableStateChanged(this);
        HUDEvents.Instance.HideUIControllPanel();
    }
    /// <summary>
    /// The disc snaps to endRotation instead of turning over time. That only happens after the
    /// fade-out completes, so the jump stays hidden behind a faded screen.
    /// </summary>
    private IEnumerator Rotate()
    {
        yield return FadeScreen.Instance.FadeOut(0.5f);

        if (turntableTransform != null)
            turntableTransform.localRotation = endRotation;

        currentPosition = nextPosition;
        rotating = false;
        HUDEvents.Instance.TurntableStateChanged(this);
        HUDEvents.Instance.ShowUIControllPanel();
        // Releasing here, after the new angle is set, means the reversed lane is computed with the
        // squad in its turned position.
        releaseTrainSquad();
        yield return new WaitForSeconds(0.2f);
        yield return FadeScreen.Instance.FadeIn(0.5f);

        TrainEvents.Instance.TrainTurned();

        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }

    /// <summary>
    /// Draws the detection radius widened by radiusOffset, blue while the last check found the
    /// whole locomotive inside and green otherwise.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (squadInside)
            Gizmos.color = Color.blue;
        else
            Gizmos.color = Color.green;

        Gizmos.DrawWireSphere(turntableCollider.transform.position, turntableCollider.radius + radiusOffset);
    }
}

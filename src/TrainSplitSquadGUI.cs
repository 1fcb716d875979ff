/*
 * Shows on-screen buttons that uncouple the player's current train at its couplings. ShowSplitGui
 * scans adjacent vehicle pairs, skipping pairs where both have a locomotive component, and records
 * the coupling joint plus the pair's index. FillButtonsContainer then makes one button per joint,
 * and each button calls SplitSquad with its index. Each frame, Update places button i over joint i
 * on screen. After a split the joint lists are rebuilt but no buttons are created. Spawning, the
 * locomotive starting and freight mission completion clear the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainSplitSquadGui : MonoBehaviour
{
    public RectTransform detachButtonsContainer;
    public RectTransform detachButtonPrefab;
    public RectTransform detachUI;

    void OnEnable()
    {
        TrainEvents.OnLocoStartMoving += HideDetachUI;
        TrainEvents.OnPlayerTrainSpawn += TrainSpawn;
        GameEvents.OnFreightMissionCompleted += MissionCompleted;
    }

    void OnDisable()
    {
        TrainEvents.OnLocoStartMoving -= HideDetachUI;
        TrainEvents.OnPlayerTrainSpawn -= TrainSpawn;
        GameEvents.OnFreightMissionCompleted -= MissionCompleted;
    }

    void MissionCompleted(MissionSlot m)
    {
        HideDetachUI();
    }

    void TrainSpawn(TrainSquad ts)
    {
        ClearButtonsContainer();
        joints.Clear();
        wagonSplitIndex.Clear();
    }

    void ShowDetachUI()
    {
        // The regular entry needs at least two vehicles and the squad on a turntable, while the
        // F-key path skips the turntable check.
        if (Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.vechicles.Count <= 1 ||
            !Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.isOnTurntable) return;
        ShowSplitGui();
        FillButtonsContainer();
    }

    void ShowDetachUIAfterFreightMission()
    {
        if (Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.vechicles.Count <= 1) return;
        ShowSplitGui();
        FillButtonsContainer();
    }

    void HideDetachUI()
    {
        ClearButtonsContainer();
    }

    void Start()
    {
    }

    void Split(int index)
    {
        Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.SplitSquad(index);
        joints.Clear();
        wagonSplitIndex.Clear();
        ClearButtonsContainer();
        ShowSplitGui();
    }

    void ClearButtonsContainer()
    {
        foreach (Transform child in detachButtonsContainer.transform)
            Destroy(child.gameObject);
    }

    void FillButtonsContainer()
    {
        ClearButtonsContainer();
        for (int i = 0; i < joints.Count; i++)
        {
            var button = Instantiate(detachButtonPrefab);
            button.SetParent(detachButtonsContainer);
            // Copied into a local so each button's lambda captures its own index rather than the
            // shared loop variable.
            int index = wagonSplitIndex[i];
            button.GetComponent<Button>().onClick.AddListener(
                () => { Split(index); }
            );
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F) == true)
        {
            ShowDetachUIAfterFreightMission();
            return;
        }

        // Relies on child i of the container matching joints[i], and stops once the container has
        // no children.
        for (int i = 0; i < joints.Count; i++)
        {
            if (detachButtonsContainer.childCount == 0)
                break;
            if (Camera.main == null)
                return;

            // WorldToScreenPoint gives pixel x and y, with z as depth in front of the camera. A z
            // below zero means the joint is behind the camera, so its button is hidden.
            Vector3 point = Camera.main.WorldToScreenPoint(joints[i].transform.position);
            Transform currentChild = detachButtonsContainer.GetChild(i);

            if (point.z < 0)
                currentChild.gameObject.SetActive(false);
            else
            {
                currentChild.gameObject.SetActive(true);
                detachButtonsContainer.GetChild(i).position = point;
            }
        }
    }

    public List<GameObject> joints = new List<GameObject>();
    public List<int> wagonSplitIndex = new List<int>();

    public void ShowSplitGui()
    {
        joints.Clear();
        wagonSplitIndex.Clear();
        // Runs over pairs (i, i+1). With three vehicles it checks pairs 0-1 and 1-2, and the
        // stored index is the pair's front vehicle index that is passed to SplitSquad.
        for (int i = 0; i <= Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.vechicles.Count - 2; i++)
        {
            RailVehicle firstRailVehicle = Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.vechicles[i];
            RailVehicle secondRailVehicle =
                Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.vechicles[i + 1];
            TrainLocomotivePseudoPhysic firstLoco = firstRailVehicle.gameObject.GetComponent<TrainLocomotivePseudoPhysic>();
            TrainLocomotivePseudoPhysic secondLoco = secondRailVehicle.gameObject.GetComponent<TrainLocomotivePseudoPhysic>();
            if ((firstLoco != null) && (secondLoco != null)) continue;
            FindJoint(firstRailVehicle, secondRailVehicle, i);
        }
    }

    private void FindJoint(RailVehicle railVehicle, RailVehicle nextRailVehicle, int wagonIndex)
    {
        Vector3 p1Front = railVehicle.JointFront.transform.position;
        Vector3 p1Back = railVehicle.JointBack.transform.position;
        Vector3 p2Body = nextRailVehicle.Body.transform.position;
        // Whichever of the vehicle's front or back joint is closer to the next vehicle's body is
        // taken as the coupling between them, so the choice does not depend on which way the
        // vehicle faces.
        if (Vector3.Distance(p1Front, p2Body) < Vector3.Distance(p1Back, p2Body))
            joints.Add(railVehicle.JointFront.gameObject);
        else
            joints.Add(railVehicle.JointBack.gameObject);
        wagonSplitIndex.Add(wagonIndex);
    }

}

/*
 * Runs a timed coroutine that keeps trying to place an AI train on a roadway next to the one the
 * player's train is on. A single release runs the same attempt on demand and retries every physics
 * step. Each attempt calls singleSpawnFunction, which returns 0 on success or a nonzero code for
 * the first check that blocked it, and that code is stored in lastError. A success draws a new
 * random delay before the next attempt. The placement is traced with RailwayProbe from the
 * player's front axle, and startInfo, endInfo and the gizmo positions hold the latest values it
 * computed.
 */
using System.Collections;
using System.Collections.Generic;
using Jalnovio;
using UnityEngine;

public class TrainAiManager : MonoBehaviour
{
    private static TrainAiManager _instance;

    /// <summary>
    /// singleSpawnFunction only returns codes 0 to 10, so the starting 100 shows that no attempt
    /// has run yet.
    /// </summary>
    [Header("error that stops spawn")] public int lastError = 100;
    
    public bool enablation = true;
    public float spawnDistance = 100;
    /// <summary>
    /// These are the bounds in seconds for the delay between spawns. With both set to 90, every
    /// delay is exactly 90.
    /// </summary>
    public float spawnTimeMin = 90;
    public float spawnTimeMax = 90;
    public float spawnTime;

    /// <summary>
    /// A spawn is refused while any passenger or freight mission point lies closer than this to the
    /// world origin.
    /// </summary>
    public float minFromDworzecDistane = 1000;
    public float minPlayerSpeed = 10;

    public DoNotRespawnAiTrainHere[] DoNotRespawnZones;

    private TrainAiRandomSquadGenerator _squadGenerator;
    public List<AiTrainsSwitchersZonesManager.Zone> switcherZones;

    public static TrainAiManager Instance
    {
        get
        {
            // When Awake has not run yet, the instance is found by searching the scene.
            if (_instance == null)
            {
                _instance = FindObjectOfType<TrainAiManager>();
            }
            return _instance;
        }
    }
    
    TrainAiRandomSquadGenerator SquadGenerator
    {
        get
        {
            if (_squadGenerator == null)
            {
                _squadGenerator = GetComponent<TrainAiRandomSquadGenerator>();
            }
            return _squadGenerator;
        }
    }

    public void SetSwitcherZones(List<AiTrainsSwitchersZonesManager.Zone> inZones)
    {
        UndoRecorder.Record(this);
        
        // The list is copied so that later changes to the caller's list do not alter the stored
        // zones. Record and DirtMe wrap the change for UndoRecorder.
        switcherZones = new List<AiTrainsSwitchersZonesManager.Zone>(inZones);
        
        UndoRecorder.DirtMe(this);
    }
    
    void Awake()
    {
        _instance = this;
        
    }

    // Start is called before the first frame update
    void Start()
    {
        DoNotRespawnZones = GetComponentsInChildren<DoNotRespawnAiTrainHere>();
        // turnOn returns at once when enablation is already true, so the flag is cleared first to
        // let it start the loop.
        if (enablation)
        {
            enablation = false;
            turnOn();
        }
    }

    Coroutine UpdateCoroutineHandle;
    
    IEnumerator UpdateCoroutineFunction()
    {
        resetSpawnTime();
        WaitForSeconds waitALittleBit = new WaitForSeconds(5);
        while (enablation)
        {
            // Built for each wait, since resetSpawnTime draws a new spawnTime after every spawn.
            yield return new WaitForSeconds(spawnTime);

            // A failed attempt is retried every five seconds. A new delay is drawn only after a
            // success, so each timed wait leads to exactly one spawn.
            while ((lastError = singleSpawnFunction()) != 0)
            {
                yield return waitALittleBit;
            }
            resetSpawnTime();
        }
    }

    private Coroutine singleReleaseCoroutine = null;
    IEnumerator singleReleaseFunction()
    {
        // A new spawnTime drawn here only affects the periodic loop's next wait, because its
        // current WaitForSeconds was already built.
        while ((lastError = singleSpawnFunction()) != 0)
        {
            yield return new WaitForFixedUpdate();
        }
        resetSpawnTime();
    }

    public void singleReleaseButtonClick()
    {
        // Only one single release runs at a time, so clicking again restarts it.
        if (singleReleaseCoroutine != null)
        {
            StopCoroutine(singleReleaseCoroutine);
        }
        singleReleaseCoroutine = StartCoroutine(singleReleaseFunction());
    }

    
    public void turnOn()
    {
        if (enablation)
        {
            return;
        }
        enablation = true;
        UpdateCoroutineHandle = StartCoroutine(UpdateCoroutineFunction());
    }
    
    public void turnOff()
    {
        if (!enablation)
        {
            return;
        }
        enablation = false;
        // This stops the loop at once, instead of waiting for it to see the cleared flag after its
        // current wait.
        StopCoroutine(UpdateCoroutineHandle);
    }

    void resetSpawnTime()
    {
        spawnTime = Random.Range(spawnTimeMin, spawnTimeMax);
    }
    
    // returns int 0 if everything is ok
    int singleSpawnFunction()
    {
        foreach (PasMapMissionPoint mpp in TrainStationPassengersManager.Instance.pasMapMissionPoints)
        {
            // The distance is measured from the world origin, not from the player's train.
            float magnitude = mpp.transform.position.magnitude;
            if (magnitude < minFromDworzecDistane)
            {
                return 1;
            }
        }

        foreach (MapMissionPoint mpp in TracksManager.Instance.freightMissionPoints)
        {
            float magnitude = mpp.transform.position.magnitude;
            if (magnitude < minFromDworzecDistane)
            {
                return 2;
            }
        }

        foreach (var switcherZone in switcherZones)
        {
            // Switcher zones are tested against MGStreamManager.positionOffset instead of a
            // transform position.
            if (Vector3.Distance(switcherZone.position, MGStreamManager.positionOffset) < switcherZone.radius)
            {
                return 10;
            }
        }

        foreach (var zone in DoNotRespawnZones)
        {
            float magnitude = zone.transform.position.magnitude;
            if (magnitude < zone.radius)
            {
                return 9;
            }
        }

        // The absolute value makes the check apply in either direction of travel, so a slow player
        // blocks the spawn with code 3.
        if (Mathf.Abs(GameController.Instance.CurrentTrainPP.Speed) < minPlayerSpeed)
        {
            return 3;
        }

        var firstLaneController = GameController.Instance.CurrentTrainSquad.GetFirstAxle.Controller;
        MGAiLane firstLane = firstLaneController.info.spline;
        if (firstLane.parentRoadway == null)
        {
            return 4;
        }
        if (firstLane.parentRoadway.parentRoad == null)
        {
            return 5;
        }

        // The AI train needs a second roadway, so a road with fewer than two returns code 6.
        if (firstLane.parentRoadway.parentRoad.roadwayCount < 2)
        {
            return 6;
        }
        
        // If the player is on the first lane of roadway 0, the first lane of roadway 1 is taken.
        // Otherwise the first lane of roadway 0 is taken.
        MGAiLane secondLane = (firstLane ==
                               firstLane.parentRoadway.parentRoad.roadways[0].lanes[0]
            ? firstLane.parentRoadway.parentRoad.roadways[1]
            : firstLane.parentRoadway.parentRoad.roadways[0]).lanes[0];
        
        // This starts from a copy of the player's front-axle position, moved onto secondLane and
        // then reversed on it.
        startInfo = new RailwayLaneController.TransformInfo(firstLaneController.info);
        startInfo.spline = secondLane;
        startInfo.ReverseOnCurrentLane();
        // The ! binds tighter than ==, so the flag becomes true when it was false and speed is
        // non-negative, or when it was true and speed is negative. For example, false with speed
        // 15 gives true.
        startInfo.revertedSplineDirection = !startInfo.revertedSplineDirection == GameController.Instance.CurrentTrainPP.Speed >= 0;
        startInfo.RoadPositionFromSplinePosition();
        startInfo.calculatePositionAndRotation();

        // This probes spawnDistance backwards from startInfo, and the point it reaches becomes
        // endInfo.
        RailwayProbe.Instance.ProbeTheProbeByDistance(startInfo, -spawnDistance, true, false);

        List<MGAiLane> train1EndLanes = new List<MGAiLane>(RailwayProbe.Instance.probeData.lanes);

        endInfo =  new RailwayLaneController.TransformInfo(RailwayProbe.Instance.info);
        
        endInfo.calculatePositionAndRotation();
        
        // Probing spawnDistance forward from endInfo collects the lanes that the spawned train's
        // segment covers.
        RailwayProbe.Instance.ProbeTheProbeByDistance(endInfo, spawnDistance, true, false);

        List<MGAiLane> spawnSegmentLanes = new List<MGAiLane>(RailwayProbe.Instance.probeData.lanes);

        RailwayLaneController.TransformInfo proposedTrain2endPostion = new RailwayLaneController.TransformInfo(RailwayProbe.Instance.info);
        
        proposedTrain2endPostion.calculatePositionAndRotation();

        RailwayProbe.Instance.ProbeTheProbeByDistance(firstLaneController.info, spawnDistance, false, false);

        List<MGAiLane> spawnSegment0ToTrain1Lanes = new List<MGAiLane>(RailwayProbe.Instance.probeData.lanes);

        // If any of those lanes also lies within spawnDistance of the player's own front axle, the
        // spawn is refused with code 7.
        foreach (MGAiLane lane in spawnSegmentLanes)
        {
            if (spawnSegment0ToTrain1Lanes.Contains(lane))
            {
                return 7;
            }
        }
        
        if (SquadGenerator.locos.Count == 0)
        {
            return 8;
        }
        

        // The next AI train is requested from the squad generator at endInfo. Its first axle and
        // the player's front axle are stored for the gizmos.
        TrainEngineAI endAi = SquadGenerator.getNextAiTrain(endInfo);
        
        TrainSquad proposedEndTrain = endAi.getSquad;

        t1Pos = firstLaneController.info.position;
        t2Pos = proposedEndTrain.GetFirstAxle.Controller.info.position;
        
        return 0;
        
    }


    public RailwayLaneController.TransformInfo startInfo;
    public RailwayLaneController.TransformInfo endInfo;

    private Vector3 t1Pos;
    private Vector3 t2Pos;
    
    private void OnDrawGizmos( )
    {
        // Yellow cubes, 10 units wide, mark the positions from the last successful attempt.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(t1Pos, Vector3.one * 10);
        Gizmos.DrawWireCube(t2Pos, Vector3.one * 10);
    }
}

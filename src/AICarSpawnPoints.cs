/*
 * Defines two kinds of spawn point that take a car from AICarManager's pool and start it on a lane
 * at speed 20. A crowd point sits along a road and holds a lane position for each of that road's
 * lanes within crowdPointsRadius, choosing one at random for each spawn. A spawn point holds one
 * position at the start of its lane. Both wait a fresh random spawnTime between spawns while
 * enabled, and AICarManager.RefreshSpawnPosition enables and disables them by distance. Awake
 * turns stored lane indices back into lane references.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AICarCrowdPoint : MonoBehaviour
{
    /// <summary>
    /// One lane position for each road lane near this point.
    /// </summary>
    public RailwayLaneController.TransformInfo[] infos;

    Coroutine spawnCoroutine;

    /// <summary>
    /// Turns each info's lane into an index; any failure makes the result false, yet every info is
    /// still tried.
    /// </summary>
    public bool SplineToIndex()
    {
        UndoRecorder.Record(this);
        bool value = true;
        foreach (RailwayLaneController.TransformInfo info in infos)
        {
            if (!info.SplineToIndex())
            {
                value = false;
            }
        }
        UndoRecorder.DirtMe(this);
        return value;
    }
    public bool IndexToSpline()
    {
        UndoRecorder.Record(this);
        bool value = true;
        foreach (RailwayLaneController.TransformInfo info in infos)
        {
            if (!info.IndexToSpline())
            {
                value = false;
            }
        }
        UndoRecorder.DirtMe(this);
        return value;
    }
    /// <summary>
    /// Lane references are restored from indices before the first spawn can run.
    /// </summary>
    void Awake()
    {
        IndexToSpline();
    }


    public static AICarCrowdPoint Create(Vector3 inPosition, IEnumerable<MGAiLane> sourceLanes)
    {
        AICarCrowdPoint newSpawn = new GameObject("AICarCrowdPoint").AddComponent<AICarCrowdPoint>();
        newSpawn.transform.position = inPosition;
        newSpawn.Set(sourceLanes);
        return newSpawn;
    }
    public AICarCrowdPoint Set(IEnumerable<MGAiLane> sourceLanes)
    {
        List<RailwayLaneController.TransformInfo> laneInfos = new List<RailwayLaneController.TransformInfo>();
        foreach (MGAiLane lane in sourceLanes)
        {
            RailwayLaneController.TransformInfo info = Set(lane, AICarManager.Instance.crowdPointsRadius);
            if (info != null)
            {
                laneInfos.Add(info);
            }
        }
        infos = laneInfos.ToArray();
        return this;
    }
    /// <summary>
    /// Projects the point onto the lane. A lane whose nearest spot is more than maxDistance away
    /// gives null and is left out; otherwise the found spot becomes the info's distance along the
    /// lane.
    /// </summary>
    public RailwayLaneController.TransformInfo Set(MGAiLane sourceLane, float maxDistance)
    {
        float dist = sourceLane.linearSpline.GetProjectionLaneDistance(transform.position, 5);
        Vector3 projectedPosition = sourceLane.linearSpline.InterpolateByDistance(dist);
        float distanceProjected = Vector3.Distance(projectedPosition, transform.position);
        if (distanceProjected > maxDistance)
        {
            return null;
        }

        var info = new RailwayLaneController.TransformInfo();
        info.spline = sourceLane;
        info.splinePosition = dist;
        info.calculatePositionAndRotation();
        return info;
    }

    public void SpawnNow()
    {
        // A point with no lane within its radius has no infos: it spawns nothing.
        if (infos.Length == 0) return;
        AICar car = AICarManager.Instance.GetAiCar();
        if (car == null) return;
        // The integer Random.Range excludes its upper bound, so every index is valid. TurnOn
        // fills the car's own info from the chosen one.
        car.TurnOn(20f,
            infos[Random.Range(0, infos.Length)]
            );
    }
    /// <summary>
    /// Waits a fresh random interval before each spawn, so the first car comes one interval after
    /// enabling.
    /// </summary>
    IEnumerator spawnCoroutineFunc()
    {
        while (true)
        {
            yield return new WaitForSeconds(AICarManager.Instance.spawnTime);
            SpawnNow();
        }
    }
    /// <summary>
    /// Enabling starts the loop and disabling stops it, which is how the manager's distance checks
    /// switch spawning on and off.
    /// </summary>
    void OnEnable()
    {
        spawnCoroutine = StartCoroutine(spawnCoroutineFunc());
    }
    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDrawGizmos()
    {
        if (enabled)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, AICarManager.Instance.crowdPointsRadius);
            for (int i = 0; i < infos.Length; i++)
            {
                Gizmos.DrawWireSphere(infos[i].position, 1);
            }
        }
    }
}
public class AICarSpawnPoint : MonoBehaviour
{
    public RailwayLaneController.TransformInfo info;
    Coroutine spawnCoroutine;
    public bool SplineToIndex()
    {
        UndoRecorder.Record(this);
        bool value = info.SplineToIndex();
        UndoRecorder.DirtMe(this);
        return value;
    }
    public bool IndexToSpline()
    {
        UndoRecorder.Record(this);
        bool value = info.IndexToSpline();
        UndoRecorder.DirtMe(this);
        return value;
    }

    public static AICarSpawnPoint Create(MGAiLane sourceLane)
    {
        AICarSpawnPoint newSpawn = new GameObject("AICarSpawnPoint").AddComponent<AICarSpawnPoint>();
        return newSpawn.Set(sourceLane);
    }
    void Awake()
    {
        IndexToSpline();
    }
    /// <summary>
    /// Places the info at distance 0, the lane's start, and moves the point onto that pose.
    /// </summary>
    public AICarSpawnPoint Set(
        MGAiLane sourceLane
        )
    {
        info = new RailwayLaneController.TransformInfo();
        info.spline = sourceLane;
        info.splinePosition = 0;
        info.calculatePositionAndRotation();
        transform.position = info.position;
        transform.rotation = info.rotation;
        return this;
    }

    /// <summary>
    /// Spawns on its one lane whenever a pooled car is available.
    /// </summary>
    public void SpawnNow()
    {
        AICar car = AICarManager.Instance.GetAiCar();
        if (car == null) return;
        car.TurnOn(20f, info);
    }

    void OnDrawGizmos()
    {
        if (enabled)
        {
            Gizmos.color = new Color(1, 1, 1, 1);
            Gizmos.DrawWireCube(transform.position, Vector3.one * 10);
            Gizmos.DrawWireSphere(transform.position, 2);
        }
    }

    /// <summary>
    /// Waits a fresh random interval before each spawn, as the crowd point does.
    /// </summary>
    IEnumerator spawnCoroutineFunc()
    {
        while (true)
        {
            yield return new WaitForSeconds(AICarManager.Instance.spawnTime);
            SpawnNow();
        }
    }
    void OnEnable()
    {
        spawnCoroutine = StartCoroutine(spawnCoroutineFunc());
    }
    void OnDisable()
    {
        StopAllCoroutines();
    }
}

/*
 * Runs the AI traffic: a pool of cars, the spawn and crowd points that draw from it, and the
 * crossroad blockers. MakeAll runs a build chain. It reads lanes through MGRoadManager, keeps
 * lanes that start a route, creates one spawn point per such lane and crowd points spaced along
 * roads, turns their lane references into indices, and then drops the gathered lists. At run time
 * Awake pools every car. A once-per-second loop then enables spawn points within spawnDistanceMax
 * and crowd points between spawnDistanceMin and spawnDistanceMax, which starts or stops their
 * spawning. Cars and points reach the shared manager through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AICarManager : MonoBehaviour {
	private static AICarManager _instance;

	[Header ("cars instances")]
	public AICar[] AICars;
	/// <summary>
	/// Cars currently parked and inactive; AICar.Available adds and removes entries, and GetAiCar
	/// draws from it.
	/// </summary>
	public List<AICar> availableAICars;

	[Header ("generated objects")]

	public Transform spawnPointsFolder;
	public Transform crowdPointsFolder;
	public Transform crossroadCollidersFolder;
	public AiCarCrossroadBlocker crossroadBlockerPrefab;

	public AICarSpawnPoint[] spawnPoints;
	public AICarCrowdPoint[] crowdPoints;
	public AiCarCrossroadBlocker[] crossroadColliders;

	[Header ("spawnpoints generation")]
	public bool useIndexesInsteaOfReferences = true;
	public float crowdPointsSpacing = 60f;
	public float crowdPointsRadius = 10f;

	[Header ("spawn input")]
	public float spawnDistanceMin = 1000f;
	public float spawnDistanceMax = 1500f;
	/// <summary>
	/// Seconds between spawns at each point, drawn anew through spawnTime for every wait.
	/// </summary>
	public float spawnTimeMin = 5f;
	public float spawnTimeMax = 10f;

	[Header ("gathered road data")]
	public List<MGAiRoad> rideAvailableRoads = new List<MGAiRoad> ();

	public List<MGAiLane> rideAvailableRoadLanes = new List<MGAiLane> ();
	public List<MGAiLane> rideAvailableCrossroadLanes = new List<MGAiLane> ();
	public List<MGAiLane> spawnAvailableLanes = new List<MGAiLane> ();

	/// <summary>
	/// Result of the last GetIndexesOfLanes run.
	/// </summary>
	public bool allIndexed = true;

	/// <summary>
	/// Found by a scene search on first use and cached; it is null while the scene has no manager.
	/// </summary>
	public static AICarManager Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<AICarManager> ();
			}
			return _instance;
		}
	}

	public float spawnTime {
		get {
			return UnityEngine.Random.Range (spawnTimeMin, spawnTimeMax);
		}
	}

	private float calcDistance (Vector3 pointPosition) {
		return pointPosition.magnitude;
	}

	/// <summary>
	/// Enabling a point runs its OnEnable, which starts its spawn loop, and disabling it stops the
	/// loop. A distance exactly equal to a limit keeps the current state: a point at exactly
	/// spawnDistanceMax stays enabled or disabled as it was.
	/// </summary>
	public void RefreshSpawnPosition () {
		for (int i = 0; i < spawnPoints.Length; i++) {
			float distance = calcDistance (spawnPoints [i].transform.position);
			if (spawnPoints [i].enabled) {
				//this point is enabled right now. Checking if it should not be
				if (distance > spawnDistanceMax) {
					spawnPoints [i].enabled = false;
				}
			}
			else {
				//this point is disabled right now. Checking if it should not be
				if (distance < spawnDistanceMax) {
					spawnPoints [i].enabled = true;
				}
			}
		}
		// Crowd points spawn only in the ring between the two limits. With the defaults 1000 and
		// 1500, a point 1200 away is switched on and one 800 away is switched off.
		for (int i = 0; i < crowdPoints.Length; i++) {
			float distance = calcDistance (crowdPoints [i].transform.position);
			if (crowdPoints [i].enabled) {
				//this point is enabled right now. Checking if it should not be
				if ((distance < spawnDistanceMin) || (distance > spawnDistanceMax)) {

					crowdPoints [i].enabled = false;
				}
			}
			else {
				//this point is disabled right now. Checking if it should not be
				if ((distance > spawnDistanceMin) && (distance < spawnDistanceMax)) {

					crowdPoints [i].enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the road lists. Only roads of width type doubleA or singleA and their lanes count
	/// as drivable, while the lanes of every crossing are taken. Changes sit between
	/// UndoRecorder.Record and DirtMe, as in each build step here.
	/// </summary>
	public void GatherRoads () {
		UndoRecorder.Record (this);
		if (rideAvailableRoadLanes == null) {
			rideAvailableRoadLanes = new List<MGAiLane> ();
		} else {
			rideAvailableRoadLanes.Clear ();
		}
		if (rideAvailableCrossroadLanes == null) {
			rideAvailableCrossroadLanes = new List<MGAiLane> ();
		} else {
			rideAvailableCrossroadLanes.Clear ();
		}
		if (rideAvailableRoads == null) {
			rideAvailableRoads = new List<MGAiRoad> ();
		} else {
			rideAvailableRoads.Clear ();
		}
		MGAiRoad[] roadsList = MGRoadManager.GetInstance ().GetComponentsInChildren<MGAiRoad> ();
		MGAiCrossing[] crossingsList = MGRoadManager.GetInstance ().GetComponentsInChildren<MGAiCrossing> ();
		for (int i = 0; i < roadsList.Length; i++) {
			if ((roadsList [i].widthType == MGAiRoad.roadWidthType.doubleA) || (roadsList [i].widthType == MGAiRoad.roadWidthType.singleA)) {
				rideAvailableRoads.Add (roadsList [i]);
				MGAiLane[] addLanes = roadsList [i].GetComponentsInChildren<MGAiLane> ();
				rideAvailableRoadLanes.AddRange (addLanes);
			}
		}

		for (int i = 0; i < crossingsList.Length; i++) {
			MGAiLane[] addLanes = crossingsList [i].GetComponentsInChildren<MGAiLane> ();
			rideAvailableCrossroadLanes.AddRange (addLanes);
		}

		UndoRecorder.DirtMe (this);
	}

	public void ClearRoads () {
		UndoRecorder.Record (this);
		rideAvailableRoads.Clear ();
		rideAvailableRoadLanes.Clear ();
		rideAvailableCrossroadLanes.Clear ();
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// Spawn lanes are drivable road lanes that are not railway lanes and that no road or crossing
	/// lane connects into, so each one starts a route. Example: if lane A connects to B, B is
	/// removed, and A stays unless something leads into A.
	/// </summary>
	public void GatherSpawnLanes () {
		UndoRecorder.Record (this);
		spawnAvailableLanes = new List<MGAiLane> (rideAvailableRoadLanes);
		List<MGAiLane> allLanes = new List<MGAiLane> (rideAvailableRoadLanes);
		allLanes.AddRange (rideAvailableCrossroadLanes);

		//removing railway lanes
		foreach (MGAiLane lane in allLanes) {
			if (lane.isRailway) {
				spawnAvailableLanes.Remove (lane);
			}
		}

		//removing lanes that have connected lanes
		foreach (MGAiLane lane in allLanes) {
			// An index of -1 is skipped. With index mode off, or with no index array, the
			// connectedLanes references are used.
			if (useIndexesInsteaOfReferences && (lane.connectedLanesInts != null)) {
				foreach (int index in lane.connectedLanesInts) {
					if (index > -1) {
						spawnAvailableLanes.Remove (MGRoadManager.GetInstance().allAvailableLanes [index]);
					}
				}
			} else {
				foreach (MGAiLane anotherLane in lane.connectedLanes) {
					spawnAvailableLanes.Remove (anotherLane);
				}
			}
		}
		UndoRecorder.DirtMe (this);
	}

	public void ClearSpawnLanes () {
		UndoRecorder.Record (this);
		spawnAvailableLanes.Clear ();
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// Clearing the pool first and then turning each child car off leaves exactly those cars pooled
	/// and inactive.
	/// </summary>
	public void GatherAICars () {
		UndoRecorder.Record (this);
		AICars = GetComponentsInChildren<AICar> ();
		if (availableAICars == null) {
			availableAICars = new List<AICar> ();
		} else {
			availableAICars.Clear ();
		}
		for (int i = 0; i < AICars.Length; i++) {
			AICars [i].TurnOff ();
		}
		UndoRecorder.DirtMe (this);
	}

	public void ClearAICars () {
		UndoRecorder.Record (this);
		AICars = new AICar[0];
		availableAICars.Clear ();
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// Picks a random pooled car without removing it; the car leaves the pool when TurnOn sets
	/// Available to false. Returns null when the pool is empty.
	/// </summary>
	public AICar GetAiCar () {
		if (availableAICars.Count==0) {
			return null;
		}
		int index = UnityEngine.Random.Range (0, availableAICars.Count);
		return availableAICars [index];
	}

	/// <summary>
	/// Returns folder if it is set, else a child with that name, else a new child at the manager's
	/// origin with no rotation.
	/// </summary>
	Transform GetChildFolder (Transform folder, string folderName) {
		if (folder == null) {
			folder = transform.Find (folderName);
		}
		if (folder == null) {
			folder = new GameObject (folderName).transform;
			folder.SetParent (transform);
			folder.localPosition = Vector3.zero;
			folder.localRotation = Quaternion.identity;
		}
		return folder;
	}

	void DestroyFolder (Transform folder) {
	}

	/// <summary>
	/// Creates one spawn point per spawn lane, in the same order, parented under the spawn folder.
	/// </summary>
	public void GenerateSpawnPoints () {
		UndoRecorder.Record (this);
		if (spawnPoints != null) {
			if (spawnPoints.Length > 0) {
				ClearSpawnPoints ();
			}
		}
		spawnPointsFolder = GetChildFolder(spawnPointsFolder, "spawnPointsFolder");
		spawnPoints = new AICarSpawnPoint[spawnAvailableLanes.Count];
		for (int i = 0; i < spawnPoints.Length; i++) {
			spawnPoints [i] = AICarSpawnPoint.Create (spawnAvailableLanes[i]);
			spawnPoints [i].transform.SetParent (spawnPointsFolder);
		}
		UndoRecorder.DirtMe (this);
	}

	public void ClearSpawnPoints () {
		UndoRecorder.Record (this);
		spawnPoints = new AICarSpawnPoint[0];
		DestroyFolder (spawnPointsFolder);
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// The first lane of each drivable road gives the spline the points are placed on, and every
	/// lane of that road is offered to each point.
	/// </summary>
	public void GenerateCrowdPoints () {
		UndoRecorder.Record (this);
		ClearCrowdPoints ();
		crowdPointsFolder = GetChildFolder(crowdPointsFolder, "CrowdPointsFolder");
		List<AICarCrowdPoint> instCrowdPoints = new List<AICarCrowdPoint> ();
		foreach (MGAiRoad connectedRoad in rideAvailableRoads) {
			MGAiLane[] bindedLanes = connectedRoad.GetComponentsInChildren<MGAiLane> (); 
			// bindedLanes[0] needs at least one lane under the road.
			MGLinearSpline pathSpline = bindedLanes [0].linearSpline;
			if (pathSpline == null) {
				Debug.LogError ("spline of " + connectedRoad.name + " does not exist");
			} else {
				// pointCount points are placed, evenly spaced and excluding both ends. A length
				// of 250 with spacing 60 gives pointCount 4 and a step of 50, so points land at
				// 50, 100, 150 and 200. Roads shorter than the spacing get none.
				int pointCount = (int) (pathSpline.Length / crowdPointsSpacing);
				if (pointCount > 0) {
					float sizeSpacing = pathSpline.Length / (pointCount + 1);
					for (int i = 1; i <= pointCount; i++) {
						float distance = i * sizeSpacing;
						Vector3 intervalPosition = pathSpline.InterpolateByDistance (distance);
						AICarCrowdPoint instCrowdPoint = AICarCrowdPoint.Create (intervalPosition, bindedLanes);
						instCrowdPoint.transform.SetParent (crowdPointsFolder);
						instCrowdPoints.Add (instCrowdPoint);
					}
				}
			}
		}
		crowdPoints = instCrowdPoints.ToArray ();
		UndoRecorder.DirtMe (this);
	}

	public void ClearCrowdPoints () {
		UndoRecorder.Record (this);
		crowdPoints = new AICarCrowdPoint[0];
		DestroyFolder (crowdPointsFolder);
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// Turns every point's lane references into indices. A failure marks allIndexed false, but the
	/// loops go on, so every point is tried.
	/// </summary>
	public bool GetIndexesOfLanes () {
		UndoRecorder.Record (this);
		allIndexed = true;
		foreach (AICarSpawnPoint sp in spawnPoints) {
			if (!(sp.SplineToIndex())) {
				allIndexed = false;
			}
		}
		foreach (AICarCrowdPoint cp in crowdPoints) {
			if (!(cp.SplineToIndex())) {
				allIndexed = false;
			}
		}
		UndoRecorder.DirtMe (this);
		return allIndexed;
	}

	/// <summary>
	/// Only crossings carrying a RailwaySwitcher get a blocker, placed on the crossing's pose with
	/// unit scale. The array has one slot per crossing, so the slots of other crossings stay null.
	/// </summary>
	public void GenerateCrossroadsColliders () {
		ClearCrossroadsColliders ();
		UndoRecorder.Record (this);
		crossroadCollidersFolder = GetChildFolder(crossroadCollidersFolder, "CollidersFolder");

		MGAiCrossing[] crossings = FindObjectsOfType<MGAiCrossing> ();
		crossroadColliders = new AiCarCrossroadBlocker[crossings.Length];

		for (int i = 0; i < crossings.Length; i++) {
			RailwaySwitcher switcher = crossings [i].GetComponent<RailwaySwitcher> ();
			if (switcher != null) {
				crossroadColliders [i] = Instantiate (crossroadBlockerPrefab);
				crossroadColliders [i].transform.SetParent (crossroadCollidersFolder);
				crossroadColliders [i].transform.position = crossings [i].transform.position;
				crossroadColliders [i].transform.rotation = crossings [i].transform.rotation;
				crossroadColliders [i].transform.localScale = Vector3.one;
				crossroadColliders [i].gatherConnections (switcher);
				crossroadColliders [i].SwitchesToIndexes ();
			}
		}
		UndoRecorder.DirtMe (this);
	}

	public void ClearCrossroadsColliders () {
		UndoRecorder.Record (this);
		crossroadColliders = new AiCarCrossroadBlocker[0];
		DestroyFolder(crossroadCollidersFolder);
		UndoRecorder.DirtMe (this);
	}

	/// <summary>
	/// Order matters: spawn lanes need the road lists, the points need the spawn lanes and roads,
	/// and indexing needs the points. The road and spawn lane lists are cleared last, since each
	/// point stores its own lane data.
	/// </summary>
	public void MakeAll () {
		GatherAICars ();
		GatherRoads ();
		GatherSpawnLanes ();
		GenerateSpawnPoints ();
		GenerateCrowdPoints ();
		GetIndexesOfLanes ();
		GenerateCrossroadsColliders ();
		ClearRoads ();
		ClearSpawnLanes ();
	}

	public void ClearAll () {
		ClearAICars ();
		ClearRoads ();
		ClearSpawnLanes ();
		ClearSpawnPoints ();
		ClearCrowdPoints ();
		ClearCrossroadsColliders ();
	}

	void Awake () {
		// Seeded from the current millisecond, a value from 0 to 999.
		UnityEngine.Random.InitState (DateTime.Now.Millisecond);
		// Every car starts pooled and inactive.
		foreach (AICar ai in AICars) {
			ai.TurnOff ();
		}
	}

	/// <summary>
	/// The first check comes one second after Start, then one every second.
	/// </summary>
	IEnumerator RefreshSpawnPositionLoop () {
		var waitTime = new WaitForSeconds (1);
		while (true) {
			yield return waitTime;
			RefreshSpawnPosition ();
		}
	}

	// Use this for initialization
	void Start () {
		StartCoroutine (RefreshSpawnPositionLoop ());
	}

	void OnDrawGizmos () {
		// Shows the two spawn distance limits around the world origin.
		Gizmos.DrawWireSphere (Vector3.zero, spawnDistanceMin);
		Gizmos.DrawWireSphere (Vector3.zero, spawnDistanceMax);
	}
}

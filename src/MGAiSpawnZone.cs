/*
 * Spawns pooled AI cars on the lanes inside a rectangular zone while the camera is within the
 * zone's boundary, and returns them to the pool once they are far away or out of view. Zones add
 * themselves to the static spawnZones list on Awake, and LogLane hands each lane to every listed
 * zone whose spawnSize rectangle holds its center, so a zone only gets lanes logged after its
 * Awake. An outside caller runs ManagedUpdate each frame, and every timeStep seconds it updates
 * the active flag, spawns while active and despawns whenever cars exist. Camera positions add
 * MGStreamManager.positionOffset so they compare with lane and car positions.
 */
using UnityEngine;
using System.Collections.Generic;

public class MGAiSpawnZone : MonoBehaviour {
	/// <summary>
	/// Both sizes are full widths on the local X and Z axes: boundarySize decides when the camera
	/// activates the zone, and spawnSize decides which lanes LogLane accepts.
	/// </summary>
	public Vector2 boundarySize = new Vector2( 100f, 100f );
	public Vector2 spawnSize = new Vector2( 100f, 100f );
	public int maxCarCount = 10;
	public float despawnDistance = 100f;
	public float minSpawnDistance = 15f;
	/// <summary>
	/// Past this camera distance a spawn point skips the distance and visibility checks, and the
	/// car is marked protected.
	/// </summary>
	public float unconditionalSpawnDist = 400.0f;
	public float unconditionalDespawnDist = 650.0f;
	public float timeStep = .1f;
	public float yPosition = .14f;
	[ Range( 0f, 180f ) ]
	public float minCameraToSpawnPointAngle = 80f;
	public LayerMask collisionCheckLayers;
	public LayerMask occlusionCheckLayers;
	public LayerMask groundLayers;
	public bool showGizmos;
	public bool isCity = false;
	private bool mIsActive;
	private Camera mCam;
	// The camera in the lanes' space: its scene position plus the floating origin's offset.
	private Vector3 CamPosition { get { return mCam.transform.position + MGStreamManager.positionOffset; } }
    static public List<MGAiSpawnZone> spawnZones = new List<MGAiSpawnZone>();
	
	private float timer;
	private List<MGAiLane> mLanes = new List<MGAiLane>();
	private List<GameObject> mSpawnedVehicles = new List<GameObject>();
	
	private void Awake () {
        spawnZones.Add(this);
	}
	
	/// <summary>
	/// The point is moved into local space, so the rectangle follows the zone's position, rotation
	/// and scale; local Y is ignored and the bounds are strict, so with size 100 only local x and z
	/// in (-50, 50) count.
	/// </summary>
	public bool Contains( Vector3 pos, Vector2 size ) {
		Vector2 point = new Vector2( transform.InverseTransformPoint( pos ).x, transform.InverseTransformPoint( pos ).z );
		return point.x > -.5f * size.x &&
			point.x < .5f * size.x &&
			point.y > -.5f * size.y &&
			point.y < .5f * size.y;
	}
	
	/// <summary>
	/// Aims 3 units above the point and casts from the camera and from 3 units to its right and
	/// left; the point counts as hidden only if all three rays hit, and one clear ray returns
	/// false.
	/// </summary>
	private bool IsOccluded( Transform camTrans, Vector3 position ) {
		position += Vector3.up * 3f;
		Vector3 camPos = camTrans.position + MGStreamManager.positionOffset;
		Vector3 origin = camPos;
		Vector3 direction = position - origin;
		Vector3 directionNorm = direction.normalized;
		if ( Physics.Raycast( origin, directionNorm, direction.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore ) ) {
			origin = camPos + 3f * camTrans.right;
			direction = position - origin;
			directionNorm = direction.normalized;
			if ( Physics.Raycast( origin, directionNorm, direction.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore ) ) {
				origin = camPos - 3f * camTrans.right;
				direction = position - origin;
				directionNorm = direction.normalized;
				if ( Physics.Raycast( origin, directionNorm, direction.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore ) ) {
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Keeps 10 m from both lane ends, so a 200 m lane yields 10 to 190. Lanes with primary lanes
	/// pick, at even odds, either the stretch before the stopping point or the one after
	/// minTfToUnlock, skipping the part in between.
	/// </summary>
	private void GetRandomLaneAndDistance( out MGAiLane lane, out float distance ) {
		lane = mLanes[ Random.Range( 0, mLanes.Count ) ];
		if ( lane.primaryLanes.Count == 0 ) {
			distance = Random.Range( 10f, lane.linearSpline.Length - 10f );
		} else {
			int spawnType = Random.Range( 0, 2 );
			if ( spawnType == 0 ) {
				distance = Random.Range( 10f, lane.linearSpline.TFToDistance( lane.stoppingPointTf ) - 10f );
			} else {
				distance = Random.Range( lane.linearSpline.TFToDistance( lane.minTfToUnlock ) + 10f, lane.linearSpline.Length - 10f );
			}
		}
	}
	
	private void SpawnVehicles() {
		if ( mCam == null || mLanes.Count == 0 ) {
			return;
		}
		int tries = 0;
		// Every pass, successful or not, counts as a try, so at most three cars spawn per tick.
		while ( mSpawnedVehicles.Count < maxCarCount &&
			MGAIPoolManager.GetInstance().queue.Count > 0 &&
			tries < 3 ) {
			MGAiLane lane;
			float distance;
			GetRandomLaneAndDistance( out lane, out distance );
			bool isBidirectional = lane.parentRoadway != null && lane.parentRoadway.bidirectional;
			Vector3 spawnPos = lane.linearSpline.InterpolateByDistance( distance );
			// The ray starts 2 above and reaches 3 down, so ground must lie between 1 below and 2
			// above the point.
			if ( !Physics.Raycast( spawnPos + 2f * Vector3.up, Vector3.down, 3f, groundLayers, QueryTriggerInteraction.Ignore ) ) {
				tries++;
				continue;
			}
			Vector3 spawnTangent = lane.linearSpline.GetTangentByDistance( distance );
			Vector3 camPos = CamPosition;
			float camToSpawnDist = Vector2.Distance( camPos.xz(), spawnPos.xz() );
			float camToSpawnAngle = Vector2.Angle( mCam.transform.forward.xz(), spawnPos.xz() - camPos.xz() );
			// && binds tighter than ||: a point is refused if its lane lacks valid connections, or
			// if it is within unconditionalSpawnDist and either nearer than minSpawnDistance or
			// inside the view angle with a clear line of sight. At 50 m, an angle of 30 degrees
			// with a clear view is refused, while 120 degrees is accepted.
			if ( !lane.HasValidConnections ||
				( camToSpawnDist <= minSpawnDistance || ( camToSpawnAngle <= minCameraToSpawnPointAngle && !IsOccluded( mCam.transform, spawnPos ) ) ) &&
				camToSpawnDist <= unconditionalSpawnDist ) {
				tries++;
				continue;
			}
			// Other colliders within 15 m refuse a point on a bidirectional lane, and within 30 m
			// on any other.
			if ( Physics.CheckSphere( spawnPos, isBidirectional ? 15 : 30, collisionCheckLayers, QueryTriggerInteraction.Ignore ) ) {
				tries++;
				continue;
			}
			GameObject go = MGAIPoolManager.GetInstance().GetItem();
			MGAiCar car = go.GetComponent<MGAiCar>();
			int attempts = 0;
			// Outside cities, city-only cars and cars under 90% of the limit on a left lane are
			// swapped back into the pool, up to 10 times. Both speeds are in m/s: with a 100 kph
			// limit (27.8 m/s), a car maxing at 24 m/s is refused on a left lane.
			while ( !isCity &&
				(
					car.cityOnly ||
					( car.GetMaxSpeed() < .9f * lane.SpeedLimit( distance ) && lane.IsLeft )
				) &&
				attempts < 10 ) {
				MGAIPoolManager.GetInstance().SetItem( go ); //put it back in the mgaipm queue because we're gonna get a new one
				go = MGAIPoolManager.GetInstance().GetItem();
				car = go.GetComponent<MGAiCar>();
				attempts++;
			}
			// After ten swaps the car in hand goes back to the pool unchecked and the try is
			// spent.
			if ( attempts == 10 ) {
				MGAIPoolManager.GetInstance().SetItem( go );
				tries++;
				continue;
			}
			go.transform.position = spawnPos;
			// A tangent under 0.1 long leaves the pooled rotation as it is instead of passing
			// LookRotation a near-zero direction.
			if ( spawnTangent.sqrMagnitude > .01f ) {
				go.transform.rotation = Quaternion.LookRotation( spawnTangent );
			}
			mSpawnedVehicles.Add( go ); //add it to the managed vehicles
			car.CurrentLane = lane;
			car.CurrentLaneDistance = distance;
			car.PreviousLaneDist = distance;
			car.SetWaypoint( spawnPos, Vector3.zero, false );
			// Protected cars stay through the despawn view test until unconditionalDespawnDist.
			car.isProtected = camToSpawnDist > unconditionalSpawnDist;
			car.SetActive( true );
			tries++;
		}
	}
	
	private void UnspawnVehicles() {
		if ( mCam == null ) {
			return;
		}
		int tries = 0;
		Vector3 camPos = CamPosition;
		// Checks every car and returns at most four per tick, starting from the newest, so removal
		// by index stays valid.
		for ( int i = mSpawnedVehicles.Count - 1; i > -1 && tries < 4; i-- ) {
			MGAiCar car = mSpawnedVehicles[ i ].GetComponent<MGAiCar>();
			float dist = Vector2.Distance( car.transform.position.xz(), camPos.xz() );
			// A car stays if it is active and within despawnDistance, or active, within
			// unconditionalDespawnDist and either in view or protected. Inactive cars always go:
			// at 200 m behind the camera (150 degrees), an unprotected car is returned.
			if ( ( dist <= despawnDistance && car.gameObject.activeSelf ) ||
				( Vector2.Angle( mCam.transform.forward.xz(), car.transform.position.xz() - camPos.xz() ) <= minCameraToSpawnPointAngle || car.isProtected ) &&
				car.gameObject.activeSelf && dist <= unconditionalDespawnDist ) {
				continue;
			}
			car.SetActive( false );
			MGAIPoolManager.GetInstance().SetItem( car.gameObject );
			mSpawnedVehicles.RemoveAt( i );
			tries++;
		}
	}

	//public called on a static function to propogate lanes around
    static public void LogLane(MGAiLane lane) {
        for (int i = 0; i < spawnZones.Count; i++) {
            // Overlapping zones each get the same lane.
            if (spawnZones[i].Contains(lane.Center, spawnZones[i].spawnSize)) {
                spawnZones[i].mLanes.Add(lane);
            }
        }
    }
	
	/// <summary>
	/// The timer resets to zero rather than subtracting timeStep, so ticks run a little over
	/// timeStep apart. On the tick the camera enters, the zone only turns active, and spawning
	/// starts on the next tick.
	/// </summary>
	public void ManagedUpdate() {
		if ( mCam == null ) {
			mCam = Camera.main;
		}
		timer += Time.deltaTime;
        if (timer > timeStep) {
            timer = 0f;
            // Without a pool, neither spawning nor despawning happens on this tick.
            if ( MGAIPoolManager.GetInstance() == null ) {
                return;
            }
            if ( mIsActive ) {
                if ( mCam == null || !Contains( CamPosition, boundarySize ) ) {
                    mIsActive = false;
                } else {
                    SpawnVehicles();
                }
            } else if ( mCam != null && Contains( CamPosition, boundarySize ) ) {
                mIsActive = true;
            }
            // Despawning runs whether or not the zone is active, so cars are still returned after
            // the camera leaves.
            if ( mSpawnedVehicles.Count > 0 ) {
                UnspawnVehicles();
            }
        }
	}

    private void OnDestroy() {
        if(MGAiSpawnZone.spawnZones != null && MGAiSpawnZone.spawnZones.Count > 0) {
            MGAiSpawnZone.spawnZones.Remove(this);
        }
    }
}

/*
 * Drives a rigidbody toward WaypointPos each FixedUpdate, with forward speed set by throttle,
 * brake and drag and turns capped at 60 degrees per second. Callers steer it by moving the
 * waypoint and setting the inputs.
 */
using UnityEngine;

public class MGKinematicCarController : MonoBehaviour {
	private Rigidbody _mRigidbody;
	public Rigidbody MRigidbody {
		get {
			if ( _mRigidbody == null ) {
				_mRigidbody = GetComponent<Rigidbody>();
			}
			return _mRigidbody;
		}
	}
	public float accelerationTime = 5f;
	public float maxSpeedForward;
	public float maxSpeedReverse;
	public float maxSteeringAngle;
	public float maxSteerChangeTime = 2f;
	public LayerMask groundMask;
	public float throttle;
	public float brake;
	public float drag = .4f;
	public float steer;
	private float mSteer;
	public Vector3 splineDir;
	private Vector3 mWaypointPos;
	public Vector3 WaypointPos {
		get {
			return mWaypointPos;
		}
		set {
			mWaypointPos = value;
		}
	}
	public float motorWheelPos;
	private float mWheelSpeed;
	/// <summary>
	/// Only y is written; it holds the forward speed that Speed returns.
	/// </summary>
	public Vector2 mSpeedXZ;
	public float Speed {
		get {
			return mSpeedXZ.y;
		}
	}
	private float mAngularSpeed;

	/// <summary>
	/// Runs a step at once, so the new speed applies before the next FixedUpdate.
	/// </summary>
	public void InitSpeed( float speed ) {
		mWheelSpeed = speed;
		Calculate();
	}
	
	private void FixedUpdate () {
		Calculate();
	}
	
	private void Calculate () {
		RaycastHit hit;
		// Snaps the waypoint onto ground found within 2 units above it; without a hit it keeps its
		// height.
		if ( Physics.Raycast( mWaypointPos + 2f * transform.up, -3f * transform.up, out hit, 2f, groundMask, QueryTriggerInteraction.Ignore ) ) {
			mWaypointPos = hit.point;
		}
		// At full throttle the car reaches top speed in accelerationTime seconds: a 20 m/s top
		// speed over 5 s adds 4 m/s each second.
		mWheelSpeed += throttle * maxSpeedForward / accelerationTime * Time.deltaTime;
		mWheelSpeed = Mathf.Clamp( mWheelSpeed, 0f, maxSpeedForward );
		// Braking aims at (1 - brake) times the speed, a step of at most top speed per second, so
		// a full brake can stop a car at top speed within a second.
		mWheelSpeed = Mathf.MoveTowards( mWheelSpeed, ( 1f - brake ) * mWheelSpeed, maxSpeedForward * Time.deltaTime );
		mWheelSpeed = Mathf.Clamp( mWheelSpeed, 0f, maxSpeedForward );
		// With no throttle the speed drops by drag times itself per second: at 10 m/s and drag 0.4
		// it loses about 4 m/s per second.
		if ( throttle < .01f ) {
			float drop = drag * mWheelSpeed;
			float speedAfterDrag = Mathf.Max( 0f, Mathf.Abs( mWheelSpeed ) - drop * Time.deltaTime );
			mWheelSpeed = Mathf.Sign( mWheelSpeed ) * speedAfterDrag;
		}
		mSpeedXZ.y = mWheelSpeed;
		// Motion and turning happen only while the waypoint lies ahead; a waypoint behind the car
		// holds it still.
		if ( Vector3.Dot( transform.forward, WaypointPos - MRigidbody.position ) > 0f ) {
			MRigidbody.MovePosition(Vector3.MoveTowards( MRigidbody.position, WaypointPos, mWheelSpeed * Time.deltaTime ) );
			Vector3 dir = WaypointPos - MRigidbody.position;
			// Turning stops within 1 unit of the waypoint, where the look direction would swing
			// sharply.
			if ( dir.sqrMagnitude > 1f && Vector3.Dot( transform.forward, dir ) > 0f ) {
				MRigidbody.MoveRotation( Quaternion.RotateTowards( MRigidbody.rotation, Quaternion.LookRotation( dir ), 60f * Time.deltaTime ) );
			}
		}
	}
}

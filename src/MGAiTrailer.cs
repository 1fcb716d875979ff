/*
 * Follows an AI truck as its trailer: IRoadVehicle queries report the truck's values, wheel meshes
 * follow their WheelCollider poses when updateWheels is set, and the trailer deactivates itself
 * once the truck's GameObject is inactive.
 */
using UnityEngine;

public class MGAiTrailer : MonoBehaviour, IRoadVehicle {
	/// <summary>
	/// Must be assigned before the first Update, which reads it every frame, and before any query
	/// is made.
	/// </summary>
	public MGAiCar ConnectedTruck {
		get;
		set;
	}
	public Transform truckConnector;
	public WheelCollider[] wheelColliders;
	public Transform[] wheelTransforms;
	public bool updateWheels;
	private Rigidbody mRigidbody;
	public Rigidbody Rigidbody {
		get {
			if ( mRigidbody == null ) {
				mRigidbody = GetComponent<Rigidbody>();
			}
			return mRigidbody;
		}
	}

    private void Update () {
        if (updateWheels) {
            Vector3 pos;
            Quaternion rot;
            // wheelTransforms is paired with wheelColliders by index, so it needs at least as many
            // entries.
            for (int i = 0; i < wheelColliders.Length; i++) {
                wheelColliders[i].GetWorldPose(out pos, out rot);
                wheelTransforms[i].position = pos;
                wheelTransforms[i].rotation = rot;
            }
        }
        if (!ConnectedTruck.gameObject.activeSelf) {
            gameObject.SetActive(false);
        }
    }

	public float GetMaxSpeed() {
		return ConnectedTruck.GetMaxSpeed();
	}

	public float GetSpeed() {
		return ConnectedTruck.GetSpeed();
	}

	public float GetSteer() {
		return ConnectedTruck.GetSteer();
	}

	public bool IsWaiting() {
		return ConnectedTruck.IsWaiting();
	}

	/// <summary>
	/// Does nothing; the trailer never asks to change lanes itself.
	/// </summary>
	public void RequestLaneChange() {
	}

	public Vector3 GetPosition() {
		return ConnectedTruck.GetPosition();
	}

	public Vector3 GetForward() {
		return ConnectedTruck.GetForward();
	}

	public Vector3 GetVelocity() {
		return ConnectedTruck.GetVelocity();
	}

	public bool IsOvertakingVehicle() {
		return ConnectedTruck.IsOvertakingVehicle();
	}

	public MGAiLane GetCurrentLane() {
		return ConnectedTruck.GetCurrentLane();
	}

	public bool GetIsActive() {
		return ConnectedTruck.GetIsActive();
	}

	/// <summary>
	/// A trailer never counts as the player.
	/// </summary>
	public bool IsPlayer() {
		return false;
	}
}

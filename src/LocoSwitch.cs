/*
 * Turns a cab switch toward a 0..1 position between two stored rotations, and shows its child
 * objects only in the driver camera or under a tunnel. MoveSwitch restarts a single coroutine that
 * moves currentRot by speed per second and slerps between wMin and wMax. Camera events update the
 * flags that decide visibility.
 */
using Jalnovio;
using UnityEngine;
using System.Collections;

public class LocoSwitch: MonoBehaviour
{
	public Quaternion wMin;
	public Quaternion wMax;
	public float speed;
	private GameObject [] switchGO;
	private float rot;
	private float currentRot;


	private CamSwitch.CamMode camMode;
	private bool underTunnel;

	void Start ()
	{
		// Quaternion.Equals compares exactly, so currentRot starts at 1 only when the rotation is
		// exactly wMax, and at 0 otherwise.
		if (wMax.Equals (transform.localRotation)) {
			currentRot = 1;
		}
		int itemsCount = transform.childCount;
		switchGO = new GameObject [itemsCount];
		for (int i = 0; i < itemsCount; i++) {
			switchGO [i] = transform.GetChild (i).gameObject;
		}
	}

	void OnEnable ()
	{
		HUDEvents.OnCameraChangedMode += CameraChangedMode;
		HUDEvents.OnCameraUnderTunnel += CameraUnderTunnel;
	}

	void OnDisable ()
	{
		HUDEvents.OnCameraChangedMode -= CameraChangedMode;
		HUDEvents.OnCameraUnderTunnel -= CameraUnderTunnel;
	}

	public void MoveSwitch (float value)
	{
		StopAllCoroutines ();
		rot = Mathf.Clamp (value, 0, 1);
		StartCoroutine (MoveSwitch ());
	}

	private IEnumerator MoveSwitch ()
	{
		while (currentRot != rot) {
			if (currentRot < rot) {
				// Each step is clamped to rot so the switch never overshoots; at speed 2, going
				// from 0 to 1 takes 0.5 s.
				currentRot += speed * Time.deltaTime;
				if (currentRot > rot) {
					currentRot = rot;
				}
				transform.localRotation = Quaternion.Slerp (wMin, wMax, currentRot);
			} else if (currentRot > rot) {
				currentRot -= speed * Time.deltaTime;
				if (currentRot < rot) {
					currentRot = rot;
				}
				transform.localRotation = Quaternion.Slerp (wMin, wMax, currentRot);
			}
			yield return null;
		}
	}


	void SetMin ()
	{
		wMin = transform.localRotation;
	}

	void SetMax ()
	{
		wMax = transform.localRotation;
	}

	void ShowMin ()
	{
		transform.localRotation = wMin;
	}

	void ShowMax ()
	{
		transform.localRotation = wMax;
	}

	void Inverse ()
	{
		Quaternion temp = wMin;
		wMin = wMax;
		wMax = temp;
	}


	void CameraChangedMode (CamSwitch.CamMode camMode)
	{
		this.camMode = camMode;
		ShowHideSwitch ();
	}

	void CameraUnderTunnel (bool underTunnel)
	{
		this.underTunnel = underTunnel;
		ShowHideSwitch ();
	}

	void ShowHideSwitch ()
	{
		// Visibility is recomputed from both flags whenever either camera event arrives.
		ShowSwitch (camMode == CamSwitch.CamMode.DRIVER || underTunnel);
	}

	void ShowSwitch (bool show)
	{
		if (switchGO == null) {
			Debug.LogError ("ShowSwitch: loco switches go = null!");
			return;
		}
		for (int i = 0; i < switchGO.Length; i++) {
			switchGO [i].SetActive (show);
		}
	}
}

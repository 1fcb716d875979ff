/*
 * Empty Unity component; its Start and Update hooks do nothing.
 */
using UnityEngine;

public class SquadButtonsContainer : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	}
}

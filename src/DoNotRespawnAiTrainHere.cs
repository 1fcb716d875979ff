/*
 * Marks a spherical area of the given radius, drawn as a white wire sphere when selected.
 */
using UnityEngine;

public class DoNotRespawnAiTrainHere : MonoBehaviour {
	public float radius = 500;

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}

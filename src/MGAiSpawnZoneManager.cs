/*
 * Ticks every registered spawn zone through ManagedUpdate in LateUpdate, in list order.
 */
using UnityEngine;

public class MGAiSpawnZoneManager : MonoBehaviour {
	private void LateUpdate () {
		for (int i=0; i<MGAiSpawnZone.spawnZones.Count; i++) {
			MGAiSpawnZone.spawnZones[i].ManagedUpdate();
		}
	}
}

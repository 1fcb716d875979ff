/*
 * Component pairing a freight mission point with its train spawn tracks.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapMissionPoint : MonoBehaviour
{
	public MissionPointObject missionPoint;

	public List<TrainSpawnPoint> tracks;
}

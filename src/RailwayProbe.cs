/*
 * Scans the track ahead of or behind a train over a distance that grows with speed. ProbeTheProbe
 * picks the end axle and the signed distance. ProbeTheProbeByDistance copies the start position,
 * resets probeData and runs the lane scan. If asked, it then sorts the results by distance and
 * raises the finished event.
 */
using UnityEngine;

public class RailwayProbe : MonoBehaviour
{
	static RailwayProbe _instance;
	public RailwayProbeData probeData;

	public static RailwayProbe Instance
	{
		get
		{
			if(_instance == null)
				_instance = FindObjectOfType<RailwayProbe>();
			return _instance;
		}
	}

	public float ADistanceFactor = 200f;
	public float BDistanceFactor = 20f;
	public RailwayLaneController.TransformInfo info = new RailwayLaneController.TransformInfo();
	public RailwayLaneController.TransformInfo mySourceInfo = new RailwayLaneController.TransformInfo();

	public void ProbeTheProbeByDistance(RailwayLaneController.TransformInfo sourceInfo, float maxDistance, bool alwaysStraight = false, bool displayScanResult = true)
	{
		mySourceInfo.CopySettings(sourceInfo);
		info.CopySettings(sourceInfo);
		if (probeData == null)
			probeData = new RailwayProbeData();
		else
			probeData.Clear();

		if (info != null)
			RailwayLaneController.TryScanToPosition(info ,info.roadPosition + maxDistance ,alwaysStraight ,probeData ,info.roadPosition, maxDistance >= 0);
		else
			Debug.LogError("info is null");
		
		if (displayScanResult)
		{
			probeData.displayables.Sort((x, y) => x.tempDistance.CompareTo(y.tempDistance));
			RailwayEvents.ProbeFinished(probeData);
		}
	}

	public void ProbeTheProbe(TrainEngine engine)
	{
		// Below 0.01 speed, the reverse switch picks the direction instead of the speed's sign.
		bool direction = (Mathf.Abs(engine.currentSpeed) > 0.01f) ? (engine.currentSpeed > 0) : engine.ReverseSwitchState;
		var sourceInfo = direction ? engine.getSquad.GetFirstAxle.Controller.info : engine.getSquad.GetLastAxle.Controller.info;
		// With the defaults, a speed of -5 gives -(200 + 5*20) = -300.
		var distance = (direction ? 1 : -1) * (ADistanceFactor + Mathf.Abs(engine.currentSpeed) * BDistanceFactor);
		if (sourceInfo.spline != null)
			ProbeTheProbeByDistance(sourceInfo, distance);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		// Positions are shifted back by the stream offset before drawing.
		Gizmos.DrawSphere(info.position - MGStreamManager.positionOffset, 2.5f);
		Gizmos.DrawWireSphere(mySourceInfo.position - MGStreamManager.positionOffset, 3.5f);
	}
}

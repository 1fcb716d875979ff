/*
 * Ties an obstacle to the AI lanes whose splines pass through its collider. It keeps one lane
 * record for each crossing plus a copy facing the opposite way. ConnectWithRailRoads, which
 * ConnectAllWithRailRoads runs for every trigger, finds the lanes, adds the reversed copies and
 * turns lane references into indexes for saving. At load, Awake turns the indexes back into
 * references, registers a copy of each record with its lane, then destroys the collider and
 * renderer, so the trigger's shape only matters while connecting.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ObstacleTrigger : MonoBehaviour {
	public RailwayObstacle obstacle;
	Collider _collider;
	Renderer _renderer;
	public List<RailwayLaneController.TransformInfo> infos = new List<RailwayLaneController.TransformInfo>();

	#region Collsion/Renderer GetterSetters
	public Collider GetCollider() {
		if(_collider == null) {
			_collider = GetComponent<Collider>();
		}
		return _collider;
	}

	public Renderer GetRenderer() {
		if(_renderer == null) {
			_renderer = GetComponent<Renderer>();
		}
		return _renderer;
	}
	#endregion
	/// <summary>
	/// Order matters: AddDisplayableInfoToLanes reads each record's spline, which is only set once
	/// IndexToSpline has run.
	/// </summary>
	public void Awake() {
		IndexesToRoadRefserences ();
		AddDisplayableInfoToLanes ();
		RemoveRedundant ();
	}

	void Start() {
		if (GetCollider () != null){
			Destroy (GetCollider ());
		}
	}

	public void RemoveRedundant() {
		if ( GetCollider () != null ){
			Destroy( GetCollider() );
		}
		if (GetRenderer () != null){
			Destroy( GetRenderer() );
		}
	}

	/// <summary>
	/// Record before and DirtMe after bracket the change, so it can be undone and is saved with the
	/// object.
	/// </summary>
	public void RefserencesToIndexes (){
		UndoRecorder.Record(this);
		for( int i = 0 ; i < infos.Count ; i++ ) {
			infos[i].SplineToIndex();
		}
		UndoRecorder.DirtMe(this);
	}

	public void IndexesToRoadRefserences (){
		for( int i = 0 ; i < infos.Count ; i++ ) {
			infos[i].IndexToSpline();
		}
	}

	private void AddDisplayableInfoToLanes() {
		foreach( RailwayLaneController.TransformInfo tInfo in infos ) {
			DisplayableInfotOnRailway ditr = new DisplayableInfotOnRailway();
			// Each lane gets a new record built from tInfo rather than the list entry itself.
			ditr.info = new RailwayLaneController.TransformInfo(tInfo);
			ditr.Set(obstacle, this.gameObject.name + ": " + this.name, ditr.info );
			tInfo.spline.AddDisplayable (ditr);
		}
	}

	public static void ConnectAllWithRailRoads() {
		ObstacleTrigger[] triggers = FindObjectsOfType<ObstacleTrigger>();
		foreach( ObstacleTrigger trigger in triggers ) {
			trigger.ConnectWithRailRoads();
		}
	}

	public void ConnectWithRailRoads() {
		FindNearestSplines();
		AddReversedInfos();
		RefserencesToIndexes();
	}

	/// <summary>
	/// Doubles the list: two records gain two flipped copies, giving four. ConnectWithRailRoads
	/// clears the list first, so reconnecting does not keep doubling it.
	/// </summary>
	public void AddReversedInfos() {
		RailwayLaneController.TransformInfo[] reverted = new RailwayLaneController.TransformInfo[infos.Count];

		for( int i = 0 ; i < infos.Count ; i++ ) {
			reverted[i] = new RailwayLaneController.TransformInfo(infos[i]);
			reverted[i].revertedSplineDirection = !reverted[i].revertedSplineDirection;
		}

		infos.AddRange (reverted);
	}

	protected void FindNearestSplines ()
	{
		UndoRecorder.Record(this);
		if ( infos == null )
			infos = new List<RailwayLaneController.TransformInfo>();
		else
			infos.Clear();
		
		MGAiLane[] lanes = FindObjectsOfType<MGAiLane>();
		foreach(MGAiLane lane in lanes){
			
			RailwayLaneController.TransformInfo info = new RailwayLaneController.TransformInfo();
	
			info.spline= lane;
			// Projects the trigger's position onto the lane (0.1f as passed), then keeps the lane
			// only if that nearest point lies inside the collider's axis-aligned bounds.
			info.splinePosition = info.spline.linearSpline.GetProjectionLaneDistance (this.transform.position, 0.1f);
			info.position = info.spline.linearSpline.InterpolateByDistance (info.splinePosition);
			
			if( GetCollider().bounds.Contains(info.position)){
				info.rotation = this.transform.rotation;
				
				Vector3 splineDirection = info.spline.linearSpline.GetTangentByDistance(info.splinePosition);
				Vector3 obstacleDirection = this.transform.forward;
				
				// True when the lane tangent and the obstacle's forward are less than 90 degrees
				// apart; e.g. tangent (0,0,1) and forward (0,0,1) give 0 degrees and true.
				info.revertedSplineDirection = Vector3.Angle(splineDirection,obstacleDirection) < 90 ;

				info.roadPosition = RailwayLaneController.CalculateRealRoadPosition (info,info.splinePosition);

				infos.Add (info);
			}
		}

		UndoRecorder.DirtMe(this);
	}

	public void OnDrawGizmos(){
		Gizmos.color = Color.white;
		if (infos != null) {
			foreach( RailwayLaneController.TransformInfo tInfo in infos ){
				if ( tInfo != null && tInfo.spline != null ){
					
					// Marks the record a quarter unit from its lane point, forward or back by its
					// direction; the sphere is shifted by the stream position offset while the
					// line is not.
					Vector3 end = tInfo.position + (tInfo.revertedSplineDirection ? transform.forward : -transform.forward) / 4;

					Gizmos.DrawLine( end , this.transform.position );
					Gizmos.DrawWireSphere( end - MGStreamManager.positionOffset , 1 );
				}
			}
		}
	}
}

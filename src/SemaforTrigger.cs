/*
 * Signal trigger volume that links signal posts and rail lanes to a forward and a backward signal
 * state. On load it resolves stored lane indexes into lane references and registers two
 * displayable signal entries on each lane. If either state is at stop, it also raises navigation
 * cost on those lanes. When the current train's head or tail joint enters the collider, it reports
 * which state was passed and whether the leading joint matched the travel direction. Editor
 * helpers, bracketed by undo recording, attach signal posts and find lanes under the collider.
 * Others convert lanes to indexes for storage and spawn or clear displays.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SemaforTrigger : MonoBehaviour {

    [Header("Semafor position")]
    public Collider myCollider;



    public List<RailwayLaneController.TransformInfo> infosForward;
    public List<RailwayLaneController.TransformInfo> infosBackward;

    

    [Header("Semafor state & display")]
    public SemaforState semaforStateForward= new SemaforState();
    public SemaforState semaforStateBackward = new SemaforState();
    

    /// <summary>
    /// Falls back to this object's Collider when none is assigned and caches it in the field.
    /// </summary>
    public Collider GetMmyCollider {
        get {
            if (myCollider == null) {
                myCollider = GetComponent<Collider>();
            }
            return myCollider;
        }
    }
    private void OnEnable() {
        SemaforManager.Add(this);
    }
    // Use this for initialization
    public void Awake () {
        // Indexes are resolved first because the next two steps read each info's spline reference.
        IndexesToRoadRefserences();
        AddDisplayableInfoToLanes();

        HandleEndOfTheWorld();
    }

    private void HandleEndOfTheWorld() {
        // If either direction shows Stop, lanes in both lists get the extra cost, not only those
        // of the stopped direction.
        if(semaforStateForward.signalOpen == SemaforState.Signal.Stop || semaforStateBackward.signalOpen == SemaforState.Signal.Stop) {
            HandleEndOfTheWorld(infosForward);
            HandleEndOfTheWorld(infosBackward);
        }
    }

    private void HandleEndOfTheWorld(List<RailwayLaneController.TransformInfo> _infos) {
        if(_infos != null && _infos.Count > 0) {
            for(int i = 0; i < _infos.Count; i++) {
                if(_infos[i] != null && _infos[i].spline != null) {
                    // A fixed offset of 2000 is set on the lane and on each non-null connection;
                    // null or empty lists and null entries are skipped.
                    _infos[i].spline.navigationCostOffset = 2000;
                    if(_infos[i].spline.navigationConnections != null && _infos[i].spline.navigationConnections.Count > 0) {
                        for(int j = 0; j < _infos[i].spline.navigationConnections.Count; j++) {
                            if(_infos[i].spline.navigationConnections[j] != null) {
                                _infos[i].spline.navigationConnections[j].navigationCostOffset = 2000.0f;
                            }
                        }
                    }
                }
            }
        }
    }

    void Start () {
        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer != null) {
            renderer.enabled = false;
        }
    }

    public void RefreshSemsPositions() {
        // Attaches every child SemPosition, detaching it from any previous trigger, then drops
        // from both lists any position that is no longer a child.
        List<SemPosition> lst = new List<SemPosition>(GetComponentsInChildren<SemPosition>());
        for (int i = 0; i < lst.Count; i++) {
            Add(lst[i]);
        }

        int j = 0;
        while (j < semaforStateForward.semPositions.Count) {
            if (lst.Contains(semaforStateForward.semPositions[j])) {
                j++;
            } else {
                // j advances only when the item is kept, because removal shifts the later items
                // down into slot j.
                semaforStateForward.semPositions.Remove(semaforStateForward.semPositions[j]);
            }
        }
        int k = 0;
        while (k < semaforStateBackward.semPositions.Count) {
            if (lst.Contains(semaforStateBackward.semPositions[k])) {
                k++;
            } else {
                semaforStateBackward.semPositions.Remove(semaforStateBackward.semPositions[k]);
            }
        }
    }
	public static void RefreshAllSemsPoints()
	{
	}

    private void AddDisplayableInfoToLanes() {

        AddDisplayableInfoToLanes(infosForward, true, "trig-forwatd-infos");
        AddDisplayableInfoToLanes(infosBackward, false, "trig-back-infos");
    }

    private void AddDisplayableInfoToLanes(List<RailwayLaneController.TransformInfo> infosList, bool isForward, string sourceName) {

        foreach (RailwayLaneController.TransformInfo ti in infosList) {
            DisplayableInfotOnRailway fState = new DisplayableInfotOnRailway();  // to bedzie forwardSemafor
            DisplayableInfotOnRailway bState = new DisplayableInfotOnRailway();  // to bedzie backwardSemafor
            
            fState.info = new RailwayLaneController.TransformInfo(ti);
            bState.info = new RailwayLaneController.TransformInfo(ti);
            // Both entries copy the same lane position, but the backward entry has its spline
            // direction flipped relative to the forward one.
            bState.info.revertedSplineDirection = !fState.info.revertedSplineDirection;
            fState.Set(semaforStateForward, "semafor " + sourceName + " forward-state:"+semaforStateForward.signalOpen, fState.info);
            bState.Set(semaforStateBackward, "semafor " + sourceName + " backward-state:" + semaforStateBackward.signalOpen, bState.info);

            // The lists are walked without null checks, so both info lists and each entry's spline
            // must be set before Awake.
            ti.spline.AddDisplayable(fState);
            ti.spline.AddDisplayable(bState);
        }
    }

	public void ConnectWithRailRoads()
	{
        SemaforManager.Add(this);
        FindNearestSplines();
        semaforStateForward.SetSignal();
        semaforStateBackward.SetSignal();
    }
	public static void ConnectAllWithRailRoads()
	{
		List<SemaforTrigger> trigs = SemaforManager.Instance.allTriggs;
		foreach (SemaforTrigger trig in trigs)
		{
			trig.ConnectWithRailRoads();
		}
	}

    public void Remove(SemaforDisplay tempSem) {
        // A display is tried on the backward state only when the forward state reports it did not
        // remove it.
        if (!semaforStateForward.remove(tempSem)) {
            semaforStateBackward.remove(tempSem);
        }
    }
    public void Add(SemPosition tmepSemPos) {


		UndoRecorder.Record(tmepSemPos);
		UndoRecorder.Record(this);


		// A position belongs to one trigger at a time, so it is detached from its previous trigger
		// first, even if that is this one.
		if (tmepSemPos.trigger != null) {
            tmepSemPos.trigger.Remove(tmepSemPos);
        }
        tmepSemPos.trigger = this;
        // The revertedDirection flag picks the state list the position joins; the Contains check
        // keeps each list free of duplicates.
        if (!tmepSemPos.revertedDirection) {
            if (!semaforStateForward.semPositions.Contains(tmepSemPos))
                semaforStateForward.semPositions.Add(tmepSemPos);
        } else {
            if (!semaforStateBackward.semPositions.Contains(tmepSemPos))
                semaforStateBackward.semPositions.Add(tmepSemPos);
        }


		UndoRecorder.DirtMe(tmepSemPos);
		UndoRecorder.DirtMe(this);
	}

    public void Remove(SemPosition tempSemPos) {

        UndoRecorder.Record(tempSemPos);
        UndoRecorder.Record(this);

        // A position is expected in at most one list, so only the first match is removed.
        if (semaforStateForward.semPositions.Contains(tempSemPos)) {
            semaforStateForward.semPositions.Remove(tempSemPos);
        } else if (semaforStateBackward.semPositions.Contains(tempSemPos)) {
            semaforStateBackward.semPositions.Remove(tempSemPos);
        }


        UndoRecorder.DirtMe(tempSemPos);
        UndoRecorder.DirtMe(this);
    }

    void OnTriggerEnter(Collider other) {


        // Only the current squad's first or last joint counts; other colliders and inner joints
        // are ignored.
        TrainJoint tj = other.GetComponent<TrainJoint>();
        if (tj == null) {
            return;
        }
        if (tj != Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetFirstJoint && tj != Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetLastJoint) {
            return; // joint bo z poza trake
        }
        // Success means the joint leading in the travel direction hit the trigger: the first joint
        // when Speed is zero or positive, the last joint when it is negative. E.g. reversing while
        // the first joint enters gives false.
        bool powodzenie = true;
        if ((Jalnovio.Singleton<GameController>.Instance.CurrentTrainPP.Speed >= 0) != (tj == Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetFirstJoint)) {
            powodzenie = false;
        }
        // The state comes from the angle between the trigger's and the joint's rotations together
        // with the travel direction. Moving forward with the joint turned over 90 degrees reports
        // the forward state. Reversing with it within 90 degrees also reports the forward state.
        // The other two cases report the backward state.
        if ((Quaternion.Angle(transform.rotation, other.transform.rotation) > 90f) == (Jalnovio.Singleton<GameController>.Instance.CurrentTrainPP.Speed >= 0)) {
            RailwayEvents.SemaforPassing(semaforStateForward, powodzenie);
        } else {
            RailwayEvents.SemaforPassing(semaforStateBackward, powodzenie);
        }
    }

    public bool TryAdd(SemPosition tempSempPos) {
        // A position counts as inside if a vertical ray through it hits the trigger's collider, or
        // if it is a direct child of the trigger.
        if (ColliderContainsPoint(GetMmyCollider, tempSempPos.transform.position) || tempSempPos.transform.parent == transform) {

            CheckRevertedDirectionAndAdd(tempSempPos);

            return true;
        }
        return false;
    }

    public void CheckRevertedDirectionAndAdd(SemPosition tempSemPos) {

        Vector3 positionForward = tempSemPos.transform.forward;
        Vector3 triggerForward = transform.forward;

        UndoRecorder.Record(tempSemPos);

        // More than 90 degrees between the position's and the trigger's forward axes assigns it to
        // the backward state.
        tempSemPos.revertedDirection = Vector3.Angle(positionForward, triggerForward) > 90;

        UndoRecorder.DirtMe(tempSemPos);

        Add(tempSemPos);
    }

    public void removeNulls() {
        // Contains and Remove repeat because each Remove call clears only one null entry.
        while (semaforStateForward.semPositions.Contains(null)) {
            semaforStateForward.semPositions.Remove(null);
        }
        while (semaforStateBackward.semPositions.Contains(null)) {
            semaforStateBackward.semPositions.Remove(null);
        }
        while (semaforStateForward.displayers.Contains(null)) {
            semaforStateForward.displayers.Remove(null);
        }
        while (semaforStateBackward.displayers.Contains(null)) {
            semaforStateBackward.displayers.Remove(null);
        }
    }

    public static void removeAllNulls()
    {
        List<SemaforTrigger> trigs = SemaforManager.Instance.allTriggs;
        foreach (SemaforTrigger trig in trigs)
        {
            trig.removeNulls();
        }
    }
    
    public static void AllRemoveRedundantGeometry() {
        
        foreach (SemaforTrigger trig in SemaforManager.Instance.allTriggs) {
            trig.RemoveRedundantGeometry();
        }
    }    
    
    public static void AllRoadRefsToIndexes() {
        
        foreach (SemaforTrigger trig in SemaforManager.Instance.allTriggs) {
            trig.RefserencesToIndexes();
        }
    }

    public void RemoveRedundantGeometry() {
        UndoRecorder.Record(this);
        // DestroyImmediate deletes the mesh components at once, which edit-mode code needs since
        // Destroy is deferred.
        if (gameObject.GetComponent<MeshRenderer>() != null) {
            DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
        }
        if (gameObject.GetComponent<MeshFilter>() != null) {
            DestroyImmediate(gameObject.GetComponent<MeshFilter>());
        }
        UndoRecorder.DirtMe(this);
    }

    public void RefserencesToIndexes() {
        UndoRecorder.Record(this);
        for (int i = 0; i < infosForward.Count; i++) {
            infosForward[i].SplineToIndex();
        }
        for (int i = 0; i < infosBackward.Count; i++) {
            infosBackward[i].SplineToIndex();
        }
        UndoRecorder.DirtMe(this);
    }

    public void IndexesToRoadRefserences() {
        for (int i = 0; i < infosForward.Count; i++) {
            infosForward[i].IndexToSpline();
        }
        for (int i = 0; i < infosBackward.Count; i++) {
            infosBackward[i].IndexToSpline();
        }
    } 
    /// <summary>
    /// Rebuilds both lane lists from scratch by testing every MGAiLane in the scene.
    /// </summary>
    protected void FindNearestSplines() {
        UndoRecorder.Record(this);
        if (infosForward == null) {
            infosForward = new List<RailwayLaneController.TransformInfo>();
        } else {
            infosForward.Clear();
        }
        if (infosBackward == null) {
            infosBackward = new List<RailwayLaneController.TransformInfo>();
        } else {
            infosBackward.Clear();
        }
        MGAiLane[] lanesInScene = FindObjectsOfType<MGAiLane>();
        for (int i = 0; i < lanesInScene.Length; i++) {
            RailwayLaneController.TransformInfo temp = new RailwayLaneController.TransformInfo();
            temp.spline = lanesInScene[i];
            // The trigger's position is projected onto each lane, and the lane is kept only if a
            // vertical ray through the projected point hits this collider.
            temp.splinePosition = temp.spline.linearSpline.GetProjectionLaneDistance(transform.position, 0.1f);
            temp.position = temp.spline.linearSpline.InterpolateByDistance(temp.splinePosition);
            if (ColliderContainsPoint(GetMmyCollider, temp.position)) {
                temp.rotation = transform.rotation;

                Vector3 tangent = temp.spline.linearSpline.GetTangentByDistance(temp.splinePosition);
                Vector3 triggerForward = transform.forward;

                // A tangent within 90 degrees of the trigger's forward axis sets
                // revertedSplineDirection and files the lane as backward. A tangent pointing away
                // files it as forward.
                temp.revertedSplineDirection = Vector3.Angle(tangent, triggerForward) < 90;
                temp.roadPosition = RailwayLaneController.CalculateRealRoadPosition(temp, temp.splinePosition);

                if (!temp.revertedSplineDirection) {
                    infosForward.Add(temp);
                } else {
                    infosBackward.Add(temp);
                }
            }
        }
        UndoRecorder.DirtMe(this);
    }
    public static bool ColliderContainsPoint(Collider col, Vector3 point) {
        // The ray starts 20 units above the point and runs 40 units down, so the collider must lie
        // within 20 units above or below it. A ray starting inside a collider does not report that
        // collider.
        Ray ray = new Ray(point + Vector3.up * 20, Vector3.down);
        RaycastHit[] hits = Physics.RaycastAll(ray, 40);

        for (int i = 0; i < hits.Length; i++) {
            if (hits[i].collider == col) {
                return true;
            }
        }
        return false;
    }

    public void spawnDispalyers() {
        foreach (SemPosition tmepSemPos in semaforStateForward.semPositions) {
            if (tmepSemPos != null) {
                semaforStateForward.add(tmepSemPos.spawnDispalyer());
            }
        }
        foreach (SemPosition tmepSemPos in semaforStateBackward.semPositions) {
            if (tmepSemPos != null) {
                semaforStateBackward.add(tmepSemPos.spawnDispalyer());
            }
        }
    }

    public void removeDispalyers() {
        // Each pass takes the first display and destroys its object only when the state's remove
        // reports success.
        while (semaforStateForward.displayers.Count > 0) {
            SemaforDisplay tempDis = semaforStateForward.displayers[0];
            if (semaforStateForward.remove(tempDis)) {
                Destroy(tempDis.gameObject);
            }
        }
        while (semaforStateBackward.displayers.Count > 0) {
            SemaforDisplay tempDis = semaforStateBackward.displayers[0];
            // Backward displays are removed by index directly, and null entries are skipped before
            // destroying.
            semaforStateBackward.displayers.RemoveAt(0);
            if (tempDis != null) {
                Destroy(tempDis.gameObject);
            }
        }

    }

    public static void spawnAllDispalyers() {
        List<SemaforTrigger> trigs = SemaforManager.Instance.allTriggs;
        foreach (SemaforTrigger trig in trigs) {
            trig.spawnDispalyers();
        }
    }

    public static void removeAllDispalyers() {
        List<SemaforTrigger> trigs = SemaforManager.Instance.allTriggs;
        foreach (SemaforTrigger trig in trigs) {
            trig.removeDispalyers();
        }
    }

}

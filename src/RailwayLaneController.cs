/*
 * Keeps an object on a network of connected lane splines and turns a distance along a lane, plus a
 * direction flag, into a world position and rotation. TransformInfo holds that state and converts
 * between splinePosition (measured from the lane's start) and roadPosition (measured along the
 * direction of travel). Moves go from SetPosition to TryFindPosition, which crosses lane ends
 * through the lanes' Start and End connections by recursion; when no connection is found,
 * ClampPosition holds the position at the current lane's end. TryScanToPosition does the same walk
 * statically while passing each covered span to a probe. After a load, RecoverFromSaveCopy tries
 * save indexes, then the manager's list index within a distance limit, then a nearest-lane search.
 */
using UnityEngine;

public class RailwayLaneController : MonoBehaviour {
    /// <summary>
    /// Serializable lane placement. The lane, the two distances and the direction must agree with
    /// each other; position and rotation are only refreshed by calculatePositionAndRotation or by
    /// callers that write them.
    /// </summary>
    [System.Serializable]
    public class TransformInfo {
        /// <summary>
        /// Lifts every computed position 0.3 units above the spline line.
        /// </summary>
        private static readonly Vector3 yOffset = new Vector3(0f, 0.3f, 0f);
        /// <summary>
        /// Index into MGRoadManager's allAvailableLanes; -1 while unset.
        /// </summary>
        public int splineIndex = -1;
        /// <summary>
        /// These three indexes are filled together by SaveIndexesManager.LaneToIndex; a
        /// saveLaneIndex of -1 counts as a failed lookup.
        /// </summary>
        public int saveSwitcherIndex = -1;
        public int saveRoadIndex = -1;
        public int saveLaneIndex = -1;
        public MGAiLane spline;
        /// <summary>
        /// Equals splinePosition when not reverted, otherwise lane length minus splinePosition.
        /// </summary>
        public float roadPosition;
        public float splinePosition;
        public bool revertedSplineDirection;
        public Vector3 position;
        public Quaternion rotation;

        public TransformInfo() {
        }

        public TransformInfo(TransformInfo sourceInfo)
        {
            CopySettings(sourceInfo);
        }

        /// <summary>
        /// Returns false and leaves splineIndex unchanged when the manager has no list, no lane is
        /// set, or the lane is not in the list.
        /// </summary>
        public bool SplineToIndex()
        {
            if (MGRoadManager.GetInstance().allAvailableLanes == null || spline == null)
            {
                return false;
            }

            int newIndex = MGRoadManager.GetInstance().allAvailableLanes.IndexOf(spline);
            if (newIndex == -1)
            {
                return false;
            }

            splineIndex = newIndex;
            return true;
        }

        public bool IndexToSpline()
        {
            // An index outside the list (-1, or a lane list changed since the save) finds no lane.
            if (MGRoadManager.GetInstance().allAvailableLanes == null || splineIndex < 0 || splineIndex >= MGRoadManager.GetInstance().allAvailableLanes.Count)
            {
                return false;
            }

            MGAiLane _spline = MGRoadManager.GetInstance().allAvailableLanes[splineIndex];
            // A slot in the list can hold a destroyed or null lane, which is rejected the same way
            // as a bad index.
            if (_spline == null)
            {
                return false;
            }

            spline = _spline;
            return spline != null;
        }

        /// <summary>
        /// All three save indexes are overwritten whatever the outcome; only saveLaneIndex is
        /// checked for failure.
        /// </summary>
        public bool SplineToSaveIndex() {
            SaveIndexesManager.LaneToIndex(this.spline, out saveSwitcherIndex, out saveRoadIndex, out saveLaneIndex);
            if (saveLaneIndex == -1) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// On failure the current spline is kept unchanged.
        /// </summary>
        public bool SaveIndexToSpline() {
            MGAiLane _spline = SaveIndexesManager.IndexToLane(saveSwitcherIndex, saveRoadIndex, saveLaneIndex);
            if (_spline == null)
                return false;

            spline = _spline;
            return true;
        }


        /// <summary>
        /// Full copy of every field; the lane is shared by reference, since MGAiLane is a scene
        /// object.
        /// </summary>
        public void CopySettings(TransformInfo source) {
            splineIndex = source.splineIndex;
            saveSwitcherIndex = source.saveSwitcherIndex;
            saveRoadIndex = source.saveRoadIndex;
            saveLaneIndex = source.saveLaneIndex;
            spline = source.spline;
            roadPosition = source.roadPosition;
            splinePosition = source.splinePosition;
            revertedSplineDirection = source.revertedSplineDirection;
            position = source.position;
            rotation = source.rotation;
        }

        /// <summary>
        /// Partial copy: only the lane, the direction and one distance are taken, and the other
        /// distance is rebuilt under the possibly flipped direction. Example: source length 50,
        /// splinePosition 10, not reverted, with _revert true. With _saveSplinePosition true the
        /// result is splinePosition 10, reverted, roadPosition 40. With it false the result is
        /// roadPosition 10 and splinePosition 40. Indexes, position and rotation are not copied.
        /// </summary>
        public void CopySettings(TransformInfo _source, bool _revert, bool _saveSplinePosition)
        {
            this.spline = _source.spline;
            this.revertedSplineDirection = _revert ? (!_source.revertedSplineDirection) : _source.revertedSplineDirection;
            if (_saveSplinePosition) {
                this.splinePosition = _source.splinePosition;
                this.RoadPositionFromSplinePosition();
            }
            else {
                this.roadPosition = _source.roadPosition;
                this.SplinePositionFromRoadPosition();
            }
        }

        /// <summary>
        /// Example: length 50, splinePosition 20, not reverted, becomes reverted with
        /// splinePosition 30, and roadPosition stays 20. Needs a lane to be set.
        /// </summary>
        public void ReverseOnCurrentLane()
        {
            revertedSplineDirection = !revertedSplineDirection;
            splinePosition = spline.linearSpline.Length - splinePosition;
            RoadPositionFromSplinePosition();
            calculatePositionAndRotation();
            // The tangent points along the spline's own direction, so a reverted placement is
            // turned 180 degrees about Y to face its travel direction.
            if (revertedSplineDirection) {
                rotation *= Quaternion.Euler(0f, 180f, 0f);
            }
        }

        /// <summary>
        /// Rotation always follows the lane tangent. Callers that want it to face the travel
        /// direction add the 180 degree turn themselves.
        /// </summary>
        public void calculatePositionAndRotation() {
            position = spline.linearSpline.InterpolateByDistance(splinePosition) + yOffset;
            rotation= Quaternion.LookRotation(spline.linearSpline.GetTangentByDistance(splinePosition), Vector3.up);
        }

        public float RoadPositionFromSplinePosition() {
            // Example: length 50, reverted, splinePosition 12 gives roadPosition 38. This and
            // SplinePositionFromRoadPosition invert each other.
            roadPosition = revertedSplineDirection ? (spline.linearSpline.Length - splinePosition) : splinePosition;
            return roadPosition;
        }

        public float SplinePositionFromRoadPosition() {
            splinePosition = revertedSplineDirection ? (spline.linearSpline.Length - roadPosition) : roadPosition;
            return splinePosition;
        }

        /// <summary>
        /// Works on a copy, so the live placement is untouched. The saved rotation is the bare
        /// tangent rotation, without the reverse turn, and a lane must be set.
        /// </summary>
        public TransformInfo GetSaveCopy()
        {
            TransformInfo ret = new TransformInfo(this);
            ret.calculatePositionAndRotation();
            ret.SplineToIndex();
            ret.SplineToSaveIndex();
            return ret;
        }

        /// <summary>
        /// Three fallbacks in order. A save-index match is accepted at any distance; a
        /// manager-index match only when its point lies within distanceTreshold (default 100) of
        /// the saved position; otherwise the nearest railway lane is searched. distanceFromSource
        /// reports how far the result lies from the saved position.
        /// </summary>
        public static TransformInfo RecoverFromSaveCopy(TransformInfo sourceInfo, out float distanceFromSource, float distanceTreshold = 100f)
        {
            //Try Save Map Index First
            if (SaveIndexesManager.GetInstance() != null)
            {
                TransformInfo saveOption = new TransformInfo(sourceInfo);
                if (saveOption.SaveIndexToSpline())
                {
                    saveOption.calculatePositionAndRotation();
                    distanceFromSource = Vector3.Distance(saveOption.position, sourceInfo.position);
                    Debug.Log("TransformInfo RecoverFromSaveCopy by saveIndex");
                    return saveOption;
                }
            }

            //First try using the MGRoadManager map index and check if it is close enough to make it believable
            TransformInfo firstTry = new TransformInfo(sourceInfo);
            // Stays 0 if IndexToSpline fails; it is only read after a successful lookup.
            float distanceFromSourceTry = 0.0f;
            if (firstTry.IndexToSpline())
            {
                firstTry.calculatePositionAndRotation();
                distanceFromSourceTry = Vector3.Distance(firstTry.position, sourceInfo.position);
                if (distanceFromSourceTry < distanceTreshold)
                {
                    Debug.Log("TransformInfo RecoverFromSaveCopy by Index");
                    distanceFromSource = distanceFromSourceTry;
                    return firstTry;
                }
            }

            //Second approach, go through all possible AiLanes and find the closest one
            TransformInfo secondTry = new TransformInfo();
            GiveMeNearestLaneAndPoint(sourceInfo.position, sourceInfo.rotation, secondTry, true);
            float distanceFromSourceSecondTry = Vector3.Distance(secondTry.position, sourceInfo.position);
            Debug.Log("trainPosition recovered from transform");
            distanceFromSource = distanceFromSourceSecondTry;
            return secondTry;
        }
    }


    public TransformInfo info;

    /// <summary>
    /// Chooses GetOtherSideStraight instead of GetOtherSide when crossing a junction.
    /// </summary>
    public bool isStraightRunner;

    public bool debug;

    /// <summary>
    /// Degrees per second, compared against Quaternion.Angle, which also works in degrees.
    /// </summary>
    private float rotationLerpSpeed = 90f;

    /// <summary>
    /// Position in the unshifted frame; the transform gets it minus MGStreamManager.positionOffset.
    /// </summary>
    public Vector3 expectedPos = Vector3.zero;

    public void CopySettings(RailwayLaneController source) {
        this.info.CopySettings(source.info);
    }

    /// <summary>
    /// The same mirroring works in both directions: road to spline and spline to road. Needs
    /// info.spline to be set.
    /// </summary>
    public static float CalculateRealRoadPosition(TransformInfo info, float newPosition)
    {
        return info.revertedSplineDirection ? (info.spline.linearSpline.Length - newPosition) : newPosition;
    }

    /// <summary>
    /// inNewPosition is a roadPosition. On success only expectedPos is updated and the transform's
    /// position is left to RefreshVisualPosition; on failure both are written at once.
    /// </summary>
    public bool SetPosition(float inNewPosition, bool lerpRotation = false, bool callsRailwayEvents = false)
    {
        // TryFindPosition can leave info on a later lane with a flipped direction before failing,
        // so the clamp then uses the last lane reached.
        if (!this.TryFindPosition(this.info, inNewPosition, callsRailwayEvents))
        {
            // When no connected lane can take the position, it is held at the nearest end of the
            // current lane, and expectedPos and the transform (less the stream offset) are written
            // directly.
            ClampPosition(this.info, inNewPosition, callsRailwayEvents);
            this.expectedPos = this.info.position;
            base.transform.position = this.info.position - MGStreamManager.positionOffset;
            base.transform.rotation = this.info.rotation;
            return false;
        }

        this.expectedPos = this.info.position;
        if (lerpRotation)
        {
            // Caps the turn per frame. Example: speed 90 and deltaTime 0.02 allow 1.8 degrees;
            // with a 9 degree gap the lerp factor is 0.2.
            float angle = Quaternion.Angle(base.transform.rotation, this.info.rotation);
            float maxAngle = this.rotationLerpSpeed * Time.deltaTime;
            if (angle > maxAngle)
            {
                base.transform.rotation = Quaternion.Lerp(base.transform.rotation, this.info.rotation, maxAngle / angle);
            }
            else
            {
                base.transform.rotation = this.info.rotation;
            }
        }
        else
        {
            base.transform.rotation = this.info.rotation;
        }
        return true;
    }

    /// <summary>
    /// Does nothing when there is no stream manager, so the transform keeps its last position.
    /// </summary>
    public void RefreshVisualPosition() {
        if (MGStreamManager.GetInstance() != null) {
            base.transform.position = this.expectedPos - MGStreamManager.positionOffset;
        }
    }

    /// <summary>
    /// Static form of TryFindPosition that also feeds each lane span to probeData and takes the
    /// direction of motion from speedSignPlus. A StartPosition below 0 means the scan enters a new
    /// lane.
    /// </summary>
    public static bool TryScanToPosition(TransformInfo _info, float InTotalDistance, bool isStraightRunner, RailwayProbeData probeData, float StartPosition, bool speedSignPlus)
    {
        _info.roadPosition = InTotalDistance;
        _info.splinePosition = CalculateRealRoadPosition(_info, InTotalDistance);
        // Converts StartPosition, a roadPosition, into a distance from the lane's start.
        float scanStart = _info.revertedSplineDirection ? (_info.spline.linearSpline.Length - StartPosition) : StartPosition;
        if (StartPosition < 0f)
        {
            // On entering a new lane the scan starts at the end where the object came in. Example:
            // not reverted and speedSignPlus true differ, so the start is 0; reverted and true
            // agree, so the start is the lane length.
            if (_info.revertedSplineDirection != speedSignPlus)
            {
                scanStart = 0f;
            }
            else
            {
                scanStart = _info.spline.linearSpline.Length;
            }
        }
        // Runs before the range check, so the probe sees the current lane from scanStart up to the new
        // position, even when that position runs past the lane's end.
        probeData.ScanMGAILane(_info, speedSignPlus, scanStart, _info.splinePosition);
        // Both bounds are inclusive, as in TryFindPosition: a position of exactly 0 or exactly the
        // lane length stays on this lane (handed on, it would come back here through the junction).
        if (0f <= _info.splinePosition && _info.splinePosition <= _info.spline.linearSpline.Length)
        {
            _info.calculatePositionAndRotation();
            if (_info.revertedSplineDirection)
            {
                _info.rotation *= Quaternion.Euler(0f, 180f, 0f);
            }
        }
        else
        {
            bool enteredAtStart = false;
            if (_info.splinePosition > 0f)
            {
                MGAiLane spline = _info.spline;
                MGAiLane _lane;
                if (!TryGetNextSpline(_info, out _lane, out enteredAtStart, probeData, isStraightRunner))
                {
                    return false;
                }
                // Overshoot and undershoot follow the same arithmetic as in TryFindPosition.
                float overshoot = _info.splinePosition - spline.linearSpline.Length;
                if (!enteredAtStart)
                {
                    overshoot = _lane.linearSpline.Length - overshoot;
                }
                _info.spline = _lane;
                // -1 makes the recursive call scan the next lane from its entry end.
                return TryScanToPosition(_info, CalculateRealRoadPosition(_info, overshoot), isStraightRunner, probeData, -1f, speedSignPlus);
            }
            else
            {
                MGAiLane _lane;
                if (!TryGetPreviousSpline(_info, out _lane, out enteredAtStart, probeData, isStraightRunner))
                {
                    return false;
                }
                float undershoot = -_info.splinePosition;
                if (!enteredAtStart)
                {
                    undershoot = _lane.linearSpline.Length - undershoot;
                }
                _info.spline = _lane;
                return TryScanToPosition(_info, CalculateRealRoadPosition(_info, undershoot), isStraightRunner, probeData, -1f, speedSignPlus);
            }
        }
        return true;
    }

    /// <summary>
    /// Example: length 50 and inNewPosition 57 give roadPosition 50, and when reverted,
    /// splinePosition 0.
    /// </summary>
    public static void ClampPosition(TransformInfo info, float inNewPosition, bool callsRailwayEvents) {
        info.roadPosition = Mathf.Clamp(inNewPosition, 0f, info.spline.linearSpline.Length);
        info.splinePosition = CalculateRealRoadPosition(info, info.roadPosition);
        info.calculatePositionAndRotation();
        if (info.revertedSplineDirection) {
            info.rotation *= Quaternion.Euler(0f, 180f, 0f);
        }
    }

    /// <summary>
    /// Changes _info in place, so a false result can still leave it on a later lane with an updated
    /// direction. The recursion ends when a position fits a lane or an end has no onward lane.
    /// </summary>
    public bool TryFindPosition(TransformInfo _info, float inNewPosition, bool callsRailwayEvents) {
        _info.roadPosition = inNewPosition;
        _info.splinePosition = CalculateRealRoadPosition(_info, inNewPosition);
        if (0f <= _info.splinePosition && _info.splinePosition <= _info.spline.linearSpline.Length) {
            _info.calculatePositionAndRotation();
            if (_info.revertedSplineDirection) {
                _info.rotation *= Quaternion.Euler(0f, 180f, 0f);
            }
        }
        else {
            bool enteredAtStart = false;
            // A position above 0 here must be past the lane's end, since the in-range case was
            // handled above.
            if (_info.splinePosition > 0f) {
                MGAiLane spline = _info.spline;
                MGAiLane _lane;
                if (!TryGetNextSpline(_info, out _lane, out enteredAtStart, null, isStraightRunner)) {
                    return false;
                }
                // Overshoot past the end of the current lane. Example: length 50, splinePosition
                // 57 gives 7. When enteredAtStart is false the 7 is counted back from the far end of the
                // next lane (length 30 gives 23).
                float overshoot = _info.splinePosition - spline.linearSpline.Length;
                if (!enteredAtStart) {
                    overshoot = _lane.linearSpline.Length - overshoot;
                }
                _info.spline = _lane;
                // Set after the direction flip and before the recursive call, so the length and
                // direction used are those of the new lane. The recursive call applies the same
                // mirroring again, so its splinePosition comes back as overshoot itself. Example: new
                // lane length 30, reverted, overshoot 8: road 22, then spline 30 - 22 = 8.
                return TryFindPosition(_info, CalculateRealRoadPosition(_info, overshoot), callsRailwayEvents);
            }
            else {
                MGAiLane _lane;
                if (!TryGetPreviousSpline(_info, out _lane, out enteredAtStart, null, isStraightRunner)) {
                    return false;
                }
                // Undershoot below 0, taken as a positive amount. Example: splinePosition -4 gives
                // 4, or with enteredAtStart false 30 - 4 = 26 on a lane of length 30.
                float undershoot = -_info.splinePosition;
                if (!enteredAtStart) {
                    undershoot = _lane.linearSpline.Length - undershoot;
                }
                _info.spline = _lane;
                return TryFindPosition(_info, CalculateRealRoadPosition(_info, undershoot), callsRailwayEvents);
            }
        }
        return true;
    }

    /// <summary>
    /// Leaves at the start end through StartConnection. On success it flips _info's direction when
    /// the junction reverses it; on failure it leaves _info unchanged. The bool out reports whether
    /// the new lane is entered at its start.
    /// </summary>
    private static bool TryGetPreviousSpline(TransformInfo _info, out MGAiLane returnLane, out bool isItStartOrEndOfNewSpline, RailwayProbeData probeData, bool isStraightRunner) {
        if (_info.spline.StartConnection ==null) {
            returnLane = null;
            isItStartOrEndOfNewSpline = false;
            return false;
        }
        bool reversesDirection;
        MGAiLane otherSide = null;
        if (isStraightRunner) {
            otherSide = _info.spline.StartConnection.GetOtherSideStraight(_info.spline, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
        } else {
            otherSide = _info.spline.StartConnection.GetOtherSide(_info.spline, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
        }
        if (otherSide == null) {
            returnLane = null;
            isItStartOrEndOfNewSpline = false;
            return false;
        }
        if (reversesDirection) {
            _info.revertedSplineDirection = !_info.revertedSplineDirection;
        }
        returnLane = otherSide;
        return true;
    }

    /// <summary>
    /// The same as TryGetPreviousSpline, but leaving through EndConnection.
    /// </summary>
    private static bool TryGetNextSpline(TransformInfo info, out MGAiLane returnLane, out bool isItStartOrEndOfNewSpline, RailwayProbeData probeData, bool isStraightRunner) {
        if (info.spline.EndConnection ==null) {
            returnLane = null;
            isItStartOrEndOfNewSpline = false;
            return false;
        }
        bool reversesDirection;
        MGAiLane otherSide = null;
        if (isStraightRunner) {
            otherSide = info.spline.EndConnection.GetOtherSideStraight(info.spline, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
        } else {
            otherSide = info.spline.EndConnection.GetOtherSide(info.spline, out isItStartOrEndOfNewSpline, out reversesDirection, probeData);
        }
        if (otherSide == null) {
            returnLane = null;
            isItStartOrEndOfNewSpline = false;
            return false;
        }
        if (reversesDirection) {
            info.revertedSplineDirection = !info.revertedSplineDirection;
        }
        returnLane = otherSide;
        return true;
    }

    /// <summary>
    /// Snaps a scene transform onto the nearest railway lane, recorded with UndoRecorder before and
    /// marked dirty after. With useStreamerOffset, the offset is added back so the search runs in
    /// the lanes' unshifted frame.
    /// </summary>
    public static void GiveMeNearestLaneAndPoint(Transform refTransform, TransformInfo transformInfo, bool useStreamerOffset = true) {
        bool onlyRailway = true;
        UndoRecorder.Record(refTransform, "GiveMeNearestLaneAndPoint");
        // Filtered here too, since the first lane is taken before the loop's railway check.
        MGAiLane[] lanes = System.Array.FindAll(GameObject.FindObjectsOfType<MGAiLane>(), lane => !onlyRailway || lane.isRailway);
        if (lanes == null || lanes.Length == 0) {
            return;
        }
        // Returns early if there are no railway lanes, leaving transformInfo untouched.
        MGAiLane nearestLane = lanes[0];
        Vector3 sourcePosition = refTransform.position;
        if (useStreamerOffset) {
            sourcePosition = sourcePosition + MGStreamManager.positionOffset;
        }
        float nearestDistance = Vector3.Distance(sourcePosition, nearestLane.linearSpline.InterpolateByDistance(nearestLane.linearSpline.GetProjectionLaneDistance(sourcePosition, 1f)));

        // Starts at 1 because lane 0 seeded the minimum; ties keep the earlier lane.
        for (int i = 1; i < lanes.Length; i++) {
            if (!onlyRailway || lanes[i].isRailway) {
                float distance = Vector3.Distance(sourcePosition, lanes[i].linearSpline.InterpolateByDistance(lanes[i].linearSpline.GetProjectionLaneDistance(sourcePosition, 1f)));
                if (distance < nearestDistance) {
                    nearestLane = lanes[i];
                    nearestDistance = distance;
                }
            }
        }

        transformInfo.spline = nearestLane;
        transformInfo.splinePosition = nearestLane.linearSpline.GetProjectionLaneDistance(sourcePosition, 1f);
        transformInfo.roadPosition = transformInfo.splinePosition;
        transformInfo.revertedSplineDirection = false;

        Vector3 tangent = transformInfo.spline.linearSpline.GetTangentByDistance(transformInfo.splinePosition);
        transformInfo.rotation = Quaternion.LookRotation(tangent);
        // Reverted when the tangent and the transform's forward differ by more than 90 degrees.
        transformInfo.revertedSplineDirection = Vector3.Angle(tangent, refTransform.forward) > 90f;
        // roadPosition counts along the travel direction, so a reverted one is measured from the lane's end.
        transformInfo.RoadPositionFromSplinePosition();
        // The final rotation is the bare tangent rotation, without the reverse turn.
        transformInfo.calculatePositionAndRotation();
        UndoRecorder.DirtMe(refTransform);
    }

    /// <summary>
    /// Returns a distance along the spline near sourcePosition. It finds the nearest control point,
    /// then takes the segment toward whichever neighbour is closer. Needs at least two control
    /// points.
    /// </summary>
    public static float GiveMeOnLanePosition(MGLinearSpline linearSpline, Vector3 sourcePosition, bool highPrecision = false)
    {
        int nearestIndex = 0;
        float nearestDistance = 0f;
        nearestDistance = Vector3.Distance(linearSpline.mControlPoints[nearestIndex].position, sourcePosition);
        for (int i = 0; i < linearSpline.mControlPoints.Count; i++)
        {
            float distance = Vector3.Distance(linearSpline.mControlPoints[i].position, sourcePosition);
            if (distance < nearestDistance)
            {
                nearestIndex = i;
                nearestDistance = distance;
            }
        }
        int indexA = 0;
        int indexB = 1;
        // At an end point the segment at that end is used: 0 to 1 at the first, the last two at the last.
        if (nearestIndex == 0)
        {
            indexA = 0;
            indexB = 1;
        }
        else if (nearestIndex == linearSpline.mControlPoints.Count - 1)
        {
            indexA = nearestIndex - 1;
            indexB = nearestIndex;
        }
        else
        {
            // An inner point's segment runs toward the closer neighbour; on a tie the next one is
            // used.
            int previousIndex = nearestIndex - 1;
            int nextIndex = nearestIndex + 1;
            float previousDistance = Vector3.Distance(linearSpline.mControlPoints[previousIndex].position, sourcePosition);
            float nextDistance = Vector3.Distance(linearSpline.mControlPoints[nextIndex].position, sourcePosition);
            if (previousDistance < nextDistance)
            {
                indexA = previousIndex;
                indexB = nearestIndex;
            }
            else
            {
                indexA = nearestIndex;
                indexB = nextIndex;
            }
        }
        if (!highPrecision)
        {
            // The coarse answer is the segment's middle distance. Example: points at 10 and 20
            // give 15.
            return (linearSpline.mControlPoints[indexA].distance + linearSpline.mControlPoints[indexB].distance) / 2f;
        }
        Vector3 position = linearSpline.mControlPoints[indexA].position;
        Vector3 position2 = linearSpline.mControlPoints[indexB].position;
        Vector3 to = sourcePosition - position;
        Vector3 direction = (position2 - position).normalized;
        float segmentLength = Vector3.Distance(position, position2);
        // The offset of sourcePosition along the segment, clamped to the segment's end distances
        // below.
        float projection = Vector3.Dot(direction, to);
        if (projection <= 0f)
        {
            return linearSpline.mControlPoints[indexA].distance;
        }
        if (projection >= segmentLength)
        {
            return linearSpline.mControlPoints[indexB].distance;
        }
        Vector3 projectedPoint = position + direction * projection;
        float distanceFromA = Vector3.Distance(position, projectedPoint);
        // distanceFromA equals projection here. Example: segment length 4, projection 1, and end
        // distances 10 and 20 give 12.5.
        return Mathf.Lerp(linearSpline.mControlPoints[indexA].distance, linearSpline.mControlPoints[indexB].distance, distanceFromA / segmentLength);
    }

    /// <summary>
    /// Perpendicular distance from point to the infinite line through origin; direction must be
    /// unit length. Example: origin at zero, direction (1,0,0) and point (3,4,0) give 4.
    /// </summary>
    public static float GetDistPointToLine(Vector3 origin, Vector3 direction, Vector3 point)
    {
        Vector3 lhs = origin - point;
        return (lhs - Vector3.Dot(lhs, direction) * direction).magnitude;
    }

    public static void GiveMeNearestLaneAndPoint(Vector3 sourcePosition, Quaternion sourceRotation, TransformInfo recoveredInfo, bool railwayOnly = true)
    {
        // Road and railway lanes are both MGAiLanes, so road lanes are left out here when
        // railwayOnly is set.
        MGAiLane[] lanes = System.Array.FindAll(GameObject.FindObjectsOfType<MGAiLane>(), lane => !railwayOnly || lane.isRailway);
        if (lanes == null || lanes.Length == 0)
        {
            return;
        }
        MGAiLane nearestLane = lanes[0];
        // The coarse midpoint estimate is used to rank all lanes cheaply; only the winner is
        // refined below.
        float nearestSplinePosition = GiveMeOnLanePosition(nearestLane.linearSpline, sourcePosition);
        Vector3 nearestPoint = nearestLane.linearSpline.InterpolateByDistance(nearestSplinePosition);
        float nearestDistance = Vector3.Distance(nearestPoint, sourcePosition);
        for (int i = 1; i < lanes.Length; i++)
        {
            MGAiLane lane = lanes[i];
            float splinePosition = GiveMeOnLanePosition(lane.linearSpline, sourcePosition);
            Vector3 point = lane.linearSpline.InterpolateByDistance(splinePosition);
            float distance = Vector3.Distance(point, sourcePosition);
            if (distance < nearestDistance)
            {
                nearestLane = lane;
                nearestSplinePosition = splinePosition;
                nearestPoint = point;
                nearestDistance = distance;
            }
        }
        // Precise projection on the chosen lane only, so another lane's precise distance could be
        // smaller.
        nearestSplinePosition = GiveMeOnLanePosition(nearestLane.linearSpline, sourcePosition, true);
        nearestPoint = nearestLane.linearSpline.InterpolateByDistance(nearestSplinePosition);
        nearestDistance = Vector3.Distance(nearestPoint, sourcePosition);
        recoveredInfo.spline = nearestLane;
        recoveredInfo.splinePosition = nearestSplinePosition;
        recoveredInfo.roadPosition = nearestSplinePosition;
        recoveredInfo.position = nearestPoint;
        Vector3 tangent = nearestLane.linearSpline.GetTangentByDistance(nearestSplinePosition);
        recoveredInfo.rotation = Quaternion.LookRotation(tangent);
        // Reverted when the source's forward faces more than 90 degrees away from the lane
        // tangent.
        recoveredInfo.revertedSplineDirection = Vector3.Angle(tangent, sourceRotation * Vector3.forward) > 90f;
        // roadPosition counts along the travel direction, so a reverted one is measured from the lane's end.
        recoveredInfo.RoadPositionFromSplinePosition();
        // Overwrites position with the raised spline point, and rotation with the bare tangent
        // rotation.
        recoveredInfo.calculatePositionAndRotation();
    }
}

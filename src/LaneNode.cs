/*
 * Expands lanes into a scored graph toward a target position. Each LaneNode wraps one MGAiLane
 * with a score. GenerateEdges turns a node into children for the lanes it connects to, for the
 * other lanes of a one-way roadway, and for the opposite lane of a two-lane two-way roadway. Nodes
 * and edges come from static pools: GetLaneNode and GetEdge take a free object or allocate one and
 * record it as used, and FreeAllNodesAndEdges returns every used object at once. Children copy the
 * parent's target, lane-change settings and revert flag.
 */
using UnityEngine;
using System.Collections.Generic;
using static MGAlgorithm;

public class LaneNode : GraphNode<MGAiLane>
{
    private Vector3 mEndPosition;
    public bool canChangeLane = true;
    public static Vector3 mStartPosition;
    /// <summary>
    /// Entry point on this lane as a tf from 0 to 1, read only when score is 0 to measure the first
    /// lane from there; forward and U-turn children get 0, lane-change children get 1.
    /// </summary>
    public float enterLength;
    public bool canRevert;
    public int laneChangeLimit = 2;
    /// <summary>
    /// Sum of lane-index jumps so far, e.g. moving from lane 0 to lane 2 adds 2; with
    /// useLaneChangeLimit set and the default limit of 2, such a node offers no further sideways
    /// moves.
    /// </summary>
    public int laneChanges;
    public bool useLaneChangeLimit;

    /// <summary>
    /// Calls PrepareQueues so the static pools exist even when a node is built directly; a node
    /// built this way is not recorded in usedNodes.
    /// </summary>
    public LaneNode(float score, MGAiLane lane, UnityEngine.Vector3 endPos) : base(score, lane)
    {
        mEndPosition = endPos;
        PrepareQueues();
    }

    public void SetLaneNode(float score, MGAiLane lane, UnityEngine.Vector3 endPos)
    {
        mEndPosition = endPos;
        this.score = score;
        this.data = lane;
    }

    //Użyłem też pooli dla nodes i edges

    public bool dynamicEdges;

    public static void PrepareQueues()
    {
        if (freeNodes == null)
        {
            freeNodes = new Queue<LaneNode>(1000);
        }
        if (usedNodes == null)
        {
            usedNodes = new Queue<LaneNode>(1000);
        }
        if (freeEdges == null)
        {
            freeEdges = new Queue<GraphEdge<MGAiLane>>(1000);
        }
        if (usedEdges == null)
        {
            usedEdges = new Queue<GraphEdge<MGAiLane>>(1000);
        }
    }

    /// <summary>
    /// A reused node keeps every field other than position, score and lane from its last use, so
    /// callers must set the lane-change, entry and revert fields themselves, as GenerateEdges does.
    /// </summary>
    public static LaneNode GetLaneNode(float score, MGAiLane lane, UnityEngine.Vector3 endPos)
    {
        LaneNode next = null;
        PrepareQueues();

        if (freeNodes.Count > 0)
        {
            next = freeNodes.Dequeue();
        }

        if (next == null)
        {
            next = new LaneNode(score, lane, endPos);
        }

        else
        {
            next.mEndPosition = endPos;
            next.score = score;
            next.data = lane;
        }

        usedNodes.Enqueue(next);

        return next;
    }

    public static Queue<LaneNode> freeNodes;
    public static Queue<LaneNode> usedNodes;
    public static Queue<GraphEdge<MGAiLane>> usedEdges;
    public static Queue<GraphEdge<MGAiLane>> freeEdges;

    /// <summary>
    /// Objects are moved, not reset, so their old values stay until they are handed out again.
    /// </summary>
    public static void FreeAllNodesAndEdges()
    {
        while (usedNodes.Count > 0)
        {
            freeNodes.Enqueue(usedNodes.Dequeue());
        }

        while (usedEdges.Count > 0)
        {
            freeEdges.Enqueue(usedEdges.Dequeue());
        }
    }

    /// <summary>
    /// Unlike GetLaneNode it does not call PrepareQueues, so the pools must already exist; a reused
    /// edge keeps its old length and nodes until the caller overwrites them.
    /// </summary>
    public static GraphEdge<MGAiLane> GetEdge()
    {
        GraphEdge<MGAiLane> newEdge = null;

        if (freeEdges.Count > 0)
        {
            newEdge = freeEdges.Dequeue();
        }

        if (newEdge == null)
        {
            newEdge = new GraphEdge<MGAiLane>();
        }

        usedEdges.Enqueue(newEdge);

        return newEdge;
    }

    public override void GenerateEdges()
    {
        // Cleared first so a second expansion of the same node replaces its edges instead of
        // adding to them.
        outgoingEdges.Clear();

        for (int i = 0; i < data.navigationConnections.Count; i++)
        {
            GraphEdge<MGAiLane> edge = GetEdge();

            MGAiLane lane = data.navigationConnections[i];

            if (lane == null)
            {
                continue;
            }

            if (!lane.isNavigationEnabled)
            {
                continue;
            }

            edge.length = data.linearSpline.Length;
            edge.startNode = this;

            float distToTarget = Vector3.Distance(lane.End, mEndPosition) + lane.navigationCostOffset;
            // A node with a nonzero score counts the whole lane; a node with score 0 counts only
            // the stretch from the control point nearest its enterLength tf to the point
            // data.GetConnectedEnd gives for the next lane, both snapped to control points.
            float travelled = this.score != 0 ? edge.length : data.linearSpline.DistBetweenPoints(data.linearSpline.ClosestPointByTF(enterLength), data.GetConnectedEnd(lane));

            // Example: travelled 50, score 0, distToTarget 200 and a next lane 80 long give 50 + 0
            // + 140 + 80 = 270; this.score already holds the parent's own terms, so they add up
            // along the path.
            float newScore = travelled + this.score + 0.7f * distToTarget + lane.linearSpline.Length;

            LaneNode laneNode = GetLaneNode(newScore, lane, mEndPosition);
            laneNode.distFromTarget = distToTarget;
            laneNode.canChangeLane = canChangeLane;
            laneNode.useLaneChangeLimit = useLaneChangeLimit;
            laneNode.laneChangeLimit = laneChangeLimit;
            laneNode.laneChanges = laneChanges;
            laneNode.enterLength = 0;
            laneNode.canRevert = canRevert;

            edge.endNode = laneNode;
            outgoingEdges.Add(edge);
        }

        if (canChangeLane)
        {
            if (!useLaneChangeLimit || laneChanges < laneChangeLimit)
            {
                // Sideways moves are offered only between lanes of a one-way roadway and only
                // while the change limit, if used, is not yet reached.
                if (data.parentRoadway != null && data.parentRoadway.bidirectional == false)
                {
                    for (int i = 0; i < data.parentRoadway.lanes.Count; i++)
                    {
                        MGAiLane lane = data.parentRoadway.lanes[i];

                        if (lane == null || lane == data)
                        {
                            continue;
                        }

                        if (!lane.isNavigationEnabled)
                        {
                            continue;
                        }

                        GraphEdge<MGAiLane> edge = GetEdge();

                        // A lane change adds no cost: the edge length is 0 and the child keeps
                        // this node's score.
                        edge.length = 0;
                        edge.startNode = this;

                        float distToTarget = Vector3.Distance(lane.End, mEndPosition) + lane.navigationCostOffset;
                        LaneNode laneNode = GetLaneNode(this.score, lane, mEndPosition);
                        laneNode.distFromTarget = distToTarget;
                        laneNode.enterLength = 1;
                        laneNode.canChangeLane = canChangeLane;
                        laneNode.useLaneChangeLimit = useLaneChangeLimit;
                        laneNode.laneChangeLimit = laneChangeLimit;
                        laneNode.laneChanges = laneChanges + Mathf.Abs(lane.laneIndex - data.laneIndex);
                        laneNode.canRevert = canRevert;

                        edge.endNode = laneNode;
                        outgoingEdges.Add(edge);
                    }
                }
            }
        }

        //zawracanie
        if (data.navigationConnections.Count == 0
            && canRevert
            && data.parentRoadway != null
            && data.parentRoadway.bidirectional
            && data.parentRoadway.laneCount == 2
            )
        {
            // A U-turn needs a lane with no onward connections, canRevert, and a two-way roadway
            // of exactly two lanes; lane index 0 picks lanes[1], any other index picks lanes[0].
            List<MGAiLane> lanes = data.parentRoadway.lanes;
            int otherIndex = data.laneIndex == 0 ? 1 : 0;

            MGAiLane lane = lanes[otherIndex];

            if (lane != null && lane.isNavigationEnabled)
            {
                GraphEdge<MGAiLane> edge = GetEdge();

                edge.length = data.linearSpline.Length;
                edge.startNode = this;

                float distToTarget = Vector3.Distance(lane.End, mEndPosition) + lane.navigationCostOffset;
                float travelled = this.score != 0 ? edge.length : data.linearSpline.DistBetweenPoints(data.linearSpline.ClosestPointByTF(enterLength), data.GetConnectedEnd(lane));

                float newScore = travelled + this.score + 0.7f * distToTarget + lane.linearSpline.Length;

                LaneNode laneNode = GetLaneNode(newScore, lane, mEndPosition);
                laneNode.distFromTarget = distToTarget;
                laneNode.enterLength = 0;
                laneNode.canChangeLane = canChangeLane;
                laneNode.useLaneChangeLimit = useLaneChangeLimit;
                laneNode.laneChangeLimit = laneChangeLimit;
                // The U-turn is not checked against the limit but still counts toward it, e.g.
                // going from lane 1 to lane 0 adds 1.
                laneNode.laneChanges = laneChanges + Mathf.Abs(lane.laneIndex - data.laneIndex
                    );
                laneNode.canRevert = canRevert;

                edge.endNode = laneNode;
                outgoingEdges.Add(edge);
            }
        }
    }

    /// <summary>
    /// True for the same lane or for any two lanes sharing a non-null parentRoadway, so every lane
    /// of one roadway counts as one node; other and its data must not be null.
    /// </summary>
    public override bool IsEqual(GraphNode<MGAiLane> other)
    {
        return other.data.Equals(this.data)
            || (other.data.parentRoadway != null && other.data.parentRoadway == this.data.parentRoadway);
    }
}

using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MGAlgorithm
{
	/// <summary>
	/// When true, every search returns all lane nodes and edges to the pool first, so nodes from an
	/// earlier path must not be kept.
	/// </summary>
	public static bool freeAllNodesAndEdges = true;
	
	/// <summary>
	/// A-Star pathfinding algorithm, which will generate shortest path from start node to end node
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="outputPathList"></param>
	/// <param name="start"></param>
	/// <param name="end"></param>
	/// <param name="maxIterations"></param>
	/// <param name="returnBestPath">Does the algorithm try to reach the path or go treemerge style to try to get near possible closest path.</param>
	public static void GetShortestPath<T> (List<GraphEdge<T>> outputPathList, GraphNode<T> start, GraphNode<T> end, int maxIterations, bool returnBestPath = true, List<GraphEdge<T>> edgeCacheList = null, List<GraphNode<T>> dataCacheList = null) where T : class
	{
		// generate efficient data structures only if compute isn't cached
		List<GraphEdge<T>> edgeList;
		if (edgeCacheList == null)
		{
			edgeList = new List<GraphEdge<T>>();
		}
		else
		{
			edgeList = edgeCacheList;
			edgeList.Clear();
		}
		
		List<GraphNode<T>> dataList;
		if (dataCacheList == null)
		{
			dataList = new List<GraphNode<T>>();
		}
		else
		{
			dataList = dataCacheList;
			dataList.Clear();
		}
		
		if (outputPathList.Count > 0)
		{
			outputPathList.Clear();
		}
		
		// remove old iterations
		if (visitedNodesData == null)
		{
			visitedNodesData = new HashSet<MGAiLane>();
		}
		else
		{
			visitedNodesData.Clear();
		}
		
		int iterationCount = 0;
		GraphNode<T> node = start;
		
		// we return nodes back to the node pool here so that they can be re-used
		if (freeAllNodesAndEdges)
		{
			LaneNode.FreeAllNodesAndEdges();
		}
		
		// recursion, which stops when either end is reached, or max iterations is reached
		while (!node.IsEqual(end) && iterationCount < maxIterations)
		{
			if (returnBestPath)
			{
				dataList.Add(node);
			}
			else
			{
				visitedNodesData.Add(node.data as MGAiLane);
			}
			// add edges for current node
			node.GenerateEdges();
			
			for (int i = 0; i < node.outgoingEdges.Count; ++i)
			{
				GraphEdge<T> edge = node.outgoingEdges[i];
				
				int nodeIndex = -1;
				if (returnBestPath)
				{
					// Linear scan of visited nodes, so each step costs O(visited).
					for (int j = 0; j < dataList.Count; ++j)
					{
						if (dataList[j].data == edge.endNode.data)
						{
							nodeIndex = j;
							break;
						}
					}
				}
				else
				{
					if (visitedNodesData.Contains(edge.endNode.data as MGAiLane))
					{
						// Any non-negative value just marks the node as visited; the index itself
						// is not used.
						nodeIndex = 1;
					}
				}
				
				if (nodeIndex < 0)
				{
					edgeList.Add(edge);
				}
			}
			
			// we reached the end node, but we might have to backtrack to find true score
			if (edgeList.Count == 0)
			{
				if (returnBestPath)
				{
					float minScore = float.MaxValue;
					GraphNode<T> bestNode = null;
					for (int i = 0; i < dataList.Count; ++i)
					{
						GraphNode<T> dataNode = dataList[i];
						if (dataNode.distFromTarget < minScore)
						{
							minScore = dataNode.distFromTarget;
							bestNode = dataNode;
						}
					}
					// When returnBestPath is set, dataList holds at least start here, so bestNode
					// is set unless every distFromTarget is MaxValue.
					bestNode.GetPathRecursively(outputPathList);
				}
				return;
			}
			
			GraphEdge<T> bestEdge = edgeList[0];
			node = bestEdge.endNode;
			for (int i = 1; i < edgeList.Count; ++i)
			{
				if (edgeList[i].endNode.score < node.score)
				{
					bestEdge = edgeList[i];
					node = bestEdge.endNode;
				}
			}
			node.pathEdge = bestEdge;
			
			// Drops every frontier edge to the chosen node so it cannot be picked again by another
			// route.
			for (int i = edgeList.Count - 1; i > -1; --i)
			{
				if (edgeList[i].endNode.data == bestEdge.endNode.data)
				{
					edgeList.RemoveAt(i);
				}
			}
			
			iterationCount++;
		}
		if (node.IsEqual(end))
		{
			node.GetPathRecursively(outputPathList);
		}
	}
	
	/// <summary>
	/// Merges objects that are near each other and compute custom clusters for all kind of generic tasks
	/// </summary>
	public static List<Cluster<T>> TreeMergeClustering<T> (List<DatasetItem<T>> objects,
	                                                       float maxDistToMerge,
	                                                       int maxMergeIterations = 100
	                                                       )
	{
		// generate the clusters
		List<Cluster<T>> clusteredObjects = new List<Cluster<T>>();
		for (int i = 0; i < objects.Count; ++i)
		{
			DatasetItem<T> head = objects[i];
			bool foundCluster = false;
			for (int j = 0; j < clusteredObjects.Count; ++j)
			{
				Cluster<T> cluster = clusteredObjects[j];
				float clusterDist = cluster.DistanceFromCluster(head.Position);
				if (clusterDist < maxDistToMerge)
				{
					cluster.AddObject(head);
					foundCluster = true;
					break;
				}
			}
			
			if (!foundCluster)
			{
				Cluster<T> newCluster = new Cluster<T>();
				newCluster.AddObject(head);
				clusteredObjects.Add(newCluster);
			}
		}
		
		// recursively merge the clusters together until it reaches a specific iteration count or there are no more new clusters being created in an iteration
		int changes = 1000;
		for (int i = 0; changes > 0 && i < maxMergeIterations; ++i)
		{
			changes = 0;
			for (int j = 0; j < clusteredObjects.Count - 1; ++j)
			{
				Cluster<T> clusterA = clusteredObjects[j];
				for (int j1 = j + 1; j1 < clusteredObjects.Count; ++j1)
				{
					Cluster<T> clusterB = clusteredObjects[j1];
					float clusterDist = clusterA.DistanceFromCluster(clusterB);
					if (clusterDist < maxDistToMerge)
					{
						// j1 is removed first because it is above j, so index j stays valid.
						clusteredObjects.RemoveAt(j1);
						clusteredObjects.RemoveAt(j);
						clusteredObjects.Insert(j, Cluster<T>.MergeClusters(clusterA, clusterB));
						clusterA = clusteredObjects[j];
						changes++;
						// Rechecks the cluster that slid into j1 against the merged cluster.
						j1--;
					}
				}
			}
		}
		return clusteredObjects;
	}

	/// <summary>
	/// The same as TreeMergeClustering, but this time uses DBSCAN algorithm (works quite fast) to cluster items.
	/// </summary>
	/// <returns>
	/// The clusters.
	/// </returns>
	/// <param name='allPoints'>
	/// All points.
	/// </param>
	/// <param name='epsilon'>
	/// Epsilon.
	/// </param>
	/// <param name='minPts'>
	/// Minimum pts.
	/// </param>
	/// <typeparam name='T'>
	/// The 1st type parameter.
	/// </typeparam>
	public static HashSet<DatasetItem<T>[]> DBScanClustering<T>(DatasetItem<T>[] allPoints, float epsilon, int minPts)
	{
		DbscanPoint<T>[] allClusterPoints = allPoints.Select(x => new DbscanPoint<T>(x)).ToArray ();

		var clusterId = 0;
		
		for (var i = 0; i < allClusterPoints.Length; i++)
		{
			var currentPoint = allClusterPoints[i];
			if (currentPoint.IsVisited)
				continue;
			
			currentPoint.IsVisited = true;
			DbscanPoint<T>[] neighborPts = null;
			RegionQuery<T> (allClusterPoints, currentPoint.ClusterPoint, epsilon, out neighborPts);

			if (neighborPts.Length < minPts)
			{
				currentPoint.ClusterId = (int)ClusterIds.NOISE;
			}
			else
			{
				clusterId++;
				ExpandCluster<T>(allClusterPoints, currentPoint, neighborPts, clusterId, epsilon, minPts);
			}
		}
		
		// Noise (-1) and unclassified (0) points are dropped; each remaining cluster id becomes
		// one array.
		return new HashSet<DatasetItem<T>[]>(allClusterPoints.Where(x => x.ClusterId > 0).GroupBy(x => x.ClusterId)
		                                     .Select(x => x.Select(y => y.ClusterPoint).ToArray()));
	}

	/// <summary>
	/// Look in order to understand the algorithm https://en.wikipedia.org/wiki/DBSCAN
	/// </summary>
	/// <param name="allPoints">All points.</param>
	/// <param name="p">P.</param>
	/// <param name="neighborPts">Neighbor pts.</param>
	/// <param name="c">C.</param>
	/// <param name="epsilon">Epsilon.</param>
	/// <param name="minPts">Minimum pts.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	private static void ExpandCluster<T>(DbscanPoint<T>[] allPoints, DbscanPoint<T> p, DbscanPoint<T>[] neighborPts, int c, float epsilon, int minPts)
	{
		p.ClusterId = c;
		for (var i = 0; i < neighborPts.Length; i++)
		{
			var neighbor = neighborPts[i];
			if (!neighbor.IsVisited)
			{
				neighbor.IsVisited = true;
				DbscanPoint<T>[] newNeighborPts = null;
				RegionQuery<T> (allPoints, neighbor.ClusterPoint, epsilon, out newNeighborPts);
				if (newNeighborPts.Length >= minPts)
				{
					// Union keeps existing order and appends new points, so the loop also visits
					// them as it grows.
					neighborPts = neighborPts.Union(newNeighborPts).ToArray();
				}
			}
			
			// Unclassified (0) and noise (-1) points reached here join the cluster as border points.
			if (neighbor.ClusterId <= 0)
			{
				neighbor.ClusterId = c;
			}
		}
	}
	
	private static void RegionQuery<T>(DbscanPoint<T>[] allPoints, DatasetItem<T> p, float epsilon, out DbscanPoint<T>[] neighborPts)
	{
		// The result includes p itself, so minPts counts the point.
		neighborPts = allPoints.Where (x => p.Distance (x.ClusterPoint) <= epsilon).ToArray();
	}

	/// <summary>
	/// A node connection for our a-star algorithm
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class GraphEdge<T>
	{
		public GraphNode<T> startNode;
		public GraphNode<T> endNode;

		public float length;
	}
	
	public abstract class GraphNode<T>
	{
		public List<GraphEdge<T>> outgoingEdges = new List<GraphEdge<T>>();

		public float score;
		public float distFromTarget;

		public T data;
		public GraphEdge<T> pathEdge;
		
		public GraphNode (float score, T data)
		{
			this.score = score;
			this.data = data;
		}

		public virtual bool IsEqual (GraphNode<T> other)
		{
			return other.data.Equals(data);
		}

		public void GetPathRecursively (List<GraphEdge<T>> result)
		{
			GraphNode<T> node = this;
			while (node.pathEdge != null)
			{
				result.Add(node.pathEdge);
				node = node.pathEdge.startNode;
			}

			// A path with no edges becomes one self-edge of length 100, so callers always get at
			// least one edge.
			if (result.Count == 0)
			{
				GraphEdge<T> newEdge = new GraphEdge<T>();
				newEdge.startNode = this;
				newEdge.endNode = this;
				newEdge.length = 100f;
				result.Add(newEdge);
			}
		}

		public abstract void GenerateEdges ();
	}

	private static HashSet<MGAiLane> visitedNodesData;

	public class DatasetItem<T>
	{
		public Vector3 Position;
		public float CylinderRadius;
		public T Object;
		public Transform Transform;
		
		public DatasetItem (Vector3 vec, T obj, Transform t, float radius = 0)
		{
			Position = vec;
			Object = obj;
			Transform = t;
			CylinderRadius = radius;
		}

		public float Distance(DatasetItem<T> other)
		{
			// Distance is measured on the XZ plane between cylinder surfaces; two items 5 apart
			// with radii 1 and 2 give 2, and overlapping cylinders give negative values.
			return Vector2.Distance (this.Position.xz(), other.Position.xz()) - this.CylinderRadius - other.CylinderRadius;
		}
	}
	
	public class Cluster<T>
	{
		List<DatasetItem<T>> mClusteredObjects = new List<DatasetItem<T>>();
		Vector3 mClusterSize;
		Vector3 mCenter;
		bool mParamsComputed = false;

		public Cluster ()
		{
 
		}

		public Cluster (List<DatasetItem<T>> objects)
		{
			mClusteredObjects.AddRange (objects.ToArray());
		}
		
		public Vector3 Size
		{
			get
			{ 
				// Size and Center are cached; AddObject and RemoveObject invalidate the cache.
				if (mParamsComputed)
				{
					return mClusterSize;
				}
				ComputeParams();
				return mClusterSize;
			}
		}

		public Vector3 Center
		{
			get
			{ 
				if (mParamsComputed)
				{
					return mCenter;
				}
				ComputeParams();
				return mCenter;
			}
		}	
		
		public Int32 Count
		{
			get
			{
				return mClusteredObjects.Count;
			}
		}
		
		public List<DatasetItem<T>> ObjectsInCluster
		{
			get
			{
				return mClusteredObjects;
			}
		}
		
		private void ComputeParams()
		{
			mClusterSize = Vector3.zero;
			mCenter = Vector3.zero;
			// An empty cluster reports zero size and centre.
			if (mClusteredObjects.Count == 0)
			{
				mParamsComputed = true;
				return;
			}
			
			Vector3 minVec = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 maxVec = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < mClusteredObjects.Count; ++i)
			{
				Vector3 position = mClusteredObjects[i].Position;
				mCenter += position;
				if (position.x < minVec.x)
				{
					minVec.x = position.x;
				}
				if (position.y< minVec.y)
				{
					minVec.y = position.y;
				}
				if (position.z < minVec.z)
				{
					minVec.z = position.z;
				}
				if (position.x > maxVec.x)
				{
					maxVec.x = position.x;
				}
				if (position.y > maxVec.y)
				{
					maxVec.y = position.y;
				}
				if (position.z > maxVec.z)
				{
					maxVec.z = position.z;
				}
			}
			mCenter /= mClusteredObjects.Count;
			mClusterSize = maxVec - minVec;
			
			mParamsComputed = true;
		}
		
		public void AddObject (DatasetItem<T> obj)
		{
			mClusteredObjects.Add(obj);
			mParamsComputed = false;
		}
		
		public void RemoveObject (DatasetItem<T> obj)
		{
			mClusteredObjects.Remove(obj);
			mParamsComputed = false;
		}
		
		public float DistanceFromCluster(Vector3 pos)
		{
			// An empty cluster returns float.MaxValue and so never
			// merges.
			float minDist = float.MaxValue;
			for (int i = 0; i < mClusteredObjects.Count; ++i)
			{
				float dist = Vector3.Distance(mClusteredObjects[i].Position, pos);
				if (dist < minDist)
				{
					minDist = dist;
				}
			}
			return minDist;
		}
		
		public float DistanceFromCluster(Cluster<T> other)
		{
			float minDist = float.MaxValue;
			for (int i = 0; i < mClusteredObjects.Count; ++i)
			{
				for (int j = 0; j < other.mClusteredObjects.Count; ++j)
				{
					float dist = Vector3.Distance(mClusteredObjects[i].Position, other.mClusteredObjects[j].Position);
					if (dist < minDist)
					{
						minDist = dist;
					}
				}
			}
			return minDist;
		}
		
		public float DistanceFromCenter(Vector3 pos)
		{
			return (Center - pos).magnitude;
		}

		public static Cluster<T> MergeClusters(Cluster<T> c1, Cluster<T> c2)
		{
			List<DatasetItem<T>> newData = new List<DatasetItem<T>>();
			newData.AddRange(c1.mClusteredObjects);
			newData.AddRange(c2.mClusteredObjects);
			// Builds a new cluster; neither input is modified.
			return new Cluster<T>(newData);
		}
	}

	/// <summary>
	/// A pair of data with associated float, that can be used to query e.g. path node and its distance from target
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DataScorePair<T> where T : class
	{
		public T data;
		public float score;
		
		public DataScorePair (T data, float score)
		{
			this.data = data;
			this.score = score;
		}

		public bool HasData (T data)
		{
			return data.Equals(this.data);
		}
	}

	public enum ClusterIds
	{
		UNCLASSIFIED = 0,
		NOISE = -1
	}
	
	/// <summary>
	/// A datapoint that has extra values to help with the detection in the DBSCAN algorithm
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DbscanPoint<T>
	{
		public bool IsVisited;
		public DatasetItem<T> ClusterPoint;
		public Int32 ClusterId;
		
		public DbscanPoint (DatasetItem<T> x)
		{
			ClusterPoint = x;
			IsVisited = false;
			ClusterId = (int)ClusterIds.UNCLASSIFIED;
		}
	}
}

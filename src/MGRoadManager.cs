/*
 * Keeps one road manager in the scene and lists its roads, crossroads and AI data. GetInstance
 * finds the manager object by name or builds it with Roads and Crossroads child folders;
 * GetCrossRoads reads crossroads from that folder's children; Awake turns the stored indexes of
 * lanes and railway switch connections into references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System;

public class MGRoadManager : MonoBehaviour
{
    /// <summary>
    /// Cached instance; Unity's null check also treats a destroyed manager as null, so GetInstance
    /// searches again.
    /// </summary>
    private static MGRoadManager _instance = null;

    [InsideColor("debugColor", 25, true)]
    public MGRoadSettings presetSettings;
    public GameObject limitSign;
    public GameObject defaultRoad;
    public Material defaultTerrainMaterial;

    private Transform roadsFolder;
    private Transform crossroadsFolder;
    private MGCrossRoad[] cacheCrossRoads;
    public Transform aiRoadsFolder;
    public Transform aiCrossroadFolder;

    public List<MGRoad> roads = new List<MGRoad>();
    public bool showSideObjects = true;
    public bool roadUpdateActive = true;

    public Material minimapMat;

    public PhysicMaterial roadMaterial;
    public PhysicMaterial grassMaterial;

    public List<MGAiLane> allAvailableLanes;
    public List<RailwaySwitchConnection> allRailwaySwitchConnections;
    public List<RailwaySwitch> allRailwaySwitch;

    public Vector3 bakeLaneOffset = Vector3.zero;
    public Transform debugStart;
    public bool importMissingPreviews = true;

    public List<MGCrossRoad> crossRoads = new List<MGCrossRoad>();

    private int crossRoadCount = -1;

    public bool generateColliders = true;

    void Awake()
    {
        IndexesToReferences();
    }

    public static MGRoadManager GetInstance()
    {
        if (_instance == null)
        {
            // The lookup is by object name and finds only active objects, so a manager named
            // otherwise or inactive is missed and a second manager object is created.
            GameObject go = GameObject.Find("MGRoadManager");
            if (go != null)
            {
                _instance = go.GetComponent<MGRoadManager>();
            }
            else
            {
                go = new GameObject("MGRoadManager");
                _instance = go.AddComponent<MGRoadManager>();

                _instance.roadsFolder = new GameObject("Roads").transform;
                _instance.crossroadsFolder = new GameObject("Crossroads").transform;

                _instance.roadsFolder.parent = go.transform;
                _instance.crossroadsFolder.parent = go.transform;
            }
        }

        return _instance;
    }

    public MGCrossRoad[] GetCrossRoads()
    {
        // The folder is found or created on first use, since this private field is not serialized
        // and is null for a manager loaded with the scene.
        if (crossroadsFolder == null)
        {
            var folder = transform.Find("Crossroads");
            if (folder != null)
            {
                crossroadsFolder = folder;
            }
            else
            {
                crossroadsFolder = new GameObject("Crossroads").transform;
                crossroadsFolder.parent = this.gameObject.transform;
            }
        }
        crossRoadCount = 0;
        var found = 0;
        // The cache is sized to the child count and filled in child order; the first child without
        // MGCrossRoad logs an error and makes the call return an empty array, leaving
        // crossRoadCount 0 and the cache partly filled. With three children whose second lacks the
        // component, one entry is cached and nothing is returned.
        cacheCrossRoads = new MGCrossRoad[crossroadsFolder.childCount];

        for (int i = 0; i < crossroadsFolder.childCount; i++)
        {
            var crossRoad = crossroadsFolder.GetChild(i).gameObject.GetComponent<MGCrossRoad>();
            if (crossRoad != null)
            {
                cacheCrossRoads[i] = crossRoad;
                found++;
            }
            else
            {
                Debug.LogError("No MGCrossRoad component on crossroad", crossroadsFolder.GetChild(i).gameObject);
                return new MGCrossRoad[] { };
            }
        }

        crossRoadCount = found;
        return cacheCrossRoads;
    }

    private List<Scene> LoadMergeScenes()
    {
        var result = new List<Scene>();

        string[] files = Directory.GetFiles(@"Assets/Scenes/Merge/");

        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].EndsWith(".unity") == true)
            {

            }
        }

        return result;
    }

    /// <summary>
    /// Linear search by roadHash, stopping at the first match.
    /// </summary>
    static bool DoesListContainHash(List<MGRoad> roads, int hash)
    {
        for (int i = 0; i < roads.Count; i++)
        {
            if (roads[i].roadHash == hash)
                return true;
        }
        return false;
    }

    public bool HasHash(int roadHash)
    {
        return DoesListContainHash(roads, roadHash);
    }

    /// <summary>
    /// Both AI getters return an empty array when their folder is unset; GetComponentsInChildren
    /// also includes the folder's own component and skips inactive objects.
    /// </summary>
    public MGAiCrossing[] GetAiCrossroads()
    {
        if (aiCrossroadFolder != null)
        {
            return aiCrossroadFolder.GetComponentsInChildren<MGAiCrossing>();
        }
        return new MGAiCrossing[] { };
    }

    public MGAiRoad[] GetAiRoads()
    {
        if (aiRoadsFolder != null)
        {
            return aiRoadsFolder.GetComponentsInChildren<MGAiRoad>();
        }

        return new MGAiRoad[] { };
    }

    /// <summary>
    /// Both lists must be non-null; null lane entries are skipped.
    /// </summary>
    public void IndexesToReferences()
    {
        for (int i = 0; i < allAvailableLanes.Count; i++)
        {
            if (allAvailableLanes[i] != null)
                allAvailableLanes[i].IndexesToReferences();
        }

        for (int i = 0; i < allRailwaySwitchConnections.Count; i++)
        {
            allRailwaySwitchConnections[i].IndexesToReferences();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of inactive AI cars the spawn zones take cars from and give them back to.
/// </summary>
public class MGAIPoolManager : MonoBehaviour
{
    private static MGAIPoolManager _instance;

    /// <summary>
    /// Car prefabs (with MGAiCar); copies of each are made at start.
    /// </summary>
    public List<GameObject> carPrefabs;
    public int copiesOfEachPrefab = 5;

    public Queue<GameObject> queue = new Queue<GameObject>();

    /// <summary>
    /// Null when there is no pool in the scene.
    /// </summary>
    public static MGAIPoolManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<MGAIPoolManager>();
        }
        return _instance;
    }

    void Awake()
    {
        _instance = this;
        // Copies are queued prefab after prefab, so consecutive spawns get different models.
        for (int i = 0; i < copiesOfEachPrefab; i++)
        {
            foreach (GameObject prefab in carPrefabs)
            {
                GameObject go = Instantiate(prefab, transform);
                go.SetActive(false);
                queue.Enqueue(go);
            }
        }
    }

    public GameObject GetItem()
    {
        return queue.Dequeue();
    }

    public void SetItem(GameObject go)
    {
        queue.Enqueue(go);
    }
}

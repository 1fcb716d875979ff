/*
 * Scene-wide registry of SemaforTrigger objects and source of the display prefab, also run in edit
 * mode. The first enabled instance becomes the static Instance. Awake and Start build the shared
 * light table and drop destroyed triggers from the list. Add and Remove keep the list free of
 * duplicates, and GatherAllSemaforTriggers rebuilds it from every trigger in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SemaforManager : MonoBehaviour
{
    private static SemaforManager _instance;

    public static SemaforManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // If no instance has registered yet, the manager found in the scene is made the
                // instance by calling its OnEnable directly. With none in the scene,
                // FindObjectOfType returns null and this call throws.
                FindObjectOfType<SemaforManager>().OnEnable();
            }
            return _instance;
        }
    }
    public SemaforDisplay[] displayPrefabs;
    public Color[] gizmoColors = new Color[] { Color.green, Color.yellow, new Color(1f, 0.5f, 0f), Color.red, Color.black };
    public List<SemaforTrigger> allTriggs = new List<SemaforTrigger>();

    public SemaforDisplay getDisplayPrefab()
    {
        // Always returns the first prefab, so the array needs at least one entry.
        return displayPrefabs[0];
    }
    private void Awake()
    {
        SemaforDisplay.SemaforCompleteLights.Initialise();
        removeNulls();
    }
    void Start()
    {
        SemaforDisplay.SemaforCompleteLights.Initialise();
        removeNulls();
    }
    private void OnEnable()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }
    void removeNulls()
    {
        // Unity's == null is also true for destroyed objects, so this drops triggers deleted since
        // the list was filled. The i-- re-checks the index that the next entry shifted into.
        for (int i = 0; i < allTriggs.Count; i++)
        {
            if (allTriggs[i] == null)
            {
                allTriggs.RemoveAt(i);
                i--;
            }
        }
    }
    public static void Add(SemaforTrigger tempTrigg)
    {
        UndoRecorder.Record(Instance);
        // The Contains check keeps each trigger in the list at most once.
        if (!Instance.allTriggs.Contains(tempTrigg))
        {
            Instance.allTriggs.Add(tempTrigg);
        }
        UndoRecorder.DirtMe(Instance);
    }
    public static void Remove(SemaforTrigger tempTrigg)
    {
        if (Instance.allTriggs.Contains(tempTrigg))
        {
            Instance.allTriggs.Remove(tempTrigg);
        }
    }
    public void GatherAllSemaforTriggers()
    {
        UndoRecorder.Record(this);
        // Replaces the whole list, so triggers registered earlier but no longer in the scene are
        // dropped.
        allTriggs = new List<SemaforTrigger>( FindObjectsOfType<SemaforTrigger>());
        UndoRecorder.DirtMe(this);

    }

}

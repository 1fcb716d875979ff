/*
 * Pools arrow objects for the tutorial markers. GetArrow reactivates a queued arrow, or
 * instantiates a new one under this object when the queue is empty. ReturnArrow deactivates an
 * arrow and queues it for reuse.
 */
using Jalnovio;
using System.Collections.Generic;
using UnityEngine;

public class TutorialMarkerManager : Singleton<TutorialMarkerManager>
{
    public GameObject arrowPrefab;
    public List<TutorialMarker> markers = new List<TutorialMarker>();

    public Queue<GameObject> arrows = new Queue<GameObject>();

    public GameObject GetArrow()
    {
        if(arrows.Count > 0){
            GameObject arrow = arrows.Dequeue();
            arrow.SetActive(true);
            return arrow;
        }

        GameObject newArrow = GameObject.Instantiate(arrowPrefab, transform);
        return newArrow;
    }

    public void ReturnArrow(GameObject returnArrow)
    {
        if(returnArrow != null){
            returnArrow.SetActive(false);
            // Nothing checks for duplicates, so returning the same arrow twice queues it twice.
            arrows.Enqueue(returnArrow);
        }
    }
}

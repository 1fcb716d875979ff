/*
 * Attaches a signal position to a SemaforTrigger and can place a SemaforDisplay on the ground
 * beneath it. CheckParentChanged registers the position with its parent's trigger when it has a
 * parent. Otherwise it uses its stored trigger, or the first trigger in the manager's list that
 * accepts it. spawnDispalyer instantiates the manager's display prefab, drops it onto a surface
 * found by a downward raycast and parents it to this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SemPosition : MonoBehaviour
{
    public enum RailwayClass
    {
        auto,
        classI,
        classII,
        classIII
    }
    public enum ModelVersion
    {
        StandingSingle,
        StandingDouble,
        HangingSingle
    }
    public RailwayClass railwayClass = RailwayClass.auto;
    public ModelVersion modelVersion = ModelVersion.StandingSingle;
    public bool revertedDirection = false;
    public SemaforTrigger trigger = null;
    public SemaforDisplay display = null;

    public void CheckParentChanged()
    {
        if (transform.parent != null)
        {
            // The parent is expected to carry a SemaforTrigger component.
            SemaforTrigger tempTrigg = transform.parent.GetComponent<SemaforTrigger>();
            tempTrigg.CheckRevertedDirectionAndAdd(this);
        }
        else
        {
            if (trigger == null)
            {
                List<SemaforTrigger> allTriggers = SemaforManager.Instance.allTriggs;
                foreach (SemaforTrigger tempTrigg in allTriggers)
                {
                    // Stops at the first trigger whose TryAdd accepts this position, so the order
                    // of allTriggs decides which trigger gets it.
                    if (tempTrigg.TryAdd(this))
                        return;
                }
            }
            if (trigger != null)
            {
                trigger.CheckRevertedDirectionAndAdd(this);
            }
        }

    }

    public SemaforDisplay spawnDispalyer()
    {
        display = (SemaforDisplay)Instantiate(SemaforManager.Instance.getDisplayPrefab());
        Vector3 displayerPosition = transform.position;
        // The ray starts 10 units above the position and is cast for 100 units, so it can hit
        // anything from 10 units above to 90 units below.
        Ray ray = new Ray(displayerPosition + Vector3.up * 10, Vector3.down);
        Debug.DrawRay(ray.origin, ray.direction * 100, Color.magenta, 10f);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100))
        {
            float distance = Vector3.Distance(displayerPosition, hit.point);
            // Distance is measured from the position, not the ray origin. A hit 3 units below
            // snaps the display to the hit point, while a hit 15 units below leaves it at the
            // position and only logs.
            if (distance < 10)
            {
                displayerPosition = hit.point;
            }
            else
            {
                Debug.Log("promien semafora trafil, ale daleko: " + distance);
            }
        }
        else
        {
            Debug.Log("promien semafora nie trafil.");
        }

        // Unparenting first lets position, scale and rotation be set in world terms. SetParent
        // then keeps that world pose when attaching under this transform.
        display.transform.SetParent(null);
        display.transform.position = displayerPosition;
        display.transform.localScale = Vector3.one;
        display.transform.localRotation = transform.rotation;

        display.transform.SetParent(transform);
        return display;
    }

    /// <summary>
    /// Toggles the renderer's visibility every half second, hiding it on the first pass, until the
    /// coroutine is stopped.
    /// </summary>
    IEnumerator PulsateCoroutine(Renderer ren)
    {
        bool on = true;
        while (true)
        {
            if (on)
            {
                on = false;
            }
            else
            {
                on = true;
            }
            ren.enabled = on;
            yield return new WaitForSeconds(.5f);
        }
    }
}

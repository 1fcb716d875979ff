/*
 * Tracks active pointers over a map area and turns them into camera calls. One pointer pans the
 * map by its frame delta, and two or more zoom by how far the pointers spread or close. After
 * release, the last pan keeps gliding and slows to a stop. Pointer-down and drag events record
 * each pointer's latest data by id, pointer-up removes it, and Update reads the list once per
 * frame.
 */
using Jalnovio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MapPinchRect : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{

    /// <summary>
    /// Holds the latest event data per pointer id, with at most one entry per id; it is rebuilt
    /// empty on each enable.
    /// </summary>
    public List<PointerEventData> data = new List<PointerEventData>();

    public void OnDrag(PointerEventData eventData)
    {
        UpdatePointerData(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        UpdatePointerData(eventData);
    }

    void OnEnable()
    {
        data = new List<PointerEventData>();
    }

    void UpdatePointerData(PointerEventData eventData)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].pointerId == eventData.pointerId)
            {
                data[i] = eventData;
                return;
            }
        }
        data.Add(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].pointerId == eventData.pointerId)
            {
                data.RemoveAt(i);
                return;
            }
        }
    }

    private Vector2 prevousMovement = Vector3.zero;
    public Vector2 floatDrag = new Vector2(100f, 100f);

    void Update()
    {
        // When no touches are reported the list is emptied, so the glide branch below takes over.
        if (Input.touchCount == 0)
        {
            data.Clear();
        }

        if (data.Count > 0)
        {
            if (data.Count == 1)
            {
                prevousMovement = data[0].delta;
                GameEvents.Instance.MoveMapCamera(data[0].delta);
            }
            else
            {
                // The pinch measure is the mean offset of all pointers from the first one, now and
                // one frame earlier (position minus delta). For fingers at (0,0) and (100,0) that
                // were at (0,0) and (80,0), the offsets are (50,0) and (40,0), so pinchAmount is
                // 1600 - 2500 = -900. Spreading gives a negative value and closing gives a
                // positive one.
                Vector2 avaragePosition = Vector2.zero;
                Vector2 avarageDifference = Vector2.zero;

                for (int i = 0; i < data.Count; i++)
                {
                    avaragePosition += data[i].position;
                    avarageDifference += (data[i].position - data[i].delta);
                }

                avaragePosition /= data.Count;
                avarageDifference /= data.Count;

                float pinchAmount = 0;

                avaragePosition -= data[0].position;
                avarageDifference -= (data[0].position - data[0].delta);

                pinchAmount = avarageDifference.sqrMagnitude - avaragePosition.sqrMagnitude;

                GameEvents.Instance.ZoomMapCamera(pinchAmount);
            }
        }
        else
        {
            // Gliding shrinks x toward zero by floatDrag.x per second and scales y by the same
            // ratio. For example, x 10 with a rate of 100 and dt 0.02 becomes 8, a factor of 0.8.
            // A sign flip stops the glide at zero. A purely vertical glide (x 0, which would give
            // 0/0) shrinks y by floatDrag.y instead.
            if (prevousMovement.sqrMagnitude > 0.1f)
            {
                bool vertical = prevousMovement.x == 0;
                float x1 = vertical ? prevousMovement.y : prevousMovement.x;
                float k = Mathf.Sign(x1);
                float x2 = x1 - k * Mathf.Abs(vertical ? floatDrag.y : floatDrag.x) * Time.unscaledDeltaTime;
                // Mathf.Sign returns 1 for zero, so a negative x that lands exactly on zero also
                // counts as a flip and is set to 0.
                if (k != Mathf.Sign(x2))
                {
                    x2 = 0;
                }
                x2 = x2 / x1;
                prevousMovement *= x2;
                GameEvents.Instance.MoveMapCamera(prevousMovement);
            }
            else
            {
                prevousMovement = Vector2.zero;
            }
        }

    }
}

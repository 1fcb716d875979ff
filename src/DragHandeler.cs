/*
 * Lets a UI element be dragged with the pointer and snaps it back to its start unless something
 * reparented it during the drag; the element needs a CanvasGroup and a ScrollRect above it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragHandeler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	/// <summary>
	/// Static, so drop targets can read which element is in flight; null when no drag is under way.
	/// </summary>
	public static GameObject itemBeingDragged;
	Vector3 startPosition;
	Transform startParent;
	
	public void OnBeginDrag(PointerEventData eventData) {
		itemBeingDragged = gameObject;
		startPosition = transform.position;
		startParent = transform.parent;
		// Turns off raycast blocking so the pointer hits whatever lies under the dragged item.
		GetComponent<CanvasGroup>().blocksRaycasts = false;
		GetComponentInParent<ScrollRect>().transform.SetAsLastSibling();
	}
	
	public void OnDrag(PointerEventData eventData) {
		transform.position = eventData.position;
	}
	
	public void OnEndDrag(PointerEventData eventData) {
		itemBeingDragged = null;
		GetComponent<CanvasGroup>().blocksRaycasts = true;
		// A changed parent means a drop target took the item, so it keeps its new place.
		if(transform.parent == startParent) { //SO WE DIDNT CHANGED PARENT
			transform.position = startPosition;
		}
	}
}

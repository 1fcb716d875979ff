/*
 * Drop target for garage vehicle items; item looks for the first DragHandeler on this object or
 * its children and returns its GameObject, or null if there is none.
 */
using UnityEngine;
using Jalnovio;
using UnityEngine.EventSystems;

public class LocosWagonsSlot : MonoBehaviour, IDropHandler {

    public GameObject item {
        get {
            if (GetComponentsInChildren<DragHandeler>().Length > 0) {
                return GetComponentsInChildren<DragHandeler>()[0].gameObject;
            }
            return null;
        }
       }

    public void OnDrop(PointerEventData eventData) {
        string modelName = DragHandeler.itemBeingDragged.GetComponent<GarageVehicleItem>().railVehicleSO.modelName;
    } 
}

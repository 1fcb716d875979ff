using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drop target at one end of the consist in UISquadGarage; begin marks the front end.
/// </summary>
public class GarageSlot : MonoBehaviour, IDropHandler
{
    public bool begin;

    /// <summary>
    /// Couples the vehicle being dragged (the garage's draggedItem) at this end.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        UISquadGarage squadGarage = GetComponentInParent<UISquadGarage>();
        squadGarage.GarageSlotDrop(squadGarage.draggedItem.playerVehicle, begin);
    }
}

using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Consist-editor entry for one owned vehicle (UISquadGarage; UIWorkshopVehicleItem is the
/// workshop's copy). In edit mode it can be dragged onto a GarageSlot or out of the consist.
/// </summary>
public class GarageVehicleItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    public Text vehicleNameUI;
    public Text countValueUI;
    public GameObject countValueBg;
    public Text cargoNameUI;
    public Text lockCounterValueUI;
    public RectTransform cargoContainer;
    public RectTransform fixRefuelContainer;

    public RectTransform lockUI;

    public RailVehicleObject railVehicleSO;
    public PlayerRailVehicle playerVehicle;

    public UISquadGarage squadGarage;

    public Image icon;

    public void Build()
    {
        railVehicleSO = playerVehicle.railVehicleSO;
        vehicleNameUI.text = railVehicleSO.modelName;
        icon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", railVehicleSO.iconName);

        if (playerVehicle.IsFreightWagon() && ((PlayerWagon)playerVehicle).lockedAfterFreightMission)
        {
            lockUI.gameObject.SetActive(true);
            LockItem(true);
            // Plus one because the coroutine counts down before showing.
            StartCoroutine(wagonLockCounterCoroutine(((PlayerWagon)playerVehicle).unlockTime - GameController.Instance.currentProfile.profileData.realtimeSeconds + 1));
        }

        if (!squadGarage.editMode)
        {
            // Outside edit mode the drag handler is removed, so the item cannot be dragged.
            Destroy(gameObject.GetComponent<DragHandeler>());
        }

        if (playerVehicle.IsFreightWagon() && !((PlayerWagon)playerVehicle).IsEmpty())
        {
            cargoNameUI.text = ((PlayerWagon)playerVehicle).currentProduct.productName;
            cargoContainer.gameObject.SetActive(true);
        }
        else
        {
            cargoContainer.gameObject.SetActive(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!squadGarage.editMode)
        {
            return;
        }
        squadGarage.SelectItem(this);
        countValueUI.text = string.Empty;
        ShowFixRefuelIcon(false);
        // Reparenting under onTopHandler draws the dragged item above every container.
        this.gameObject.transform.parent = squadGarage.onTopHandler.transform;
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!squadGarage.editMode)
        {
            return;
        }
        squadGarage.SelectItem(null);
        // A drop above 200 px of screen height disconnects the vehicle. The item is destroyed
        // either way and the containers are rebuilt.
        if (eventData.position.y > 200f)
        {
            squadGarage.DisconectVehicleItem(this);
        }

        Destroy(this.gameObject);

        squadGarage.RefreshLocosContainer();
        squadGarage.RefreshWagonsContainer();
        squadGarage.RefreshSquadContainer();
    }

    public void ShowFixRefuelIcon(bool show)
    {
        fixRefuelContainer.gameObject.SetActive(show);
    }

    public void FixRefuelClick()
    {
        squadGarage.FixRefuel(playerVehicle);
    }

    /// <summary>
    /// Counts down once per realtime second, then hides the lock and cargo and unlocks the item.
    /// </summary>
    IEnumerator wagonLockCounterCoroutine(int lockSeconds)
    {
        while (lockSeconds > 0)
        {
            lockSeconds--;
            lockCounterValueUI.text = TimeUtils.FormatTime(lockSeconds);
            yield return new WaitForSecondsRealtime(1f);
        }

        lockUI.gameObject.SetActive(false);
        cargoContainer.gameObject.SetActive(false);
        LockItem(false);
    }

    /// <summary>
    /// Requires a CanvasGroup on this object; a locked item can be neither clicked nor dragged.
    /// </summary>
    void LockItem(bool doLock)
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.blocksRaycasts = !doLock;
        cg.interactable = !doLock;
    }
}

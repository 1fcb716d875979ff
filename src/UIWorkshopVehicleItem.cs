/*
 * One vehicle card in the workshop consist editor. Build fills in the name, icon and cargo, and
 * removes dragging outside edit mode. For a freight wagon locked after a mission, it blocks
 * interaction and counts down to the unlock time. In edit mode, dragging lifts the card onto
 * squadGarage's top layer. Ending the drag may disconnect the vehicle, then destroys the card and
 * asks squadGarage to rebuild its three containers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalnovio;
using UnityEngine.EventSystems;

public class UIWorkshopVehicleItem : MonoBehaviour {

    public Text                     vehicleNameUI;
    public Text                     countValueUI;
    public GameObject               countValueBg;
    public Text                     cargoNameUI;
    public Text                     lockCounterValueUI;
    public RectTransform            cargoContainer;
    public RectTransform            fixRefuelContainer;

    public RectTransform            lockUI;

    public RailVehicleObject        railVehicleSO;
    public PlayerRailVehicle        playerVehicle;


    public UIWorkshop               squadGarage;

    public Image                    icon;

    public void Build() {
        railVehicleSO = playerVehicle.railVehicleSO;
        vehicleNameUI.text = railVehicleSO.modelName;
        icon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", railVehicleSO.iconName);

        if (playerVehicle.IsFreightWagon() && ((PlayerWagon)playerVehicle).lockedAfterFreightMission) {
            lockUI.gameObject.SetActive(true);
            LockItem(true);
            // The +1 is taken up by the countdown's pre-decrement: unlockTime 100 with 90 seconds
            // played gives 11, shown as 10 down to 0 over about 11 real seconds.
            StartCoroutine(wagonLockCounterCoroutine(((PlayerWagon)playerVehicle).unlockTime - GameController.Instance.currentProfile.profileData.realtimeSeconds + 1));
        }

        // Without its DragHandeler the card cannot be dragged while the garage is not in edit
        // mode.
        if (!squadGarage.editMode) {
            Destroy(gameObject.GetComponent<DragHandeler>());
        }

        if (playerVehicle.IsFreightWagon() && !((PlayerWagon)playerVehicle).IsEmpty()) {
            cargoNameUI.text = ((PlayerWagon)playerVehicle).currentProduct.productName;
            cargoContainer.gameObject.SetActive(true);
        } else {
            cargoContainer.gameObject.SetActive(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!squadGarage.editMode) {
            return;
        }
        squadGarage.SelectItem(this);
        countValueUI.text = string.Empty;
        ShowFixRefuelIcon(false);
        this.gameObject.transform.parent = squadGarage.onTopHandler.transform;
    }

    public void OnDrag(PointerEventData eventData) {
    }

    public void OnDrop(PointerEventData eventData) {
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (!squadGarage.editMode) {
            return;
        }        
        squadGarage.SelectItem(null);
        // A release more than 200 pixels above the screen bottom disconnects the vehicle. Any
        // release in edit mode destroys this card, and the refreshes that follow rebuild the
        // lists.
        if (eventData.position.y > 200f) {
            squadGarage.DisconectVehicleItem(this);
        }

        Destroy(this.gameObject);

        squadGarage.RefreshLocosContainer();
        squadGarage.RefreshWagonsContainer();
        squadGarage.RefreshSquadContainer();
        System.GC.Collect();
    }

    public void ShowFixRefuelIcon(bool show) {
        fixRefuelContainer.gameObject.SetActive(show);
    }

    public void FixRefuelClick() {
        squadGarage.FixRefuel(playerVehicle);
    }

    IEnumerator wagonLockCounterCoroutine(int lockSeconds) {
        while (lockSeconds > 0) {
            lockSeconds--;
            lockCounterValueUI.text = TimeUtils.FormatTime(lockSeconds);
            yield return new WaitForSecondsRealtime(1f);
        }

        lockUI.gameObject.SetActive(false);
        cargoContainer.gameObject.SetActive(false);
        LockItem(false);
    }

    /// <summary>
    /// Needs a CanvasGroup on this object; locking stops the card from receiving clicks and drags.
    /// </summary>
    void LockItem(bool doLock) {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.blocksRaycasts = !doLock;
        cg.interactable = !doLock;
    }
}

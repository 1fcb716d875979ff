/*
 * Shows fuel gauges for the player's locomotives and offers a paid emergency refuel when fuel runs
 * out. Each player-train spawn rebuilds one gauge per fuelled locomotive, and the gauge panel can
 * only be toggled while there are at least two of them. A fuel-end event opens the modal window,
 * guarded by a flag and a 5-second coroutine so the prompt is not stacked. The coroutine
 * re-prompts while every locomotive is still empty. While the modal is open, time is paused, but
 * only when PanelsManager has last reported a hidden panel. A successful coin purchase refuels
 * every profile locomotive and autosaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Linq;
using UnityEngine.EventSystems;
using Jalnovio;

public class FuelEndUI : MonoBehaviour, IPointerDownHandler {

    /// <summary>
    /// The cancel button
    /// </summary>
    public RectTransform cancelButton, refuelButton, fuelIndicatorPrefab, mainCanvas;
    public Inapp emergencyRefuelTrain;
    private PlayerDieselLoco mainLoco;

    /// <summary>
    /// pause the game when message shows
    /// </summary>
    private bool modifyTime;

    /// <summary>
    /// The On/Off button.
    /// </summary>
    public Button OnOffPanelBtn;

    /// <summary>
    /// Stores the panel state
    /// </summary>
    private bool showPanel;

    private bool canShowNotification = true;

    void Start()
    {
        // showPanel starts false, so the gauge panel is hidden until toggled.
        mainCanvas.gameObject.SetActive(showPanel);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        ShowHideFuelPanel();
    }

    public void ShowHideFuelPanel()
    {
        // With one or no fuelled locomotive the click does nothing, so a single gauge is never
        // toggled into view.
        if (GetRealLocoCount() > 1)
        {
            showPanel = !showPanel;
            mainCanvas.gameObject.SetActive(showPanel);
        }
    }

    void OnEnable()
    {
        // Every subscription here is removed in OnDisable, so a disabled object gets no callbacks
        // and is not left registered.
        TrainEvents.OnFuelEnd += TryShowRefuelWindow;
        ModalWindow.OnShow += PauseTime;
        ModalWindow.OnHide += UnpauseTime;
        TrainEvents.OnPlayerTrainSpawn += SpawnTrain;
        PanelsManager.OnShowPanel += UnbindPause;
        PanelsManager.OnHidePanel += BindPause;
    }

    void OnDisable()
    {
        TrainEvents.OnFuelEnd -= TryShowRefuelWindow;
        ModalWindow.OnShow -= PauseTime;
        ModalWindow.OnHide -= UnpauseTime;
        TrainEvents.OnPlayerTrainSpawn -= SpawnTrain;
        PanelsManager.OnShowPanel -= UnbindPause;
        PanelsManager.OnHidePanel -= BindPause;
    }

    private void SpawnTrain(TrainSquad squad)
    {
        // Old gauges are removed before new ones are built, so a respawn does not duplicate them.
        // Destroy takes effect at the end of the frame, so the old items are still children while
        // the new ones are added.
        ResetLocosFuel();
        GetLocosFuel();
        // A single-locomotive train always hides the panel, whatever its previous state.
        if (GetRealLocoCount() <= 1)
        {
            showPanel = false;
        }
        mainCanvas.gameObject.SetActive(showPanel);
    }

    private int GetRealLocoCount()
    {
        // Counts only locomotives whose noFuel is false, so a squad of 3 locomotives with one
        // flagged noFuel gives 2.
        int locoCount = 0;
        for (int i = 0; i < GameController.Instance.CurrentTrainSquad.onlyLocomotives.Count; i++)
        {
            if (!GameController.Instance.CurrentTrainSquad.onlyLocomotives[i].noFuel)
                locoCount++;
        }
        return locoCount;

    }

    private void GetLocosFuel()
    {
        // Width counts every fuelled locomotive, e.g. 3 of them with spacing 10 and gauge width
        // 100 give 330.
        mainCanvas.SetWidth(GetRealLocoCount() *
            (mainCanvas.GetComponent<HorizontalLayoutGroup>().spacing + fuelIndicatorPrefab.GetComponent<RectTransform>().rect.width));

        for (int i = 0; i < GameController.Instance.CurrentTrainSquad.onlyLocomotives.Count; i++)
        {
            if (!GameController.Instance.CurrentTrainSquad.onlyLocomotives[i].noFuel)
            {
                RectTransform newFuel = Instantiate(fuelIndicatorPrefab);
                newFuel.transform.parent = mainCanvas.transform;
                // Binds each gauge to its locomotive's TrainFuel component. Locomotives flagged
                // noFuel get no gauge, matching the width computed above.
                newFuel.GetComponent<TrainFuelItem>().train = GameController.Instance.CurrentTrainSquad.onlyLocomotives[i].GetComponent<TrainFuel>();
            }
        }
    }

    private void ResetLocosFuel()
    {
        TrainFuelItem[] trainFuelItems = mainCanvas.GetComponentsInChildren<TrainFuelItem>();
        if (trainFuelItems.Length > 0)
        {
            for (int i = 0; i < trainFuelItems.Length; i++)
            {
                Destroy(trainFuelItems[i].gameObject);
            }
        }
    }

    private void PauseTime()
    {
        // modifyTime starts false and only becomes true after PanelsManager raises OnHidePanel, so
        // modals opened before that never pause the game.
        if (modifyTime)
        {
            Time.timeScale = 0;
        }
    }

    private void UnpauseTime()
    {
        if (modifyTime)
        {
            Time.timeScale = 1;
        }
    }

    private void UnbindPause()
    {
        // While a PanelsManager panel is showing, modal windows leave Time.timeScale untouched.
        modifyTime = false;
    }

    private void BindPause()
    {
        modifyTime = true;
    }

    private int GetRefuelPrice()
    {
        int price = 0;
        // A missing squad or locomotive list gives a price of 0. Null locomotives, and those
        // without a PlayerDieselLoco, add nothing to the sum.
        if (GameController.Instance.CurrentTrainSquad != null && GameController.Instance.CurrentTrainSquad.onlyLocomotives != null)
        {
            foreach (TrainLocomotivePseudoPhysic loco in GameController.Instance.CurrentTrainSquad.onlyLocomotives)
            {
                if (loco != null && loco.GetPlayerDieselLoco != null)
                {
                    price += loco.GetPlayerDieselLoco.GetRefuelPrice(emergencyRefuelTrain);
                }
            }
        }
        return price;
    }

    private int GetRefuelQuantity()
    {
        int quantity = 0;
        if (GameController.Instance.CurrentTrainSquad != null && GameController.Instance.CurrentTrainSquad.onlyLocomotives != null)
        {
            foreach (TrainLocomotivePseudoPhysic loco in GameController.Instance.CurrentTrainSquad.onlyLocomotives)
            {
                if (loco != null && loco.GetPlayerDieselLoco != null)
                {
                    quantity += loco.GetPlayerDieselLoco.GetRefuelQuantity();
                }
            }
        }
        return quantity;
    }

    private bool StillLackOfFuel()
    {
        // Returns false as soon as one locomotive has fuel above zero. An empty or missing squad
        // counts as still lacking fuel.
        if (GameController.Instance.CurrentTrainSquad != null && GameController.Instance.CurrentTrainSquad.onlyLocomotives != null)
        {
            foreach (TrainLocomotivePseudoPhysic loco in GameController.Instance.CurrentTrainSquad.onlyLocomotives)
            {
                if (loco != null && loco.GetPlayerDieselLoco != null
                    && loco.GetPlayerDieselLoco.GetCurrentFuelAmount() > 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void TryShowRefuelWindow()
    {
        if (canShowNotification)
        {
            // The flag is cleared before the window opens, so further fuel-end events are ignored
            // until the coroutine or a purchase sets it again.
            canShowNotification = false;
            ShowRefuelWindow();
        }
    }

    private void ShowRefuelWindow()
    {
        // WaitForSeconds runs on scaled time, so while the modal has set timeScale to 0 the
        // 5-second countdown does not advance.
        StartCoroutine(ResetNotification());
        ModalWindow modal = ModalWindow.Instance;
        modal.Initialize();
        modal.SetDescription("No fuel");
        UnityEvent refuelAction = new UnityEvent();
        refuelAction.AddListener(() =>
        {
            RefuelTrain();
        });
        modal.AddButton(cancelButton, "cancel");
        modal.AddButton(refuelButton, "refuel", refuelAction, "refuelBtn");
        // The button must be looked up by the same "refuelBtn" id given in AddButton. The price
        // shown is the sum over all locomotives at the moment the window opens.
        modal.GetButtonById("refuelBtn").GetComponent<ModalWindowButtonWithPrice>().price.text = GetRefuelPrice().ToString();
        modal.Show();
    }

    private IEnumerator ResetNotification()
    {
        yield return new WaitForSeconds(5.0f);
        canShowNotification = true;
        // After 5 seconds the prompt reappears if no locomotive has regained any fuel.
        if (StillLackOfFuel())
        {
            TryShowRefuelWindow();
        }
    }

    private void RefuelTrain()
    {
        // Coins are passed by reference so the payment system can debit the profile directly. No
        // failure callback is given, and the quantity is the summed refuel amount.
        MGPaymentSystem.GetInstance().InternalPurchaseDebet
            <GameObject>(emergencyRefuelTrain,
                         ref GameController.Instance.currentProfile.profileData.coins,
                         PurchaseSuccessful,
                         null,
                         GetRefuelQuantity());
    }

    private void PurchaseSuccessful(GameObject go)
    {
        // Refuels the profile's vehicles that report IsLoco, not the spawned squad's locomotive
        // objects used for pricing.
        foreach (PlayerDieselLoco item in GameController.Instance.currentProfile.playerSquad.playerRailVehicles.Where(v => v.IsLoco()))
        {
            item.Refuel();
        }
        TrainEvents.Instance.RefuelTrain();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
        // Reopens the notification gate at once, so a later fuel-end can prompt without waiting
        // for the coroutine.
        canShowNotification = true;
    }

    private void PurchaseFailure()
    {
    }
}

/*
 * Shows engine heat and total damage as two fill bars and drives the damage pop-ups. Damage events
 * show a tutorial once and, at full damage, try the quick-fix window; tapping this object and the
 * train stopping at full damage also try it. TryShowQuickFixWindow checks speed. A moving train
 * gets a notice telling the player to stop, and a stopped one gets an emergency repair offer
 * priced over every player vehicle. Each window starts a 30-second cooldown in showNotification
 * that silences non-forced notices. While a modal window is shown, game time is paused unless a
 * PanelsManager panel is open.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class EngineOverheatUI : MonoBehaviour {
	public Image heatImg;
	public Image damgImg;
	public float heatProgress;
	public float damgProgress;
	
	/// <summary>
	/// Taken from this object or added if absent, so the whole overheat UI acts as a button.
	/// </summary>
	private Button quickFixButton = null; // put on overheat ui
	public RectTransform cancelButton;
	public RectTransform fixButton;
	public RectTransform okButton;	
	public Inapp fixEngine;
	public Inapp FixEnginePerPercentEmergency;
	public TutorialData engineDamageTutorial;
	Coroutine ResetNotificationCoroutine;
	/// <summary>
	/// Cleared whenever a window opens and set again by ResetNotification 30 seconds later.
	/// </summary>
	bool showNotification = true;

	/// <summary>
	/// False while a PanelsManager panel is shown, so modal windows then leave Time.timeScale
	/// alone.
	/// </summary>
	bool modifyTime = true;

	void quickFixButtonAddListener() {
		if(quickFixButton == null) {
			quickFixButton = GetComponent<Button> ();
			
			if (quickFixButton == null) {
				quickFixButton = gameObject.AddComponent<Button>();
			}
		}
		
		// OnEnable calls this on every enable; clearing first keeps a single listener instead of
		// one per enable.
		quickFixButton.onClick.RemoveAllListeners ();
		quickFixButton.onClick.AddListener (() => {
			TryShowQuickFixWindow();
		});
	}

	void OnEnable() {
		quickFixButtonAddListener ();
		TrainEvents.OnEngineTemperatureChanged += TempChange;
		TrainEvents.OnEngineTotalDamageChanged += DmgChange;
		TrainEvents.OnLocoStopMoving += trainStopped;
		ModalWindow.OnShow += PauseTime;
		ModalWindow.OnHide += UnpauseTime;
		PanelsManager.OnShowPanel += UnbindPause;
		PanelsManager.OnHidePanel += BindPause;
	}

	void OnDisable() {
		TrainEvents.OnEngineTemperatureChanged -= TempChange;
		TrainEvents.OnEngineTotalDamageChanged -= DmgChange;
		TrainEvents.OnLocoStopMoving -= trainStopped;
		ModalWindow.OnShow -= PauseTime;
		ModalWindow.OnHide -= UnpauseTime;
		PanelsManager.OnShowPanel -= UnbindPause;
		PanelsManager.OnHidePanel -= BindPause;
	}

	void PauseTime() {
		if(modifyTime) {
			Time.timeScale = 0;
		}
	}

	void UnpauseTime() {
		if(modifyTime) {
			Time.timeScale = 1;
		}
	}

	void UnbindPause() {
		modifyTime = false;
	}

	void BindPause() {
		modifyTime = true;
	}

	void TempChange(float value) {
		heatProgress = value;
		heatImg.fillAmount = value;
	}

	void trainStopped() {
		// Exact equality, so only a damage value of exactly 1 triggers the window here.
		if(damgProgress == 1) {
			TryShowQuickFixWindow(true);
		}
	}
	
	void DmgChange(float value) {
		damgProgress = value;
		damgImg.fillAmount = value;
		// The tutorial's Displayed flag limits it to one showing once any damage appears.
		if(!engineDamageTutorial.Displayed && value > 0) {
			TutorialManager.ShowTutorialPopup(engineDamageTutorial);
		}
		if(value >= 1) {
				// Not forced, so while the train moves the stop notice respects the cooldown
				// instead of reappearing on every damage event.
				TryShowQuickFixWindow(false);
		}
	}
	
	void TryShowQuickFixWindow(bool force = true) {
		// With no damage no window opens, whatever the caller asked.
		if(damgProgress <= 0) { return; }
		// A speed above 0.1 in either direction counts as moving.
		if (Mathf.Abs(Singleton<GameController>.Instance.CurrentTrainPP.Speed) > 0.1f) {
			ShowHaveToStopWindow(force);
		} else {
			ShowQuickFixWindow();
		}
	}

	void ShowQuickFixWindow() {
		showNotification = false;
		int quantity = 0;
		int money = 0;
		// Sums price and repair quantity over all player vehicles; two vehicles priced 50 and 70
		// show 120 on the fix button.
		foreach (PlayerRailVehicle playerRailVehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles) {
			money += playerRailVehicle.GetFixEnginePrice (FixEnginePerPercentEmergency);
			quantity += playerRailVehicle.GetFixEnginePercentQuantity();
		}

		showNotification = false;
		// This window ignores the cooldown but still restarts it, holding off non-forced stop
		// notices for 30 seconds.
		StartResetNotificationCoroutine ();
		ModalWindow modalWindow = ModalWindow.Instance;
		modalWindow.Initialize ();
		modalWindow.SetDescription ("Traction motors severely damage");
		UnityEngine.Events.UnityEvent buttonCancel = new UnityEngine.Events.UnityEvent ();
		buttonCancel.AddListener (() => {
			CancelAction ();
		});
		UnityEngine.Events.UnityEvent buttonFix = new UnityEngine.Events.UnityEvent ();
		buttonFix.AddListener (() => {
			// The lambda captures the summed quantity, so the purchase uses the amount computed
			// when the window opened.
			QuickFixDamage (quantity);
		});
		modalWindow.AddButton (cancelButton, "cancel", buttonCancel, "cancelbutton");
		modalWindow.AddButton (fixButton, "fix", buttonFix, "fixbutton");
		modalWindow.GetButtonById("fixbutton").GetComponent<ModalWindowButtonWithPrice>().price.text = money.ToString();
		modalWindow.Show ();
	}

	void ShowHaveToStopWindow(bool force = false) {
		// A forced call, such as a tap, shows the notice even during the cooldown.
		if (!force && !showNotification) { return; }
		showNotification = false;
		int quantity = 0;
		int money = 0;
		foreach (PlayerRailVehicle playerRailVehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles) {
			money += playerRailVehicle.GetFixEnginePrice (FixEnginePerPercentEmergency);
			quantity += playerRailVehicle.GetFixEnginePercentQuantity();
		}

		showNotification = false;
		StartResetNotificationCoroutine ();
		ModalWindow modalWindow = ModalWindow.Instance;
		modalWindow.Initialize ();
		modalWindow.SetDescription ("You have to stop to perform emergency repairs");
		UnityEngine.Events.UnityEvent buttonCancel = new UnityEngine.Events.UnityEvent ();
		buttonCancel.AddListener (() => {
			CancelAction ();
		});
		modalWindow.AddButton (okButton, "OK", buttonCancel, "okbutton");
		modalWindow.Show ();
	}

	void ShowEngineDamagedWindow(bool force = false) {
		if (!force && !showNotification) { return; }
		showNotification = false;
		int quantity = 0;
		int money = 0;
		foreach (PlayerRailVehicle playerRailVehicle in Singleton<GameController>.Instance.currentProfile.playerSquad.playerRailVehicles) {
			money += playerRailVehicle.GetFixEnginePrice (FixEnginePerPercentEmergency);
			quantity += playerRailVehicle.GetFixEnginePercentQuantity();
		}

		showNotification = false;
		StartResetNotificationCoroutine ();
		ModalWindow modalWindow = ModalWindow.Instance;
		modalWindow.Initialize ();
		modalWindow.SetDescription ("Your traction motors are badly damaged.\nYou can either repair them at the nearest station in your Workshop or stop your train and perform emergency repairs on the spot.");
		UnityEngine.Events.UnityEvent buttonCancel = new UnityEngine.Events.UnityEvent ();
		buttonCancel.AddListener (() => {
			CancelAction ();
		});
		modalWindow.AddButton (okButton, "OK", buttonCancel, "okbutton");
		modalWindow.Show ();
	}

	void StartResetNotificationCoroutine() {
		// Restarting the timer makes the 30 seconds count from the latest window, not the first.
		if (ResetNotificationCoroutine != null) {
			StopCoroutine(ResetNotificationCoroutine);
		}
		ResetNotificationCoroutine = StartCoroutine(ResetNotification());
	}

	System.Collections.IEnumerator ResetNotification () {
		yield return new WaitForSeconds (30);
		showNotification = true;
	}

	void FixDamage() {
		MGPaymentSystem.GetInstance().InternalPurchase(fixEngine, ref Singleton<GameController>.Instance.currentProfile.profileData.coins, gameObject);
	}

	void QuickFixDamage (int quantity) {
		// Passes the summed quantity with the emergency repair item and the profile's coin field
		// by reference.
		MGPaymentSystem.GetInstance ().InternalPurchase (FixEnginePerPercentEmergency, ref Singleton<GameController>.Instance.currentProfile.profileData.coins, gameObject, quantity);
	}

	void PurchaseSuccessful() { 
		// Announces the engine fix, then autosaves the profile so the repaired state is stored.
		Singleton<TrainEvents>.Instance.EngineFix();
		Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	void PurchaseFailed() { 
		
	}
	

	void CancelAction() { 
	}
}

/*
 * Shows the pause screen with the state of the player's current work: an active passenger mission
 * takes precedence, then the list of freight missions with the selected one in detail, and
 * otherwise an empty-state container. Opening and resuming both go through OpenPanel, which
 * rebuilds the view with Fill and broadcasts the Pause game state; closing and pausing broadcast
 * NotSet and hide the object. Fill runs again after a freight item is clicked and after a
 * cancellation is confirmed in the modal window, so each change redraws everything from the
 * current profile.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalnovio;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class UIPause: Panel
{
	public RectTransform freightMissionsContainer;
	public RectTransform pasMissionContainer;
	public RectTransform noMissionsContainer;

	[Header("Item Prefabs")]
	public RectTransform PasMissionScheduleHeaderBoxPrefab;
	public RectTransform PasMissionScheduleBoxPrefab;
	public RectTransform contentPasMissionSchedule;

	public RectTransform dropdownContent;
	public RectTransform pauseMissionItemPrefab;

	[Header("Passenger mission fields")]
	public Text pasDistanceProgressPercent;
	public Slider pasDistanceProgressSlider;

	[Header("Freight mission fields")]
	public Text destinationUI;
	public Text cargoUI;
	public Text distanceUI;
	public Text freightDistanceProgressPercent;
	public Slider freightDistanceProgressSlider;
	public Text timeLeftUI;
	public Text freightDropdownLabelUI;

	public RectTransform modalButtonPrefab;
	public RectTransform modalButtonWithPricePrefab;
	public RectTransform modalCancelButtonPrefab;
	public UIDropDownList dropdownList;

	public LayoutElement missionSchedule;
	public RectTransform scrollRectSchedule;

	public override void Open(Dictionary<string, object> panelParams = null)
	{
		base.Open(panelParams);
		OpenPanel();

	}

	public override void Close()
	{
		ClosePanel();
	}

	public override void Pause()
	{
		ClosePanel();
	}

	public override void Resume()
	{
		OpenPanel();
	}

	/// <summary>
	/// Leaves through PanelsManager, which closes this panel and unpauses the game.
	/// </summary>
	public void ResumeGame()
	{
		PanelsManager.Instance.Back();
	}

	public void GoToMenu()
	{
		PanelsManager.Instance.OpenScene("Menu");
	}
		
	/// <summary>
	/// Fill runs before the Pause state is broadcast, so the content is built by the time listeners
	/// react to the state change.
	/// </summary>
	private void OpenPanel()
	{
		gameObject.SetActive(true);
		Profile profile = GameController.Instance.currentProfile;
		if (profile.CurrentMissions.Count == 0)
		{
			TutorialManager.ShowTutorialPopup("TapJobs");
		}
		Fill();
		GameEvents.Instance.GameStateChange(GameController.GameState.Pause);
	}

	private void ClosePanel()
	{
		GameEvents.Instance.GameStateChange(GameController.GameState.NotSet);
		gameObject.SetActive(false);	
	}

	private void Fill()
	{
		Profile profile = GameController.Instance.currentProfile;
		// The dropdown is cleared on every fill so that repeated fills after a click or a cancel
		// do not duplicate the freight items.
		ClearContainer(dropdownContent);
		// The passenger branch is tested first, so while a passenger mission exists the freight
		// list stays hidden even if CurrentMissions is not empty.
		if (profile.currentPasMission != null)
		{
			pasMissionContainer.gameObject.SetActive(true);
			freightMissionsContainer.gameObject.SetActive(false);
			noMissionsContainer.gameObject.SetActive(false);

			PasMission pasMission = profile.currentPasMission;
			float pasMissionDistanceProgress = pasMission.GetDistanceProgress();
			// Negative progress is clamped to 0. The percent text truncates through the int cast,
			// so a progress of 0.567 shows 56.
			if (pasMissionDistanceProgress < 0)
			{
                pasMissionDistanceProgress = 0;
			}
			pasDistanceProgressSlider.normalizedValue = pasMissionDistanceProgress;
			pasDistanceProgressPercent.text = ((int)(pasMissionDistanceProgress * 100)).ToString();

			DisplayPasMissionSchedule(pasMission);
			GameEvents.Instance.SelectMissionPoints(pasMission.GetPasStationObjects(), true);
		}
		else if (profile.CurrentMissions.Count > 0)
		{
			pasMissionContainer.gameObject.SetActive(false);
			freightMissionsContainer.gameObject.SetActive(true);
			noMissionsContainer.gameObject.SetActive(false);

			foreach (MissionSlot item in profile.CurrentMissions)
			{
				var rectTransform = InstantiateItem(pauseMissionItemPrefab, dropdownContent);
				PauseMissionItem pauseMissionItem = rectTransform.GetComponent<PauseMissionItem>();
				pauseMissionItem.freightMission = item;
				pauseMissionItem.panel = this;
				pauseMissionItem.Build();
			}
			// With no selected freight mission the list is already built but the detail fields
			// keep whatever text they showed last.
			MissionSlot selectedFreightMission = GameController.Instance.GetSelectedFreightMission();
			if (selectedFreightMission == null)
			{
				Debug.LogError("selectedFreightMission = null");
				return;
			}
			// The pickup point is added first and the destination second.
			List<IMissionPointObject> freightPoints = new List<IMissionPointObject>();
			freightPoints.Add(selectedFreightMission.missionPoint);
			freightPoints.Add(selectedFreightMission.destination);
			GameEvents.Instance.SelectMissionPoints(freightPoints, false);

			destinationUI.text = selectedFreightMission.GetDestinationStationName();
			cargoUI.text = selectedFreightMission.product.productName;
			freightDropdownLabelUI.text = selectedFreightMission.GetFormattedMissionInfo();

			float freightDistanceProgress = selectedFreightMission.GetDistanceProgress();
			if (freightDistanceProgress < 0)
			{
				freightDistanceProgress = 0;
			}
			freightDistanceProgressPercent.text = ((int)(freightDistanceProgress * 100)).ToString();
			freightDistanceProgressSlider.normalizedValue = freightDistanceProgress;

			// Only the exact setting "miles" converts the distance with UnitsUtils.Km_to_Miles;
			// any other value shows the stored distance as kilometres, rounded to the nearest
			// whole number.
			if (GameSettings.GetInstance().GetUnits() == "miles")
			{
				distanceUI.text = Mathf.RoundToInt(UnitsUtils.Km_to_Miles(selectedFreightMission.distance)).ToString() + " Miles";
			}
			else 
			{
				distanceUI.text = Mathf.RoundToInt(selectedFreightMission.distance) + " km";
			}

			// A TrainEmpty mission shows a dash instead of a countdown.
			if (selectedFreightMission.missionState == MissionSlot.MissionState.TrainEmpty)
			{
				timeLeftUI.text = " - ";
			}
			else
			{
				timeLeftUI.text = TimeUtils.FormatTime(selectedFreightMission.missionTimeLeft);
			}
		}
		else
		{
			pasMissionContainer.gameObject.SetActive(false);
			freightMissionsContainer.gameObject.SetActive(false);
			noMissionsContainer.gameObject.SetActive(true);
			GameEvents.Instance.SelectMissionPoints(null, true);
		}
	}

	/// <summary>
	/// Fill turns the matching container back on, so this hide lasts only until the redraw below.
	/// </summary>
	public void ClickItem(PauseMissionItem item)
	{
		freightMissionsContainer.gameObject.SetActive(false);
		GameEvents.Instance.DisplayFreightMission(item.freightMission);
		Fill();
	}

	/// <summary>
	/// Builds a confirmation modal in which "No" has no action and "Yes" runs the cancel and then
	/// refills. A passenger mission still at its first station gets a plain Yes button. Later
	/// stations, and every freight mission, get the priced button showing the penalty.
	/// </summary>
	public void ClickCancel()
	{
		Profile profile = GameController.Instance.currentProfile;
		if (profile.currentPasMission != null)
		{
			ModalWindow win = ModalWindow.Instance;
			win.Initialize();
			win.SetDescription("Do you really want to cancel this mission?");
			win.AddButton(modalCancelButtonPrefab, "No", null, string.Empty);
			UnityEvent onClick = new UnityEvent();
			onClick.AddListener(delegate
				{
					CancelPasMission();
				});
			if (profile.currentPasMission.IsFirstStation())
			{
				win.AddButton(modalButtonPrefab, "Yes", onClick, "YesButton");
			}
			else
			{
				win.AddButton(modalButtonWithPricePrefab, "Yes", onClick, "YesButton");
				// The Yes button is looked up by its "YesButton" id and cast, so
				// modalButtonWithPricePrefab must carry a ModalWindowButtonWithPrice component.
				ModalWindowButtonWithPrice button = (ModalWindowButtonWithPrice)win.GetButtonById("YesButton");
				button.price.text = profile.currentPasMission.GetPenalty().ToString();
			}
			win.Show();
		}
		else
		{
			MissionSlot freightMission = GameController.Instance.GetSelectedFreightMission();
			if (freightMission == null)
			{
				Debug.LogError(null);
				return;
			}
			ModalWindow win = ModalWindow.Instance;
			win.Initialize();
			win.SetDescription("Do you really want to cancel this mission?");
			UnityEvent onClick = new UnityEvent();
			onClick.AddListener(delegate
				{
					CancelFreightMission();
				});
			win.AddButton(modalCancelButtonPrefab, "No", null, string.Empty);
			win.AddButton(modalButtonWithPricePrefab, "Yes", onClick, "YesButton");
			ModalWindowButtonWithPrice button = (ModalWindowButtonWithPrice)win.GetButtonById("YesButton");
			button.price.text = freightMission.GetPenalty().ToString();
			win.Show();
		}
	}

	private void CancelPasMission()
	{
		GameController.Instance.currentProfile.currentPasMission.CancelMission();
		Fill();
	}

	private void CancelFreightMission()
	{
		// The selected freight mission is read again when Yes is pressed, not when the modal was
		// opened.
		GameController.Instance.GetSelectedFreightMission().CancelMission();
		Fill();
	}

	/// <summary>
	/// Rebuilds the stop list and sizes the views for at most 5 rows plus the header row of 39
	/// each. For example, 3 stops give a scroll height of 4*39=156 and a preferred height of
	/// 156+38+36=230. With 8 stops the count is capped at 5, giving 234 and 308, and the remaining
	/// rows scroll. A null mission leaves the container empty and the sizes unchanged.
	/// </summary>
	public void DisplayPasMissionSchedule(PasMission mission)
	{
		ClearContainer(contentPasMissionSchedule);
		int itemsCount = 0;

		if (mission == null)
		{
			return;
		}

		// This runs before any box is built, so each box's Build sees the mission after
		// SetRelativeDistances.
		mission.SetRelativeDistances();

		InstantiateItem(PasMissionScheduleHeaderBoxPrefab, contentPasMissionSchedule);

		foreach(var missionElement in mission.missionElements)
		{
			var rectTransform = InstantiateItem(PasMissionScheduleBoxPrefab, contentPasMissionSchedule);
			PasMissionScheduleBox pasMissionElement = rectTransform.GetComponent<PasMissionScheduleBox>();
			pasMissionElement.missionElement = missionElement;
			pasMissionElement.Build();
			itemsCount++;
		}

		if (itemsCount > 5)
		{
			itemsCount = 5;
		}

		const int itemHeight = 39;

		scrollRectSchedule.SetHeight(itemsCount * itemHeight + itemHeight);
		missionSchedule.preferredHeight = itemsCount * itemHeight + itemHeight + 38 /* schedule header */ + 36 /* extra height */;
	}

	private void ClearContainer(RectTransform container)
	{
		foreach(Transform item in container.transform)
		{
			Destroy(item.gameObject);
		}
	}

	private RectTransform InstantiateItem(RectTransform item, RectTransform container)
	{
		// SetParent keeps world position by default, so local scale and position are reset
		// afterwards to place the copy at the container's origin at unit scale.
		RectTransform instantiatedItem = Instantiate(item);
		instantiatedItem.SetParent(container);
		instantiatedItem.GetComponent<RectTransform>().localScale = Vector3.one;
		instantiatedItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
		return instantiatedItem;
	}
}

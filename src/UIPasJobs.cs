/*
 * Builds the passenger-job panel. On opening, it asks the passengers manager to create missions,
 * rebuilds one toggle row per mission in the current profile, and then shows the schedule of the
 * profile's current passenger mission. DisplaySchedule stores the mission it shows, and a
 * confirmed pick hands that stored mission to the passengers manager. SelectMissionClick checks
 * the profile's state in a fixed order and opens a modal window that either explains the refusal
 * or asks for confirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jalnovio;

public class UIPasJobs : SimplePanel
{
	public Button rideButton;
	public RectTransform modalButtonPrefab;
	public RectTransform missionsListContainer;
	public ToggleGroup toggleGroup;

	public RectTransform jobScheludeContainer;
	public ToggleGroup scheludeToggleGroup;

	public RectTransform pasMissionItemPrefab;
	public RectTransform pasMissionScheduleHeaderItemPrefab;
	public RectTransform pasMissionScheduleItemPrefab;

	/// <summary>
	/// The mission list and schedule are rebuilt before base.Open runs.
	/// </summary>
	public override void Open(Dictionary<string, object> panelParams = null)
	{
		ShowPanel();
		base.Open(panelParams);
	}

	public override void Resume()
	{
	
	}

	public override void Pause()
	{
		
		HidePanel();
		base.Close();
	}

	public override void Close()
	{
		
		HidePanel();
		base.Close();
	}

	void ShowPanel() {
		DisplayMissions();
	}

	void HidePanel() {		
		gameObject.SetActive(false);
	}


	void DisplayMissions() {
		// Missions are created before the profile's list is read, so the rows below include
		// whatever the manager has just added.
		TrainStationPassengersManager.Instance.CreatePasMissions();
		gameObject.SetActive( true );

		// Clears rows left from an earlier opening. Unity destroys them at the end of the frame,
		// so they still exist while the new rows are added.
		foreach (Transform child in missionsListContainer.transform) {
			GameObject.Destroy(child.gameObject);
		}

		foreach (PasMission mission in Singleton<GameController>.Instance.currentProfile.pasMissions) {
			var item = UnityEngine.Object.Instantiate<RectTransform>(pasMissionItemPrefab);
			item.SetParent(missionsListContainer);
			// SetParent keeps the world position by default, so scale and position are reset to
			// fit the item into the container's own space.
			item.GetComponent<RectTransform>().localScale = Vector3.one;
			item.GetComponent<RectTransform>().localPosition = Vector3.zero;

			var itemView = item.GetComponent<PasJobsSingleMission>();
			itemView.mission = mission;
			// Sharing one toggle group means at most one mission row's toggle is on at a time.
			itemView.toggle.group = toggleGroup;
			itemView.uiPasJobs = this;
			itemView.Build(false);
		}

		DisplaySchedule( Singleton<GameController>.Instance.currentProfile.currentPasMission );
	}

	public void DisplaySchedule(PasMission mission) {
		// The mission is stored before the null check, so passing null also clears the stored
		// mission. SelectMission later uses this value.
		this.mission = mission;
		foreach (Transform child in jobScheludeContainer.transform) {
			GameObject.Destroy(child.gameObject);
		}
		if (mission == null) {
			return;
		}

		// The header goes first, followed by one schedule row per mission element, in list order.
		var headerItem = RectTransform.Instantiate<RectTransform>(pasMissionScheduleHeaderItemPrefab);
		headerItem.SetParent(jobScheludeContainer);
		headerItem.GetComponent<RectTransform>().localScale = Vector3.one;
		headerItem.GetComponent<RectTransform>().localPosition = Vector3.zero;

		foreach (PasMissionElement element in mission.missionElements) {
			var item = RectTransform.Instantiate<RectTransform>(pasMissionScheduleItemPrefab);
			item.SetParent(jobScheludeContainer);
			item.GetComponent<RectTransform>().localScale = Vector3.one;
			item.GetComponent<RectTransform>().localPosition = Vector3.zero;

			var itemView = item.GetComponent<PasMissionScheduleBox>();
			itemView.missionElement = element;
			itemView.Build();
		}
	}

	public void SelectMissionClick() {
		var modal = ModalWindow.Instance;
		modal.Initialize();

		// The checks run in this order. A profile with active freight missions gets the freight
		// message even if the other checks would also fail.
		if (Singleton<GameController>.Instance.currentProfile.CurrentMissions != null && Singleton<GameController>.Instance.currentProfile.CurrentMissions.Count > 0) {
			modal.SetDescription("You can't start a Passenger mission while you have active Freight missions");
			modal.AddButton(this.modalButtonPrefab, "Ok", new UnityEngine.Events.UnityEvent(), "OkButton");
			modal.Show();
		} else if (!Singleton<GameController>.Instance.currentProfile.playerSquad.IsPasSquad()) {
			modal.SetDescription("You need 5 Passenger cars to be able to pick this mission");
			modal.AddButton(this.modalButtonPrefab, "Ok", new UnityEngine.Events.UnityEvent(), "OkButton");
			modal.Show();
		} else if (Singleton<GameController>.Instance.currentProfile.currentPasMission != null) {
			modal.SetDescription("You can perform only one Passenger mission at a time.");
			modal.AddButton(this.modalButtonPrefab, "Ok", new UnityEngine.Events.UnityEvent(), "OkButton");
			modal.Show();
		} else {
			modal.SetDescription("Do you want to pick the selected mission?");

			UnityEngine.Events.UnityEvent onMissionSelected = new UnityEngine.Events.UnityEvent();
				
			// Only the Yes button carries a listener. The No and Ok buttons get empty events and
			// just close the choice.
			onMissionSelected.AddListener(delegate
				{
					SelectMission();
				});

			modal.AddButton(this.modalButtonPrefab, "No", new UnityEngine.Events.UnityEvent(), "NoButton");
			modal.AddButton(this.modalButtonPrefab, "Yes", onMissionSelected, "YesButton");
			modal.Show();
		}
	}

	/// <summary>
	/// Holds the mission last passed to DisplaySchedule, which may be null.
	/// </summary>
	private PasMission mission;
	private void SelectMission() {
		TrainStationPassengersManager.Instance.SelectPasMission(mission, false);
	}

}

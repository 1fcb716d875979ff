/*
 * Shows the summary of a finished passenger mission taken from the "misja" opening parameter:
 * total lateness as formatted time, distance in whole kilometres and the number of mission
 * elements.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIPasMissionCompleted : SimplePanel
{
	public Text LateValueUI;
	public Text DistanceValueUI;
	public Text StationsCountValueUI;

	public override void Open(Dictionary<string, object> panelParams = null)
	{
		base.Open(panelParams);
		ShowPanel(panelParams);
	}

	public override void Resume()
	{
		// Shows the texts filled on Open again; ShowPanel needs the mission parameters.
		gameObject.SetActive(true);
	}

	public override void Pause()
	{
		HidePanel();
	}

	public override void Close()
	{
		HidePanel();
	}
								    
	void ShowPanel(Dictionary<string, object> panelParams = null)
	{
		object missionParam;
		// panelParams must hold a PasMission under "misja". If the key is missing, mission is null
		// and the reads below throw.
		panelParams.TryGetValue("misja", out missionParam);
		PasMission mission = (PasMission)missionParam;

		LateValueUI.text = TimeUtils.FormatTime(mission.GetTotalMissionLate());
		// The distance is divided by 1000 and truncated, so 12750 shows as "12 km".
		DistanceValueUI.text = ((int)(mission.GetTotalMissionDistance() / 1000f)).ToString() + " km";
        StationsCountValueUI.text = mission.missionElements.Count.ToString();
	}

	void HidePanel()
	{
		gameObject.SetActive(false);
	}

}

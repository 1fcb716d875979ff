/*
 * Job board panel with two lists: every slot offered by each mission point in the game controller,
 * and the missions already held by the current profile. Each call to DisplayMissions or
 * DisplayCurrentMissions destroys the old rows of its list and instantiates one missionItemPrefab
 * row per mission. Each row gets its mission, this panel as a back reference, and its list's own
 * toggle group, so at most one row per list is toggled on. Pause hides the panel and also runs the
 * base Close.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using Jalnovio;

public class UIJobs : SimplePanel, IMapDisplay
{

    public static event SelectCityAction OnSelectCity;
    public delegate void SelectCityAction(CityObject city);

    public override void Open(Dictionary<string, object> panelParams = null)
    {
        // Both lists are built before base Open runs.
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
    }

    public Button rideButton;

    public Text currentTime;

    [Header("Missions list")]
    public Text missionsHeader;
    public RectTransform missionsListContainer;
    public RectTransform currentMissionsListContainer;
    public RectTransform missionItemPrefab;
    public ToggleGroup toggleGroup;
    public ToggleGroup currentMissionstoggleGroup;

    [Header("Map")]
    private MissionSlot currentMission;
    private int currentCityIndex = 0;

    private void FindNearestCity()
    {
    }

    private void ShowPanel()
    {
        DisplayMissions();
        DisplayCurrentMissions();
    }

    List<MissionSlot> slots = new List<MissionSlot>();
    List<MissionSlot> sortedSlots = new List<MissionSlot>();

    public void DisplayMissions()
    {
        var profileID = Singleton<GameController>.Instance.currentProfile.profileID;

        // sortedSlots is a reused field, so it is cleared first to keep rows from earlier calls
        // from adding up.
        sortedSlots.Clear();
        foreach (MissionPointObject missionPoint in Singleton<GameController>.Instance.missionPointList)
        {
            // CheckJobs runs on each point before its slots are read, so the rows use the slots as
            // they are after that call.
            missionPoint.CheckJobs();
            foreach (MissionSlot mission in missionPoint.slots)
            {
               sortedSlots.Add(mission);
            }
        }

        // DisplayMissions also activates the panel, so calling it on its own makes the panel
        // visible.
        gameObject.SetActive(true);

        //clear list
        foreach (Transform child in missionsListContainer.transform)
            Destroy(child.gameObject);

        // Rows follow the order of the mission point list, then each point's slot order. Nothing
        // here sorts them.
        foreach (MissionSlot mission in sortedSlots)
        {
            RectTransform item = Instantiate(missionItemPrefab);
            // SetParent keeps the world transform by default, so scale and local position are
            // reset to fit the container.
            item.SetParent(missionsListContainer);
            item.GetComponent<RectTransform>().localScale = Vector3.one;
            item.GetComponent<RectTransform>().localPosition = Vector3.zero;

            // The prefab must carry a JobsSingleMission component with a toggle for the row to be
            // wired.
            JobsSingleMission job = item.GetComponent<JobsSingleMission>();
            job.mission = mission;
            job.toggle.group = toggleGroup;
            job.uiJobs = this;
            job.Build(false);
        }
    }

    public void DisplayCurrentMissions()
    {
        //clear list
        foreach (Transform child in currentMissionsListContainer.transform)
            Destroy(child.gameObject);

        // If CurrentMissions is null, the list stays empty after clearing.
        if (Singleton<GameController>.Instance.currentProfile.CurrentMissions == null)
            return;

        foreach (MissionSlot mission in Singleton<GameController>.Instance.currentProfile.CurrentMissions)
        {
            RectTransform item = Instantiate(missionItemPrefab);
            item.SetParent(currentMissionsListContainer);
            item.GetComponent<RectTransform>().localScale = Vector3.one;
            item.GetComponent<RectTransform>().localPosition = Vector3.zero;

            JobsSingleMission job = item.GetComponent<JobsSingleMission>();
            job.mission = mission;
            // The current missions use a separate toggle group, so choosing a row here leaves the
            // selection in the offered list unchanged.
            job.toggle.group = currentMissionstoggleGroup;
            job.uiJobs = this;
            job.Build(false);
        }
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public void ClearCurrentJob()
    {
    }

    public void PreviewJob(MissionSlot mission)
    {
    }

    public void SelectMission()
    {
    }

    public void SelectItem(Vector2 position)
    {
    }

    public void NextCity()
    {
    }

    public void PrevCity()
    {
    }
}

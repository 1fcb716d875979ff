/*
 * Lists the restore points of the slot stored under the "SlotId" player preference, in the reverse
 * of the order Profiles returns them. Items are created in packs: ShowFirstPack builds the first
 * loadPackSize entries, and Update appends another pack whenever the scroll view is below
 * minScrollRectPos.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Jalnovio;

public class UIRestoreProfile: Panel
{
	public RectTransform restorePointPrefab;
	public RectTransform restorePointsContainer;

    /// <summary>
    /// Null until a slot id has been found; Update checks this before paging.
    /// </summary>
    List<string> files;
	string currentSlotId = string.Empty;
	public UnityEngine.UI.ScrollRect scrollRect;
	[Range(0, 1)]
    [Tooltip("Normalized position to load next pack")]
	public float minScrollRectPos;
	public int loadPackSize = 15;
	/// <summary>
	/// The number of items built so far, which is also the index where the next pack starts.
	/// </summary>
	int loaded;

	public override void Open(Dictionary<string, object> panelParams = null)
	{
		base.Open(panelParams);
		ShowPanel();
	}

    public override void Resume()
    {
        ShowPanel();
    }

	public override void Close()
	{
		HidePanel();
	}

	public override void Pause()
	{
		HidePanel();
	}

	private void ShowPanel()
	{
        for (int i = restorePointsContainer.childCount - 1; i >= 0; i--) Destroy(restorePointsContainer.GetChild(i).gameObject);
		// Without a saved SlotId, no restore point items are built.
		if (PlayerPrefs.HasKey("SlotId"))
		{
			currentSlotId = PlayerPrefs.GetString("SlotId");
			files = Profiles.GetInstance().GetPreviousList(currentSlotId);
			files.Reverse();
			ShowFirstPack();
		}
		gameObject.SetActive(true);
	}

	private void HidePanel()
	{
		gameObject.SetActive(false);
	}

	void ShowFirstPack()
	{
		for (int i = restorePointsContainer.childCount - 1; i >= 0; i--) Destroy(restorePointsContainer.GetChild(i).gameObject);
		loaded = 0;
		LoadSaves(loaded, loadPackSize);
	}

	void LoadSaves(int start, int count)
	{
		// The end index is clamped to the list size. For example, with 32 files and packs of 15,
		// the ranges are 0–15, 15–30 and 30–32.
		int to = start + count;
		if (to > files.Count)
			to = files.Count;

		for (int i = start; i < to; i++)
		{
			RectTransform instantiatedItem = Instantiate(restorePointPrefab);
			instantiatedItem.SetParent(restorePointsContainer);
			instantiatedItem.GetComponent<RectTransform>().localScale = Vector3.one;
			instantiatedItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
			RestorePointItem restorePointItem = instantiatedItem.GetComponent<RestorePointItem>();
			restorePointItem.profileId = currentSlotId;
			restorePointItem.fileName = files[i];
			restorePointItem.Build();
			loaded++;
		}
	}

	void Update()
	{
		if (files != null && loaded < files.Count)
		{
			// A new pack is added on each frame the view stays below the threshold, until every
			// file is shown.
			if (scrollRect.verticalNormalizedPosition < minScrollRectPos)
			{
				LoadSaves(loaded, loadPackSize);
			}
		}
	}

    int CompareSaves(Profile pro1, Profile pro2)
    {
        if (pro1.lastSaveID > pro2.lastSaveID) return -1;
        return 1;
    }	
}

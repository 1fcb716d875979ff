/*
 * Shows a direction toggle whose icon flips vertically with its state, and allows changing it only
 * while the train is near standstill, as reported by speed change events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Jalnovio;

public class DirectionButton : MonoBehaviour, IPointerClickHandler {
	public RectTransform icon;
	public Toggle directionToggle;
	public GameObject directionGraphic;

	void Start() {
		directionToggle.onValueChanged.AddListener(Set);
	}

	void OnEnable() {
		GameEvents.OnSpeedChanged += GameEvents_OnSpeedChanged;
	}
	
	void OnDisable() {
		GameEvents.OnSpeedChanged -= GameEvents_OnSpeedChanged;
	}
	
	void GameEvents_OnSpeedChanged(float currentSpeed) {
		// Speed times 3.6 must be at most 1 in either direction: 0.25 gives 0.9 and unlocks the
		// toggle, while 0.3 gives 1.08 and locks and hides it.
		if (Math.Abs(currentSpeed)*3.6f <= 1) {
			directionToggle.interactable = true;
			directionGraphic.SetActive(true);
		} else {
			directionToggle.interactable = false;
			directionGraphic.SetActive(false);
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
	}

	public void Set(bool value) {
		// On sets the Y scale to 1 and off sets it to -1; X and Z keep their current values.
		icon.localScale = new Vector3(icon.localScale.x, value ? 1 : -1, icon.localScale.z);
	}

	public void Set() {
		Set(directionToggle.isOn);
	}
}

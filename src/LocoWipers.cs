/*
 * Toggles the wipers animation on each wipers-switch event and reports the change, passing
 * !newVal, which is the state before the toggle.
 */
using Jalnovio;
using UnityEngine;

public class LocoWipers: MonoBehaviour
{
	public Animator wipersAnimator;

	HUDEvents HUDEventsInstance;

	void Awake ()
	{
		HUDEventsInstance = Singleton<HUDEvents>.Instance;
	}

	void OnEnable ()
	{
		HUDEvents.OnWipersSwitch += WipersSwitch;
	}

	void OnDisable ()
	{
		HUDEvents.OnWipersSwitch -= WipersSwitch;
	}

	void WipersSwitch ()
	{
		bool newVal = !wipersAnimator.GetBool ("WipersOn");
		wipersAnimator.SetBool ("WipersOn", newVal);
		HUDEventsInstance.WipersStateChanged (!newVal);
	}

}

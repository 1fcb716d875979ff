/*
 * A sign object that shows itself at a given switch's position and hides when cleared, reachable
 * through a lazily found static instance.
 */
using UnityEngine;

public class RailwaySwitchSign : MonoBehaviour
{
	static RailwaySwitchSign _instance;
	Transform currentSwitch;

	public static RailwaySwitchSign Instance { get { if(!_instance) _instance = FindObjectOfType<RailwaySwitchSign>(); return _instance; } }

	void OnEnable()
	{
		_instance = this;

		if(!currentSwitch)
			gameObject.SetActive(false);
	}
		
	public void ShowSwitch(Transform _switch)
	{
		// Set before activating, since OnEnable hides the sign when no switch is stored.
		currentSwitch = _switch;
		gameObject.SetActive(true);

		transform.position = _switch.transform.position;
	}

	public void HideSwitch()
	{
		currentSwitch = null;
		gameObject.SetActive(false);
	}
}

/*
 * Decides at start whether this locomotive is the one the player drives by comparing it with the
 * current squad's main loco. The master keeps its control panel and wipers enabled. Every other
 * loco loses its speed needle and its throttle's parent object, and has its panel and wipers
 * disabled.
 */
using UnityEngine;

public class LocoMultiple : MonoBehaviour
{
	public bool masterLoco = false;

	void Start()
	{
		if (IsMasterLoco())
		{
			SetAsMaster();
		}
		else
		{
			SetAsSlave();
		}
	}
					
	public bool IsMasterLoco()
	{
		if (Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad == null)
		{
			return false;
		}
		
		return Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetMainLoco == GetComponent< TrainLocomotivePseudoPhysic>();
	}
	
	public void SetAsMaster()
	{
		GetComponent<LocoControlPanel>().enabled = true;
		GetComponent<LocoWipers>().enabled = true;
		GetComponent<LocoWipers>().wipersAnimator.enabled = true;
		masterLoco = true;
	}
	
	public void SetAsSlave()
	{
		LocoControlPanel locoControl = GetComponent<LocoControlPanel>();

		Destroy(locoControl.speedNeedle);

		Destroy(locoControl.throttle.transform.parent.gameObject);

		// Disabling the panel runs its OnDisable, which removes its HUD event handlers.
		locoControl.enabled = false;
		
		GetComponent<LocoWipers>().enabled = false;
		GetComponent<LocoWipers>().wipersAnimator.enabled = false;
		masterLoco = false;
	}

}

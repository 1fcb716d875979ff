/*
 * Destroys the assigned collider on every locomotive except the current squad's main loco, and
 * leaves it in place when there is no squad or no main loco.
 */
using UnityEngine;

public class LocoPeronColliderRemover : MonoBehaviour 
{
	public GameObject peronCollider;
	private int layer = 19;
	
	void Start () 
	{
		if(peronCollider == null)
		{
			return;
		}
		
		if (Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad == null)
		{
			return;
		}
		
		TrainLocomotivePseudoPhysic mainLoco = Jalnovio.Singleton<GameController>.Instance.CurrentTrainSquad.GetMainLoco;
		
		if (mainLoco == null)
		{
			return;
		}
		
		
		if (mainLoco != GetComponent<TrainLocomotivePseudoPhysic>())
		{
			Destroy(peronCollider);
		}
	}
	

}

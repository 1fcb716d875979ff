/*
 * Provides OpenGarageClick, a handler whose body is empty, so calling it has no effect.
 */
using UnityEngine;

public class OpenGarage : MonoBehaviour{

	public void OpenGarageClick(){
	}
}

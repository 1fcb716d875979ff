/*
 * Empty Unity component; its Start and Update hooks do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SquadSlidersContainer : MonoBehaviour 
{
	void Start () 
	{

	}
	
	void Update () 
	{

	}
}

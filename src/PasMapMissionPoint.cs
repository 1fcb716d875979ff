/*
 * Links a map point to passenger mission point data and, at Start, caches the
 * PassengerStationActivator found in its children.
 */
using UnityEngine;

public class PasMapMissionPoint : MonoBehaviour
{
	private void Start()
	{
		this.passengerStationActivator = base.GetComponentInChildren<PassengerStationActivator>();
	}

	private void Update()
	{
	}

	public PasMissionPointObject pasMissionPoint;

	public PassengerStationActivator passengerStationActivator;
}

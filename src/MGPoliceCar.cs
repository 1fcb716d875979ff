using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// AI for Police car, which is waiting for player to commit a traffic violation
/// </summary>
public class MGPoliceCar : MGAiCar
{
	public enum ViolationType
	{
		SPEEDING,
		ACCIDENT,
		RED_LIGHT,
	}
	public NotificationObject    speedingNotification;
	public NotificationObject    accidentNotification;
	public NotificationObject    redLightNotification;
	
	public AudioClip sirenSound;
	
	/// <summary>
	/// Static registry shared by every police car; created lazily on first SetActive and filled or
	/// emptied as cars toggle, so a car toggled active twice is listed twice.
	/// </summary>
	private static List<MGPoliceCar> mPoliceCars;

	#region MonoBehaviour functions

	public override void SetActive(bool active)
	{
		base.SetActive(active);
		if (mPoliceCars == null)
		{
			mPoliceCars = new List<MGPoliceCar>();
		}
		
		if (active)
		{
			// add the current police car to list
			mPoliceCars.Add(this);
		}
		else
		{
			// remove the current police car from list
			mPoliceCars.Remove(this);
		}
	}
	
	void OnDestroy()
	{
		if (mPoliceCars != null && mPoliceCars.Count > 0)
		{
			mPoliceCars.Remove(this);
		}
	}
	
	#endregion

	public static bool ReportViolation(MGVehicleNavigator navigator, ViolationType violationType)
	{
		if (mPoliceCars != null)
		{
		
		}
		// Always returns false; the registry is only checked for null.
		return false;
	}
}

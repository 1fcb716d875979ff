/*
 * Switches a traffic light between green and red through a 3-second yellow phase, toggling the
 * light objects and locking the listed lanes while red.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class MGLights : MonoBehaviour
{
	public GameObject [] greenObjects;
	public GameObject [] yellowObjects;
	public GameObject [] redObjects;
	public List<MGAiLane> lanes;
	public bool isGreen = true;
	/// <summary>
	/// 0 means green and 1 means red; ChangeLight alternates between them.
	/// </summary>
	private int mLightIndex;
	
	public void ChangeLight()
	{
		// The index flips at once, while isGreen changes only when the coroutine ends 3 seconds
		// later.
		int oldLightIndex = mLightIndex;
		mLightIndex++;
		if ( mLightIndex > 1 )
		{
			mLightIndex = 0;
		}
		StartCoroutine( WaitAndChangeLight( oldLightIndex, mLightIndex ) );
	}
	
	/// <summary>
	/// Sets the state at once with no yellow phase and locks the lanes when not green.
	/// </summary>
	public void Init( bool green )
	{
		GameObject [] prevLight = green ? redObjects : greenObjects;
		GameObject [] nextLight = green ? greenObjects : redObjects;
		for( int i=0; i<prevLight.Length; i++)
		{
			prevLight[i].SetActive( false );
		}
		for ( int i=0; i<yellowObjects.Length; i++ )
		{
			yellowObjects[i].SetActive( false );
		}
		for( int i=0; i<nextLight.Length; i++)
		{
			nextLight[i].SetActive( true );
		}
		for ( int i=0; i<lanes.Count; i++ )
		{
			lanes[i].LockedByLights = !green;
		}
		isGreen = green;
		mLightIndex = green ? 0 : 1;
	}
	
	private IEnumerator WaitAndChangeLight( int currentLightIndex, int nextLightIndex )
	{
		GameObject [] lights = GetLightObjectsByIndex( currentLightIndex );
		// From green, the green lights go off and the lanes lock as yellow starts, so cars stop
		// during the yellow.
		if( isGreen )
		{
			for ( int i=0; i<lights.Length; i++ )
			{
				lights[i].SetActive( false );
			}
			for ( int i=0; i<lanes.Count; i++ )
			{
				lanes[i].LockedByLights = true;
			}
		}
		for ( int i=0; i<yellowObjects.Length; i++ )
		{
			yellowObjects[i].SetActive( true );
		}
		yield return new WaitForSeconds( 3f );
		// From red, red stays on alongside yellow for 3 seconds, and only then do the lanes
		// unlock.
		if ( !isGreen )
		{
			for ( int i=0; i<lights.Length; i++ )
			{
				lights[i].SetActive( false );
			}
			for ( int i=0; i<lanes.Count; i++ )
			{
				lanes[i].LockedByLights = false;
			}
		}
		for ( int i=0; i<yellowObjects.Length; i++ )
		{
			yellowObjects[i].SetActive( false );
		}
		lights = GetLightObjectsByIndex( nextLightIndex );
		for ( int i=0; i<lights.Length; i++ )
		{
			lights[i].SetActive( true );
		}
		isGreen = nextLightIndex == 0;
	}
	
	private GameObject [] GetLightObjectsByIndex( int index )
	{
		switch ( index )
		{
		case 0:
			return greenObjects;
		case 1:
			return redObjects;
		// ChangeLight and Init only produce 0 or 1.
		default:
			return null;
		}
	}
}

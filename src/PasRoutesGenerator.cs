/*
 * Component holding only a configurable station count, with no behaviour.
 */
using UnityEngine;

public class PasRoutesGenerator : MonoBehaviour
{
	public int stationsCount;
}

/*
 * On start, keeps one randomly chosen cargo object active and destroys all the others, so each
 * instance shows a single cargo variant.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SingleCargo : MonoBehaviour
{
	private void Start()
	{
		if (this.Cargos.Count == 0)
		{
			return;
		}
		// The integer Range excludes the upper bound, so the pick runs from 0 to Count - 1.
		int shownIndex = UnityEngine.Random.Range(0, this.Cargos.Count);
		for (int i = 0; i < this.Cargos.Count; i++)
		{
			if (i == shownIndex)
			{
				this.Cargos[i].SetActive(true);
			}
			else
			{
				UnityEngine.Object.Destroy(this.Cargos[i].gameObject);
			}
		}
	}

	public bool capOff;

	public float lowAmountCargoPosition;

	public List<GameObject> Cargos;
}

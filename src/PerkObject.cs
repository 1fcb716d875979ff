/*
 * Perk data asset with name, lookup key, icon and per-level descriptions, costs and bonuses.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Perk")]
public class PerkObject : ScriptableObject {
	public string perkName;
	public string dictionaryKeyName;
	public string description;
    public Sprite icon;
	public string[] levelDescription;
	public string[] nextLevelDescription;
	public int[] cost;
	public float[] bonus;
    
}

/*
 * Cargo product asset that sizes mission loads. Indivisible products draw a piece count and
 * divisible ones draw a tonnage; a draw made for the wrong kind logs an error but still returns a
 * value. It can also list the wagon assets whose product lists contain it.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(menuName = "Product")]

public class ProductObject : ScriptableObject {

	public string productName;
	public string iconName;
    [Tooltip("Towar, ktorego nie mozna podzielic, np. czolg")]
    public bool onePart;
    [Tooltip("Towar widoczny na pace, np. wegiel, czolg")]
    public bool isVisible;
    [Tooltip("Widoczny poziom (gdy towar widoczny i podzielny")]
    public bool isVisibleAmount;
    [Tooltip("Masa dla towaru niepodzielnego, np. czolg wazy 55 ton")]
    public float mass;
    [Tooltip("Masa dla towaru niepodzielnego, losuj tyle sztuk towaru dla misji:")]
    public int randomMinCount;
    public int randomMaxCount;


    [Tooltip("Masa dla towaru podzielnego, losuj tyle ton towaru dla misji:")]
    public float randomMinMass;
    public float randomMaxMass;
    public float minuteTonPrice;
    public PerkObject perk;

    public int GetRandomProductCount() {
        if (!onePart) {
            Debug.LogError("Towar: " + productName + " jest podzielny, nie mozemy losowac ilosci!");
        }
        // The +1 makes randomMaxCount reachable, since integer Random.Range excludes its upper
        // bound; min 2 and max 4 gives 2, 3 or 4.
        return UnityEngine.Random.Range(randomMinCount, randomMaxCount+1);
    }
    public float GetRandomProductMass() {
        if (onePart) {
            Debug.LogError("Towar: " + productName + " jest niepodzielny, nie mozemy losowac masy do przewiezienia");
        }
        // Float Random.Range includes both ends and the result is rounded to whole tons; 10.0 to
        // 20.0 can give any whole number from 10 to 20.
        return Mathf.RoundToInt(UnityEngine.Random.Range(randomMinMass, randomMaxMass));
    }

    public List<WagonObject> FindWagonsForProduct() {
        List<WagonObject> ret = new List<WagonObject>();
        foreach (WagonObject w in Jalnovio.Singleton<GameController>.Instance.wagonList) {
            foreach (ProductObject p in w.products) {
                if (p == this) {
                    ret.Add(w);
                }
            }
        }
        return ret;
    }

}

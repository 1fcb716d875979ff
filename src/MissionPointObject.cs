/*
 * Freight mission point asset that tops up its job list with randomly generated cargo jobs.
 * CheckJobs picks a random shipped product and sizes the cargo. An indivisible product gets a
 * piece count and a divisible one gets a tonnage. It then picks a random other point as the
 * destination and appends the slot. The slots list persists on the asset and only grows here.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "MissionPoint")]
public class MissionPointObject : ScriptableObject, IMissionPointObject {

    public List<ProductObject> shippedProducts;
    public List<ProductObject> acceptedProducts;
    
    public CityObject city;


    public List<MissionSlot> slots = new List<MissionSlot>();
    public string pointName;

    public void CheckJobs() {
        // At 16 or more slots the count is zero or negative and no attempt runs; e.g. 12 slots
        // gives 4 attempts, each of which may add one slot.
        int count = 16 - slots.Count;
        for (int i = 0; i < count; i++) {
            MissionSlot slot = new MissionSlot();
            ProductObject product = null;
            product = GetRandomProduct();
            if (product != null) {
                slot.product = product;
                if (product.onePart) {
                    slot.onePart = true;
                    slot.cargoCount = product.GetRandomProductCount();
                    slot.cargoMass = slot.cargoCount * product.mass;
                } else {
                    slot.onePart = false;
                    slot.cargoCount = 0;
                    slot.cargoMass = product.GetRandomProductMass();
                }
                slot.destination = GetRandomDestination(product, this);
                slot.missionPoint = this;
                slot.SetTotalTimeAndDistance();
                if (slot.destination != slot.missionPoint)
                    slots.Add(slot);
            } else {
                continue;
            }          
        }

    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so any index from 0 to Count-1 can come out;
    /// an empty list yields null and CheckJobs skips that attempt.
    /// </summary>
    private ProductObject GetRandomProduct() {
        List<ProductObject> products = shippedProducts;
        if (products.Count == 0) {
            return null;
        }
        int whichProduct = UnityEngine.Random.Range(0, products.Count);
        return products[whichProduct];
    }    
    private ProductObject GetPassengerProduct() {
        List<ProductObject> products = shippedProducts;
        foreach (ProductObject p in products) {
            if (p.name == "Passengers") {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Candidates are every other point whose accepted-products list is non-empty; null comes back
    /// when there is no such point.
    /// </summary>
    private MissionPointObject GetRandomDestination(ProductObject product, MissionPointObject sourcePoint) {
        List<MissionPointObject> allPoints = Jalnovio.Singleton<GameController>.Instance.missionPointList;
        List<MissionPointObject> withAccept = new List<MissionPointObject>();
        foreach (MissionPointObject point in allPoints) {
            int count = point.acceptedProducts.Count();
            if (count > 0 && sourcePoint != point) {
                withAccept.Add(point);
            }
        }
        if (withAccept.Count == 0) {
            return null;
        }
        int whichPoint = UnityEngine.Random.Range(0, withAccept.Count);
        return withAccept[whichPoint];
    }
}

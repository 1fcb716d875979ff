/*
 * Wagon data asset that works out how many wagons a mission needs and counts the player's wagons
 * of this asset from the current profile, either all of them or only the empty ones. Lock state
 * follows the player level first. Below the required level it is read from the profile's wagon
 * lock table at this asset's index in the game's wagon list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(menuName = "Wagon")]
public class WagonObject : RailVehicleObject {
    public enum WagonType { Freight, Passenger }
    public WagonType wagonType;
    public List<ProductObject> products;
    public List<string> productPrefabsName;
    public float capacity; // in tons
    public int maxComfort;


    public int GetWagonCountForProduct(MissionSlot mission) {
        if (!products.Contains(mission.product)) {
            Debug.LogError("Wagon nie moze przewozic tego typu produktu");
            // A product this wagon cannot carry logs an error and needs zero wagons.
            return 0;
        }
        if (mission.onePart) {
            return mission.cargoCount;
        } else {
            // Divisible cargo needs enough wagons to hold the mass, rounded up: 95 t in 40 t
            // wagons gives 2.375, so 3.
            return (int)Mathf.Ceil(mission.cargoMass / capacity);
        }
    }

    public bool DoesPlayerHaveWagons(int wagonCount) {
        return GetWagonCount() >= wagonCount;
    }

    public int GetWagonCount() {

        return Jalnovio.Singleton<GameController>.Instance.currentProfile.playerWagons.Where(w => w.railVehicleSO == this).Count();
    }

	public override int GetVehiclesCount()
	{
		return this.GetWagonCount();
	}

    public int GetFreeWagonCount()
    {
        return Jalnovio.Singleton<GameController>.Instance.currentProfile.playerWagons.Where(w => w.railVehicleSO == this && ((PlayerWagon)w).IsEmpty()).Count();
    }
    public override bool IsLocked() {
        if (level <= Jalnovio.Singleton<GameController>.Instance.GetPlayerLevel()) {
            return false;
        }
        return Jalnovio.Singleton<GameController>.Instance.currentProfile.wagonLockTable[Jalnovio.Singleton<GameController>.Instance.wagonList.FindIndex(w => w == this)];
    }


}

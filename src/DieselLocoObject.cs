using System;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(menuName = "DieselLoco")]
public class DieselLocoObject : LocoObject {

    public int rpmMin;
    public int rpmMax;
    public bool separatedDynamicBrake; // hamowanie elektodynamiczne na osobnej linii wzbudzenia
    public float dynamicBrakeEff; // hamodywnamik max sila hamowania w kN
    public float maxFuel;
    public float fuelConsumptionIddle;
    public float fuelConsumptionMax;

    /// <summary>
    /// Counts the profile's locomotives that use this asset; a locomotive asset of another type
    /// is not counted.
    /// </summary>
    public override int GetVehiclesCount() {      
        return Jalnovio.Singleton<GameController>.Instance.currentProfile.playerLocos.Where(w => w.railVehicleSO as DieselLocoObject == this).Count();
    }
    /// <summary>
    /// Reaching the level unlocks it; below that, the profile lock table entry at this asset's
    /// place in locoList decides.
    /// </summary>
    public override bool IsLocked() {
        if(level <= Jalnovio.Singleton<GameController>.Instance.GetPlayerLevel()) {
            return false;
        }
        return Jalnovio.Singleton<GameController>.Instance.currentProfile.locoLockTable[Jalnovio.Singleton<GameController>.Instance.locoList.FindIndex(w => w as DieselLocoObject == this)];
    }

}

/*
 * Abstract locomotive data asset that adds top speed, the speed limit for engine work, power,
 * efficiency, tractive effort, multiple-unit count and a service type to the rail vehicle fields;
 * it declares no methods of its own.
 */
using UnityEngine;

public abstract class LocoObject : RailVehicleObject {

    public enum LocoType { Freight, Passenger, Switcher, Universal }
    [Tooltip("Predkosc w km/h")]
    public int maxSpeed; // w km/h
    [Tooltip("Predkosc max przy której pracują silniki km/h")]
    public int fuelCutSpeed; // obrotyDizla, km/h
    [Tooltip("Moc w HP")]
    public int power;
    [Tooltip("wydajnosc <0-1>")]
    public float efficiency;
    [Tooltip("Startowa sila ciagu w kN")]
    public int tractiveEffortStart; // in kN
    [Tooltip("Ciagla sila ciagu w kN")]
    public int tractiveEffortContinuous; // in kN
    [Tooltip("Trakcja ukrotniona, ile locosow mozna spiac")]
    public int consist; // trakcja ukrotniona
    public LocoType locoType;

}

using UnityEngine;

/// <summary>
/// Shared data for locomotives and wagons: mass in tons, brake force in kN, drag values as
/// coefficients.
/// </summary>
public abstract class RailVehicleObject : Inapp {

    [Header("RailVehicleObject")]
    public string modelName;
    public string editorName;
    public string prefabName;
    public string prefabBName;
    public string iconName;

    public int level; // min lvl required to play oper this vehicle

    [Tooltip("Masa w tonach")] // in tons
    public float mass;
    [Tooltip("w kN")]
    public float BrakeForce;  // BREAK FORCE in kN
    public float airDragFront; // współczynnik oporu powietrza (Cx) dla czoła pociągu
    public float airDragSide; // współczynnik oporu powietrza (Cx) dla boku pociągu
    public float rollingDrag; // wspókczynnik tarcia toczneia - wspoczynnik stały rzędu mu 
    public float FrictionDrag; // wspłczynnik tarcia łozyska i ort powiazane z szybościa

	/// <summary>
	/// Subclasses must override this; the base logs an error and returns -1 so a missing override
	/// can be noticed.
	/// </summary>
	public virtual int GetVehiclesCount() {
		Debug.LogError("Metoda nie zakryta w klasie potomnej");
		return -1;
	}

    /// <summary>
    /// The base logs an error and reports the vehicle as unlocked.
    /// </summary>
    public virtual bool IsLocked() {
        Debug.LogError("Metoda nie zakryta w klasie potomnej");
        return false;
    }
} 

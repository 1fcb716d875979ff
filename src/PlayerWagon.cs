/*
 * Models one owned wagon: its definition in railVehicleSO, its capacity, the product it carries
 * and how much, and the mission that cargo belongs to. Divisible products load and unload by
 * amount, clamped to capacity and to the amount present. One-part products fill or empty the wagon
 * in a single step, with product.mass as the amount. Both load methods check that the product is
 * in the definition's products list, and every load and unload checks the attached mission.
 * ReflectCargo copies the stored state onto the wagon's scene object, while Clear, CancelMission
 * and UnlockAfterFreightMission reset it.
 */
using System;



using System.Linq;

using Jalnovio;

using UnityEngine;

[Serializable]
public class PlayerWagon : PlayerRailVehicle
{
	public ProductObject currentProduct;

	public MissionSlot mission = null;

	public PasMission pasMission = null;

	public bool lockedAfterFreightMission;

	public int unlockTime;

	/// <summary>
	/// Stored in mass units: GetTotalMass adds it to the base mass, and a one-part load sets it to
	/// product.mass.
	/// </summary>
	public float currentProductAmount;

	public float capacity;

	public PlayerWagon ()
	{
	}

	/// <summary>
	/// Capacity is copied from the wagon definition at construction, and the wagon starts empty
	/// with no mission.
	/// </summary>
	public PlayerWagon (WagonObject wagonSO) : this()
	{
		this.railVehicleSO = wagonSO;
		this.currentProductAmount = 0;
		this.capacity = wagonSO.capacity;
		this.currentProduct = null;
		this.currentProductAmount = 0;
	}

	public string GetCurrentProductName ()
	{
		// Reads currentProduct directly, so call it only while the wagon holds a product.
		return this.currentProduct.productName;
	}

	public float GetCapacity ()
	{
		return this.capacity;
	}

	/// <summary>
	/// Unlike Clear, this also drops the post-mission lock and unlock time and refreshes the scene
	/// cargo.
	/// </summary>
	public void UnlockAfterFreightMission ()
	{
		this.mission = null;
		this.currentProduct = null;
		this.currentProductAmount = 0;
		lockedAfterFreightMission = false;
		unlockTime = 0;
		ReflectCargo ();
	}

	public void CancelMission (MissionSlot mission)
	{
		// Only the mission whose cargo this wagon holds can clear it; any other mission leaves the
		// wagon as it is.
		if (mission != this.mission) {
			return;
		}

		Clear ();
		ReflectCargo ();
	}

	/// <summary>
	/// Czyścimy wagon z towarów, czy czego tam nie było w missionie
	/// </summary>
	public void Clear ()
	{
		mission = null;
		currentProductAmount = 0;
		currentProduct = null;
	}

	#region PlayerRailVehicle Methods

	public override bool IsLoco ()
	{
		return false;
	}

	public override bool IsFreightWagon ()
	{
		// Casts railVehicleSO to WagonObject, so this check and IsPasWagon need a wagon
		// definition.
		if ((this.railVehicleSO as WagonObject).wagonType == WagonObject.WagonType.Freight) {
			return true;
		} else {
			return false;
		}
	}

	public override bool IsPasWagon ()
	{
		if ((this.railVehicleSO as WagonObject).wagonType == WagonObject.WagonType.Passenger) {
			return true;
		} else {
			return false;
		}
	}

	public override float GetTotalMass ()
	{
		return base.GetTotalMass () + currentProductAmount;
	}

	/// <summary>
	/// Załaduj wagon towarem niepodzielnym
	/// </summary>
	/// <param name="product">Towar</param>
	/// <returns>
	/// <param name="count">ilość sztuk do załadowania</param>
	/// Liczba sztuk towaru załadowana do wagonu.
	/// Jeżeli 0, towar nie został załadowany</returns>
	public override int LoadOnePartProduct (ProductObject product, int count, MissionSlot mission)
	{
		if (count == 0) {
			Debug.LogError ("Nie zaladowano: Liczba sztuk towaru do zaladowania = 0");
			return 0;
		}
		if (product == null) {
			Debug.LogError ("Mamy zaladowac wagon nullem?");
			return 0;
		}
		if (!CanCarryProduct (product)) {
			Debug.LogError ("Ten produkt nie pasuje");
			return 0;
		}
		// A one-part load needs a completely empty wagon, with no product and zero amount.
		if (this.currentProduct != null || currentProductAmount > 0) {
			Debug.LogError ("Wagon juz zaladowany towarem: " + product.productName);
			return 0;
		}
		if (!product.onePart) {
			Debug.LogError ("To nie jest towar niepodzielny");
		}
		if (!DoesProductFitToMission (mission)) {
			Debug.LogError ("Towar nie pasuje");
			return 0;
		}

		this.currentProduct = product;
		// The stored amount is the product's mass, and the method returns 1 for the single piece
		// loaded, whatever count was asked.
		currentProductAmount = product.mass;
		this.mission = mission;
		return 1;
	}

	/// <summary>
	/// załaduj wagon towarem podzielnym
	/// towar musi być taki sam jak ten załadowany
	/// </summary>
	/// <returns>
	/// <param name="amount">ilość masy do załadowania</param>
	/// ilość towaru załadowana
	/// </returns>
	public override float LoadProduct (ProductObject product, float amount, MissionSlot mission)
	{
		if (!CanCarryProduct (product)) {
			Debug.LogError ("Ten produkt nie pasuje");
			return 0;
		}
		// An empty wagon takes any product it can carry, while a loaded one only tops up with the
		// same product.
		if (this.currentProduct != null && product != this.currentProduct) {
			Debug.LogError ("Nie zaladowano. Wagon wypelniony produktem: " + this.currentProduct.productName + " nie mozna dorzucic innego produktu: " + product.productName);
			return 0;
		}
		if (!DoesProductFitToMission (mission)) {
			Debug.LogError ("Towar nie pasuje, jest z innej misji");
			return 0;
		}
		if (currentProductAmount == capacity) {
			Debug.LogError ("Nie zaladowano. Wagon juz jest pelny.");
			return 0;
		}

		// Free space is measured before adding so the overflow case can report what fit. With
		// capacity 50 holding 40, loading 20 gives 60, which is clamped to 50, and the method
		// returns the 10 that was free.
		var free = GetFreeSpace ();
		this.currentProduct = product;
		this.mission = mission;

		currentProductAmount += amount;
		var loaded = 0f;

		if (currentProductAmount > capacity) {
			currentProductAmount = capacity;
			loaded = free;
		} else {
			loaded = amount;
		}

		return loaded;
	}

	/// <summary>
	/// Rozładuj trochę towaru podzielnego
	/// </summary>
	public override float UnloadProduct (ProductObject product, float amount, MissionSlot mission)
	{
		// A negative amount resets the wagon to empty, and the call then returns 0 just below.
		if (currentProductAmount < 0f) {
			Debug.LogError ("Ilosc produktu w wagonie mniejsza od zera");
			currentProduct = null;
			currentProductAmount = 0f;
		}
		if (currentProduct == null || currentProductAmount == 0) {
			return 0;
		} else if (currentProduct != product) {
			Debug.LogError ("Tego produktu nie ma w wagonie");
			return 0;
		} else if (!DoesProductFitToMission (mission)) {
			Debug.LogError ("Towar do innej misji");
			return 0;
		}

		// Asking for at least what is present empties the wagon, detaches the mission and returns
		// only what was there. With 12 held and 20 requested it returns 12; with 20 held and 12
		// requested it leaves 8 and returns 12.
		if (currentProductAmount <= amount) {
			float unloaded = currentProductAmount;
			currentProductAmount = 0;
			currentProduct = null;
			this.mission = null;
			return unloaded;
		} else {
			currentProductAmount -= amount;
			return amount;
		}
	}

	public override int UnloadOnePartProduct (ProductObject product, int count, MissionSlot mission)
	{
		if (count == 0) {
			Debug.LogError ("Nie rozladowano: ilosc sztuk towaru do rozladowania = 0");
			return 0;
		}
		if (product == null) {
			Debug.LogError ("Mamy zaladowac wagon nullem?");
			return 0;
		}
		if (currentProduct == null || currentProductAmount == 0) {
			return 0;
		}
		if (currentProduct != product) {
			Debug.LogError ("Tego produktu nie ma w wagonie");
			return 0;
		}
		if (!DoesProductFitToMission (mission)) {
			Debug.LogError ("Towar do innej misji");
			return 0;
		}

		// Any nonzero count empties the whole wagon and returns 1, since a one-part product
		// occupies it as a single piece.
		this.mission = null;
		currentProductAmount = 0;
		currentProduct = null;
		return 1;
	}

	#endregion

	#region public methods

	/// <returns>Wolne miejsce w wagonie.</returns>
	public float GetFreeSpace ()
	{
		return capacity - currentProductAmount;
	}

	public bool IsEmpty ()
	{
		if (currentProduct == null || currentProductAmount == 0) {
			return true;
		} else {
			return false;
		}
	}

	public bool IsFull ()
	{
		// An over-capacity wagon is logged and reported as full.
		if (currentProductAmount > capacity) {
			Debug.LogError ("Wagon przsepelniony!?");
			return true;
		}

		if (IsEmpty ()) {
			return false;
		}
		// Divisible cargo is full only at exactly capacity. One-part cargo counts as full at any
		// positive amount.
		if (!currentProduct.onePart && currentProductAmount == capacity) {
			return true;
		}
		if (currentProduct.onePart && currentProductAmount > 0) {
			return true;
		}
		return false;
	}

	public bool CanCarryProduct (ProductObject product)
	{
		var wagon = railVehicleSO as WagonObject;
		return wagon.products.Contains (product);
	}

	public bool DoesProductFitToMission (MissionSlot mission)
	{
		// A wagon with no mission accepts any mission, including null; otherwise only the same
		// mission passes.
		if (this.mission != null && this.mission != mission) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Odzwierciedla w składzie własność currentProduct
	/// </summary>
	public void ReflectCargo ()
	{
		// With no scene object there is nothing to update, so the method logs and returns, leaving
		// the stored state as it is.
		if (InstantiatedRailVehicleGO == null) {
			Debug.LogError ("Refleksja miedzywarstwowa: brak referencji do GO wagonu, lecz nie smucmy sie, tak musi byc");
			return;
		}
		var cargo = InstantiatedRailVehicleGO.GetComponent<WagonCargos> ();
		if (cargo == null) {
			return;
		}
		if (currentProduct == null || currentProductAmount <= 0f) {
			cargo.UnloadCargo ();
			return;
		}
		if (currentProduct.isVisibleAmount) {
			// Visible-amount products show the fill percentage, truncated, so 30 of 40 gives 75.
			// Other products always show 100.
			cargo.LoadCargo (currentProduct, (int)(currentProductAmount / capacity * 100));
		} else {
			cargo.LoadCargo (currentProduct, 100);
		}
	}

	#endregion
}

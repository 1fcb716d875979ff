using System.Collections.Generic;

/// <summary>
/// The real-money products (gem packs) offered in the platform's app store, registered by
/// MGPaymentSystem.InitStore.
/// </summary>
[System.Serializable]
public class StoreConfiguration
{
    public List<Inapp> products = new List<Inapp>();
}

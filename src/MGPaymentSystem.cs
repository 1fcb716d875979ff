using System;
using System.Collections.Generic;
using AppStoreStandIn;
using UnityEngine;

/// <summary>
/// Pays for Inapp items: coins and gems from the wallet passed by ref (a field of the profile's
/// data), gem packs with real money through the platform's app store. Results go back by
/// callbacks, or by a PurchaseSuccessful / PurchaseFailed message to the target GameObject.
/// </summary>
public class MGPaymentSystem
{
    public delegate void CoinChangeAction();
    /// <summary>
    /// Raised after a wallet has changed.
    /// </summary>
    public static event CoinChangeAction OnCoinChange;

    static MGPaymentSystem instance;

    public static MGPaymentSystem GetInstance()
    {
        if (instance == null)
        {
            instance = new MGPaymentSystem();
        }
        return instance;
    }

    /// <summary>
    /// Registers the store's products with the app store under their asset names.
    /// </summary>
    public void InitStore(StoreConfiguration store)
    {
        List<string> productIds = new List<string>();
        foreach (Inapp product in store.products)
        {
            productIds.Add(product.name);
        }
        AppStore.Initialize(productIds);
    }

    /// <summary>
    /// Buys a product with real money; the answer is sent to sender as PurchaseSuccessful or
    /// PurchaseFailed.
    /// </summary>
    public void BuyProductID(Inapp product, GameObject sender)
    {
        if (AppStore.Purchase(product.name))
        {
            sender.SendMessage("PurchaseSuccessful");
        }
        else
        {
            sender.SendMessage("PurchaseFailed");
        }
    }

    /// <summary>
    /// Adds amount (negative for fines and penalties) to wallet, with no balance check.
    /// </summary>
    public void AddCoins(int amount, ref int wallet)
    {
        wallet += amount;
        CoinChanged();
    }

    /// <summary>
    /// Takes quantity x price from wallet if it holds enough, then sends PurchaseSuccessful to
    /// target, else PurchaseFailed. A price of 0 (not given) means the item's coinPrice.
    /// </summary>
    public void InternalPurchase(Inapp item, ref int wallet, GameObject target, int quantity = 1, int price = 0)
    {
        if (price <= 0)
        {
            price = item.coinPrice;
        }
        if (Debit(price * quantity, ref wallet))
        {
            target.SendMessage("PurchaseSuccessful");
        }
        else
        {
            target.SendMessage("PurchaseFailed");
        }
    }

    /// <summary>
    /// Takes quantity x coinPrice from wallet if it holds enough and calls onSuccess(target), else
    /// onFail().
    /// </summary>
    public void InternalPurchase<T>(Inapp item, ref int wallet, Action<T> onSuccess, T target, Action onFail, int quantity)
    {
        if (Debit(item.coinPrice * quantity, ref wallet))
        {
            onSuccess(target);
        }
        else
        {
            onFail();
        }
    }

    /// <summary>
    /// Takes quantity x coinPrice from wallet even when that leaves it below zero, so the player
    /// is never stranded, and calls onSuccess(target).
    /// </summary>
    public void InternalPurchaseDebet<T>(Inapp item, ref int wallet, Action<T> onSuccess, T target, int quantity)
    {
        wallet -= item.coinPrice * quantity;
        CoinChanged();
        onSuccess(target);
    }

    bool Debit(int cost, ref int wallet)
    {
        if (wallet < cost)
        {
            return false;
        }
        wallet -= cost;
        CoinChanged();
        return true;
    }

    void CoinChanged()
    {
        if (OnCoinChange != null)
        {
            OnCoinChange();
        }
    }
}

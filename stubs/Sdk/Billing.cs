// Stand-in for Unity IAP and the game's billing wrapper IapManager (no store here): purchases answer unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs()
        {
        }
    }
}

public class IapManager : MonoBehaviour
{
    // Only tests set this (no store here): true makes iap pay for products given to Init.
    public static bool TestPurchasesSucceed;

    private static IapManager instance;
    private readonly Dictionary<string, ProductType> products = new Dictionary<string, ProductType>();

    // The one in the scene, else a new one, as SingletonManager<IapManager>.Instance finds it.
    public static IapManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<IapManager>();
                if (instance == null)
                {
                    instance = new GameObject("IapManager").AddComponent<IapManager>();
                }
            }
            return instance;
        }
    }

    // Records the products; there is nothing to restore.
    public void Init(Dictionary<string, ProductType> products, Action<string> onRestore)
    {
        foreach (KeyValuePair<string, ProductType> product in products)
        {
            this.products[product.Key] = product.Value;
        }
        Debug.Log("[IapManager] Init " + this.products.Count + " products");
    }

    public void iap(string iapId, Action<PurchaseEventArgs> onSuccess, Action onFail)
    {
        bool paid = TestPurchasesSucceed && iapId != null && products.ContainsKey(iapId);
        Debug.Log("[IapManager] iap " + iapId + (paid ? " paid" : " unpaid"));
        if (paid)
        {
            onSuccess?.Invoke(new PurchaseEventArgs());
        }
        else
        {
            onFail?.Invoke();
        }
    }
}

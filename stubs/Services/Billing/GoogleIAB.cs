// Stand-in for the NeatPlug Google Play in-app billing plug-in (GoogleIAB, GoogleIABAgent,
// GoogleIABReceipt, GoogleIABItem, GoogleIABPurchaseInfo): there is no store here. Item data is
// not available (GetItemInfo answers null, prices 0), a purchase ends in OnPurchaseFailed on the
// next frame, and nothing is ever reported as owned. Only a test may switch purchases to approved
// with GoogleIAB.TestApprovePurchases(true).
using System;
using System.Collections.Generic;
using Services;
using UnityEngine;

public class GoogleIABItem
{
    public string sku;
    public string title;
    public string description;
    public float price;
    public string type;
    public string currency;
}

public class GoogleIABReceipt
{
    public string sku;
    public DateTime? purchaseTime;
    public string orderId;
    public string purchaseToken;
    public string purchaseState;
    public string packageName;
    public string originalJson;
    public string developerPayload;
    public string data;
}

public class GoogleIABPurchaseInfo
{
    public string sku;
    public string orderId;
    public DateTime? purchaseTime;
    public string purchaseToken;
}

public class GoogleIABAgent : MonoBehaviour
{
    public string[] consumableProductSkus = new string[0];
    public string[] nonconsumableProductSkus = new string[0];
    public string[] subscriptionProductSkus = new string[0];

    public static event Action<bool, string> OnBillingSupported;
    public static event Action<bool, string> OnSubscriptionSupported;
    public static event Action OnItemDataReady;
    public static event Action<string> OnItemDataFailed;
    public static event Action<string> OnOwnedItemReported;
    public static event Action<GoogleIABReceipt> OnPurchaseCompleted;
    public static event Action<string, string> OnPurchaseFailed;
    public static event Action<string> OnPurchaseCancelled;
    public static event Action<string> OnItemAlreadyOwned;
    public static event Action<string> OnPurchaseCancelledByGoogle;
    public static event Action<string> OnItemConsumed;
    public static event Action<string> OnItemFailedToConsume;
    public static event Action<string> OnReceiptPosted;
    public static event Action<string> OnFailedToPostReceipt;

    internal static void RaisePurchaseFailed(string sku, string error)
    {
        if (OnPurchaseFailed != null)
        {
            OnPurchaseFailed(sku, error);
        }
    }

    internal static void RaisePurchaseCompleted(GoogleIABReceipt receipt)
    {
        if (OnPurchaseCompleted != null)
        {
            OnPurchaseCompleted(receipt);
        }
    }

    internal static void RaiseConsumed(string sku, bool consumed)
    {
        Action<string> handler = consumed ? OnItemConsumed : OnItemFailedToConsume;
        if (handler != null)
        {
            handler(sku);
        }
    }
}

public class GoogleIAB
{
    private const string Unavailable = "BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE: no store on this device";

    private static GoogleIAB current;
    private static bool approvePurchases;

    private readonly Dictionary<string, GoogleIABPurchaseInfo> purchases = new Dictionary<string, GoogleIABPurchaseInfo>();

    public static GoogleIAB Instance()
    {
        if (current == null)
        {
            current = new GoogleIAB();
        }
        return current;
    }

    /// <summary>FOR TESTS ONLY: makes later purchases complete as paid (true) or fail (false).</summary>
    public static void TestApprovePurchases(bool approve)
    {
        approvePurchases = approve;
    }

    /// <summary>No store answers item data here, so there is no info for any sku.</summary>
    public GoogleIABItem GetItemInfo(string sku)
    {
        return null;
    }

    /// <summary>No store price is known here: 0.</summary>
    public float GetItemPrice(string sku)
    {
        return 0f;
    }

    public void Purchase(string sku)
    {
        Debug.Log("[GoogleIAB] purchase " + sku + (approvePurchases ? " (approved for a test)" : " failed: no store"));
        ServiceQueue.Post(() =>
        {
            if (!approvePurchases)
            {
                GoogleIABAgent.RaisePurchaseFailed(sku, Unavailable);
                return;
            }
            GoogleIABReceipt receipt = new GoogleIABReceipt
            {
                sku = sku,
                purchaseTime = DateTime.Now,
                orderId = "TEST." + Guid.NewGuid().ToString("N"),
                purchaseToken = Guid.NewGuid().ToString("N"),
                purchaseState = "0",
                packageName = string.Empty,
                developerPayload = string.Empty,
                data = string.Empty
            };
            receipt.originalJson = "{\"productId\":\"" + sku + "\",\"orderId\":\"" + receipt.orderId + "\",\"purchaseState\":0}";
            purchases[sku] = new GoogleIABPurchaseInfo { sku = sku, orderId = receipt.orderId, purchaseTime = receipt.purchaseTime, purchaseToken = receipt.purchaseToken };
            GoogleIABAgent.RaisePurchaseCompleted(receipt);
        });
    }

    public void Consume(string sku)
    {
        bool owned = purchases.Remove(sku);
        ServiceQueue.Post(() => GoogleIABAgent.RaiseConsumed(sku, owned));
    }

    /// <summary>The purchase made in this run for the sku, or null when it is not owned.</summary>
    public GoogleIABPurchaseInfo GetPurchaseInfo(string sku)
    {
        GoogleIABPurchaseInfo info;
        return purchases.TryGetValue(sku, out info) ? info : null;
    }
}

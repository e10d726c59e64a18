// Stand-in for the NeatPlug Apple in-app purchase plug-in (AppleIAP, AppleIAPAgent,
// AppleIAPReceipt, AppleIAPItem): there is no App Store here. No item data (null, price 0), a
// purchase ends in OnPurchaseFailed on the next frame, and a restore completes with nothing owned.
using System;
using Services;
using UnityEngine;

public class AppleIAPItem
{
    public string productId;
    public string title;
    public string description;
    public float price;
    public string currency;
}

public class AppleIAPReceipt
{
    public string productId;
    public DateTime? transactionDate;
    public string transactionId;
    public int quantity;
    public string data;
}

public class AppleIAPAgent : MonoBehaviour
{
    public string[] productIds = new string[0];

    public static event Action<AppleIAPReceipt> OnPurchaseCompleted;
    public static event Action<string, string> OnPurchaseFailed;
    public static event Action OnCompletedTransactionsRestored;
    public static event Action<string> OnCompletedTransactionsFailedToRestore;

    internal static void RaisePurchaseFailed(string productId, string error)
    {
        if (OnPurchaseFailed != null)
        {
            OnPurchaseFailed(productId, error);
        }
    }

    internal static void RaiseRestored()
    {
        if (OnCompletedTransactionsRestored != null)
        {
            OnCompletedTransactionsRestored();
        }
    }
}

public class AppleIAP
{
    private static AppleIAP current;

    public static AppleIAP Instance()
    {
        if (current == null)
        {
            current = new AppleIAP();
        }
        return current;
    }

    public AppleIAPItem GetItemInfo(string productId)
    {
        return null;
    }

    public float GetItemPrice(string productId)
    {
        return 0f;
    }

    public void Purchase(string productId)
    {
        Debug.Log("[AppleIAP] purchase " + productId + " failed: no store");
        ServiceQueue.Post(() => AppleIAPAgent.RaisePurchaseFailed(productId, "Cannot connect to the App Store"));
    }

    /// <summary>Completes (next frame) without reporting any owned item.</summary>
    public void RestoreCompletedTransactions()
    {
        ServiceQueue.Post(AppleIAPAgent.RaiseRestored);
    }
}

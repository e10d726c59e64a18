/*
 * Runs in-app purchasing for the game: it listens to the Google billing agent's static events,
 * starts store purchases or rubies exchanges, grants bought content and reports each outcome to a
 * feedback screen. GetItemInfo merges the inspector catalogue DefaultIABItems with store data,
 * ApplyItem turns an item into an IabResult, and GiveUserIabResultContent hands that out,
 * recursing into packs. Owned non-consumables are saved through PlayerPrefs and JSON. A restore
 * fills a queue that Update drains one item per trigger, and the trigger is re-armed when the
 * feedback screen closes. With ForceServerVerification set, content waits for a receipt response
 * holding status 1560.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.adjust.sdk;
using UnityEngine;

public class IABController : MonoBehaviour
{
    /// <summary>
    /// Static singleton set in Awake; the last instance to run Awake is the one callers reach, and
    /// DontDestroyOnLoad keeps it across scene loads.
    /// </summary>
    public static IABController Instance;
    /// <summary>
    /// Set true by InitAwake during Awake; until then IsUserOwningContentFromIabPurchase answers
    /// false for every product.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// When true, the store completion handlers grant nothing themselves. Content is applied only
    /// after OnReceiptPosted reads status 1560 from the server response, and a receipt that fails
    /// to post becomes a failed purchase.
    /// </summary>
    public bool ForceServerVerification = false;
    /// <summary>
    /// Gates most logging in this class; a few warnings and the Apple receipt dump are logged
    /// regardless.
    /// </summary>
    public bool _debug = false;

    /// <summary>
    /// Inspector-authored catalogue. GetItemInfo returns null for any id not listed here, so every
    /// purchase, restore and price lookup needs an entry to exist.
    /// </summary>
    public List<IABItem> DefaultIABItems;

    /// <summary>
    /// Written by the billing-supported callbacks and read only through IsIabSupported; nothing in
    /// this class blocks a purchase when it is false.
    /// </summary>
    private bool iabSupported = false;

    //##### Restore Stuff
    private bool isRestoringPurchases = false;
    /// <summary>
    /// Set true by Update when it starts delivering a queued item and false once the queue empties;
    /// StartRedeliverIabItemsNow re-arms delivery only while it is true.
    /// </summary>
    public bool IsRestoringPurchases
    {
        get { return isRestoringPurchases; }
        private set { isRestoringPurchases = value;}
    }

    /// <summary>
    /// Queue of product ids whose content must be granted again as a restore. The integrity check
    /// and owned-item reports fill it without duplicates, and Update drains it from index 0.
    /// </summary>
    private List<string> reportedOwnedIabTtemsToRedeliver = new List<string>();

    /// <summary>
    /// One-shot trigger read by Update: each frame where it is true delivers at most one queued
    /// item and clears it, so the next item waits until something sets it again.
    /// </summary>
    private bool canRedeliverOwnedIabItems = false;

    public  int NumberOfItemsToRestoreInQueue
    {
        get { return reportedOwnedIabTtemsToRedeliver.Count; }
    }
    //#####

    //##### All-Inapp Stuff
    private IabResult lastPurchase;
    /// <summary>
    /// Recorded together with lastPurchase by SetIABFeedback, so the feedback screen can ask about
    /// the outcome through GetResultOfLastPurchase and WasLastPurchaseSuccessful.
    /// </summary>
    private bool lastPurchaseWasSuccessful;
    //#####

    public bool IsAddFree
    {
        // Stored as int 1 under "IsAdFree" in PlayerPrefs, so it survives restarts without going
        // through SaveValues; a missing key reads as not ad free.
        get { return PlayerPrefs.GetInt("IsAdFree", 0) == 1; }
        // Only GiveUserIabResultContent sets this, and only to true, when an item's result has
        // AdFree.
        private set { PlayerPrefs.SetInt("IsAdFree", value ? 1 : 0); }
    }


    // item to buy at the moment
    private string tryToPurchase = String.Empty;

    /// <summary>
    /// Chooses the store backend in Purchase, GetItemInfo, GetItemPrice and the restore paths.
    /// Switches that reach Unknown either log, fall back to the catalogue or throw.
    /// </summary>
    private Enums.Platform platform = Enums.Platform.Unknown;


    public delegate void OnInappItemPurchasedHandler(string productId, DateTime pruchaseTime);
    /// <summary>
    /// Static event raised from ApplyItem after content is granted, for exchanges, store purchases
    /// and restores alike, carrying productId and the purchaseTime field as last set.
    /// </summary>
    public static event OnInappItemPurchasedHandler OnInappItemPurchased;

    /// <summary>
    /// Purchase sets this to DateTime.Now, and the completion handlers overwrite it with the
    /// receipt time when no server check is forced; a restore reuses whatever value is left.
    /// </summary>
    private DateTime purchaseTime;

    // formated items we received from server through postreceiptdata
    private JSONObject jsonArrayPackageTransactionID;

    /// <summary>
    /// Registers the singleton and keeps it alive across scenes before any Start runs, so other
    /// components can use Instance in their own Start.
    /// </summary>
    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this);

        // GoogleIAB.Instance() is called once here, before OnEnable subscribes to the agent
        // events; its return value is not kept.
        GoogleIAB.Instance();
        InitAwake();
    }

    

    // Use this for initialization
	void Start ()
	{
        

        // receipts from server
        jsonArrayPackageTransactionID = new JSONObject(JSONObject.Type.ARRAY);
	}

    /// <summary>
    /// Marks the controller ready; IsUserOwningContentFromIabPurchase treats any query made before
    /// this as not owned.
    /// </summary>
    private void InitAwake()
    {
        isInitialized = true;
    }

    private void OnEnable()
    {
        // platform is private and this is its only assignment in the class, so once OnEnable has
        // run, the platform switches elsewhere take their Android case.
        platform = Enums.Platform.Android;
        if (_debug) DebugController.Log("* Android Platform! *");

        // GoogleIABAgent's events are static, so each subscription here must be matched by its
        // removal in OnDisable. Otherwise a disabled controller would keep receiving callbacks,
        // and a re-enable would subscribe twice.
        GoogleIABAgent.OnBillingSupported += OnGoogleBillingSupported;
        GoogleIABAgent.OnSubscriptionSupported += OnSubscriptionSupported;
        GoogleIABAgent.OnItemDataReady += OnItemDataReady;
        GoogleIABAgent.OnItemDataFailed += OnItemDataFailed;
        GoogleIABAgent.OnOwnedItemReported += OnOwnedItemReported;
        GoogleIABAgent.OnPurchaseCompleted += OnGooglePurchaseCompleted;

        GoogleIABAgent.OnPurchaseFailed += OnPurchaseFailed;
        GoogleIABAgent.OnPurchaseCancelled += OnPurchaseCancelled;
        GoogleIABAgent.OnItemAlreadyOwned += OnItemAlreadyOwned;
        GoogleIABAgent.OnPurchaseCancelledByGoogle += OnPurchaseCancelledByGoogle;

        GoogleIABAgent.OnItemConsumed += OnItemConsumed;
        GoogleIABAgent.OnItemFailedToConsume += OnItemFailedToConsume;


        // Receipt-posting results are subscribed even without forced verification, but in that
        // case both handlers return right after logging.
        GoogleIABAgent.OnReceiptPosted += OnGoogleReceiptPosted;
        GoogleIABAgent.OnFailedToPostReceipt += OnFailedToPostReceipt;
    }

    /// <summary>
    /// Mirrors OnEnable one for one; any handler added there needs its removal here.
    /// </summary>
    private void OnDisable()
    {
        GoogleIABAgent.OnBillingSupported -= OnGoogleBillingSupported;
        GoogleIABAgent.OnSubscriptionSupported -= OnSubscriptionSupported;
        GoogleIABAgent.OnItemDataReady -= OnItemDataReady;
        GoogleIABAgent.OnItemDataFailed -= OnItemDataFailed;
        GoogleIABAgent.OnOwnedItemReported -= OnOwnedItemReported;
        GoogleIABAgent.OnPurchaseCompleted -= OnGooglePurchaseCompleted;

        GoogleIABAgent.OnPurchaseFailed -= OnPurchaseFailed;
        GoogleIABAgent.OnPurchaseCancelled -= OnPurchaseCancelled;
        GoogleIABAgent.OnItemAlreadyOwned -= OnItemAlreadyOwned;
        GoogleIABAgent.OnPurchaseCancelledByGoogle -= OnPurchaseCancelledByGoogle;

        GoogleIABAgent.OnItemConsumed -= OnItemConsumed;
        GoogleIABAgent.OnItemFailedToConsume -= OnItemFailedToConsume;

        GoogleIABAgent.OnReceiptPosted -= OnGoogleReceiptPosted;
        GoogleIABAgent.OnFailedToPostReceipt -= OnFailedToPostReceipt;
    }

    //###CHECK ITEM INAPP PURCHASE INTEGRITY

    /// <summary>
    /// This Function just tests if the user has All Items.
    /// </summary>
    /// <returns></returns>
    private bool CheckItemInpappPurchaseIntegrity()
    {
        // Moves every saved non-consumable whose content the player no longer has into the
        // redelivery queue. It returns whether the queue is non-empty afterwards, which also
        // counts ids queued earlier by owned-item reports.
        if (ownedPersisitentIabItems.Count > 0)
        {
            for (int i = 0; i < ownedPersisitentIabItems.Count; i++)
            {
                string currItemID = ownedPersisitentIabItems[i];
                if (!IsUserOwningContentFromIabPurchase(currItemID))
                {
                    // Removing shifts later entries down one place, so i-- makes the loop look at
                    // the same index again instead of skipping the next id.
                    ownedPersisitentIabItems.Remove(currItemID);
                    i--;

                    // The Contains check keeps the queue free of duplicates when the store already
                    // reported the same id.
                    if (!reportedOwnedIabTtemsToRedeliver.Contains(currItemID))
                    {
                        reportedOwnedIabTtemsToRedeliver.Add(currItemID);
                    }

                    if (_debug)
                    {
                        DebugController.LogWarning("User owns In-App purchase '" + currItemID + "' but at least one item of it is not owned by him, so initializing redelivering of '" + currItemID + "' now!");
                    }
                }
            }
        }

        // Counts the whole queue, not just the ids added by this call.
        return reportedOwnedIabTtemsToRedeliver.Count > 0;
    }


	// Update is called once per frame
	private void Update ()
	{
	    // Drains the restore queue one item per trigger, because the flag is cleared before
	    // delivery. When the feedback screen opened by ApplyItem reports its close through
	    // IABFeedbackGuiClosed, StartRedeliverIabItemsNow re-arms the flag 0.5 s later.
	    if (canRedeliverOwnedIabItems)
	    {

            if (reportedOwnedIabTtemsToRedeliver.Count > 0)
	        {
                IsRestoringPurchases = true;
                canRedeliverOwnedIabItems = false;

                // Items leave in the order they were queued: with ["a","b"], the first trigger
                // delivers "a" and leaves ["b"], with IsRestoringPurchases still true.
                string productId = reportedOwnedIabTtemsToRedeliver[0];

                if (_debug)
	            {
                    DebugController.Log("IABItem " + productId + " reported as owned by the player, redelivering right now!");
	            }

                RedeliverIabItem(productId);

                // Removed after RedeliverIabItem returns; Remove drops the first match, which is
                // this index-0 entry.
                reportedOwnedIabTtemsToRedeliver.Remove(productId);

                // The last item has been delivered, so restoring ends and later
                // StartRedeliverIabItemsNow calls are ignored until a new restore begins
                // delivering.
                if (NumberOfItemsToRestoreInQueue == 0)
                {
                    IsRestoringPurchases = false;
                    canRedeliverOwnedIabItems = false;
                }
	        } else
	        {
	            // Armed while the queue is empty: the flag is simply cleared and
	            // IsRestoringPurchases keeps its value.
	            canRedeliverOwnedIabItems = false;
	        }

          

	    }
	}



    // ALL INAPPS =========================================================================================
#region ALL IABS
    

	#region Billing Support

    /// <summary>
    /// Callback used on billing supported - for Android only.
    /// </summary>
    /// <param name="supported"></param>
    private void OnGoogleBillingSupported(bool supported, string response = null)
    {
        // Stored before the response is decoded, so the flag is kept even when response is null or
        // unrecognised.
        iabSupported = supported;

        string responseText = String.Empty;

        if (response != null)
        {
            // Maps billing response codes to constant names for logging only; a code not listed,
            // such as "2", leaves responseText empty.
            switch (response)
            {
                case "0":
                    responseText = "BILLING_RESPONSE_RESULT_OK";
                    break;
                case "1":
                    responseText = "BILLING_RESPONSE_RESULT_USER_CANCELED";
                    break;
                case "3":
                    responseText = "BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE";
                    break;
                case "4":
                    responseText = "BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE";
                    break;
                case "5":
                    responseText = "BILLING_RESPONSE_RESULT_DEVELOPER_ERROR";
                    break;
                case "6":
                    responseText = "BILLING_RESPONSE_RESULT_ERROR";
                    break;
                case "7":
                    responseText = "BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED";
                    break;
                case "8":
                    responseText = "BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED";
                    break;
            }
        }

        // Both branches only log; the result reaches callers through iabSupported.
        if (!supported)
        {
            if(_debug)
            {
                DebugController.Log("* IAP is not supported :(");
                DebugController.Log("** responseId: " + response);
                DebugController.Log("** response: " + responseText);
            }
        }
        else
        {
            if (_debug)
            {
                DebugController.Log("* Great, IAP is supported on your device!");
                DebugController.Log("** responseId: " + response);
                DebugController.Log("** response: " + responseText);
            }
        }
        
    }

    /// <summary>
    /// Logs only; subscription support is not stored anywhere.
    /// </summary>
    private void OnSubscriptionSupported(bool supported, string response)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnSubscriptionSupported: supported -> " + supported + ", response -> " + response );
        }
        
    }

	

	#endregion BIlling Support
	
	#region Purchase Completed

    private void OnGooglePurchaseCompleted(GoogleIABReceipt receipt)
    {
        // A null receipt is dropped silently, leaving tryToPurchase set and showing no feedback.
        if (receipt == null) return;
        

        if (_debug)
            DebugController.Log(GetType() + " - OnPurchaseCompleted Fired. { \n" +
                              "  sku -> " + receipt.sku + ", \n" +
                              "  purchaseTime -> " + receipt.purchaseTime + ", \n" +
                              "  orderId -> " + receipt.orderId + ", \n" +
                              "  purchaseToken -> " + receipt.purchaseToken + ", \n" +
                              "  purchaseState -> " + receipt.purchaseState + ", \n" +
                              "  packageName -> " + receipt.packageName + ", \n" +
                              "  originalJson -> " + receipt.originalJson + ", \n" +
                              "  developerPayload -> " + receipt.developerPayload + ", \n" +
                              "  data -> " + receipt.data + "\n}\n");


        if (_debug)
            DebugController.Log("You should check the receipt now!");
        
        // A receipt without an sku is ignored after logging.
        if (receipt.sku != null)
        {
            // purchaseState is a string. "0" continues to the granting code below; "1", "2" and
            // any other value fail the purchase, clear tryToPurchase and return.
            switch (receipt.purchaseState)
            {
                // With ForceServerVerification set, this case does nothing more here; the grant
                // then comes from OnGoogleReceiptPosted once the server response arrives.
                case "0":
                    if(_debug)
                        DebugController.Log("PurchaseState 0: purchased");

                    // if the user has been successfully billed, now check the receipt and give him his stars
                    if (ForceServerVerification)
                    {
                        // Going to the OnReceiptPosted if successfull
                    }
                    break;

                case "1":
                    if (_debug)
                        DebugController.Log("PurchaseState 1: canceled");
                    SetIABFeedback(false, new IabResult(){ProductId = receipt.sku});
                    tryToPurchase = string.Empty;
                    return;

                case "2":
                    if (_debug)
                        DebugController.Log("PurchaseState 3: refunded");
                    SetIABFeedback(false, new IabResult() { ProductId = receipt.sku }); 
                    tryToPurchase = string.Empty;
                    return;

                default:
                    if (_debug)
                        DebugController.Log("Unknown PurchaseState: " + receipt.purchaseState);
                    SetIABFeedback(false, new IabResult() { ProductId = receipt.sku });
                    tryToPurchase = string.Empty;
                    return;
            }

            // Granting path when no server check is forced: the receipt time becomes the
            // purchaseTime handed to OnInappItemPurchased, and then the content is applied.
            if (!ForceServerVerification)
            {
                purchaseTime = ConvertDateTime(receipt.purchaseTime);

                ApplyItem(receipt.sku, isRestore: false, receiptData: receipt.data, sendSalesEvent: true);


                // The "PayingUser" key marks that a real-money purchase has completed, so
                // ShopFirstIAPFinished is logged once per install; Purchase reads the same key for
                // its exchange analytics.
                if (!PlayerPrefs.HasKey("PayingUser"))
                {
                    AnalyticsController.Instance.LogEvent("ShopFirstIAPFinished", "Product", receipt.sku, true);
                    PlayerPrefs.SetInt("PayingUser", 1);
                    PlayerPrefs.Save();
                }

                AnalyticsController.Instance.LogEvent("ShopIAPFinished", "Product", receipt.sku, true);

                // The revenue event needs a price and a currency; without a catalogue entry the
                // content is still granted, but no revenue is tracked.
                IABItem item = GetItemInfo(receipt.sku);

                if (item == null)
                    return;


                //Adjust Revenue Event
                string currencyCode = CurrencyUnicodeSymbolToCode(item.Currency);

                // Handling when symbol could not be read!

                if (string.IsNullOrEmpty(currencyCode))
                {
                    // CurrencyUnicodeSymbolToCode returns an empty string for unlisted
                    // multi-character symbols and null for unknown single characters; in both
                    // cases the raw store currency string is sent instead.
                    currencyCode = item.Currency;
                }

                // The revenue is the price from GetItemInfo, which on Android is the store price
                // merged into the catalogue entry.
                AdjustEvent purchaseEvent = new AdjustEvent("YOUR_ADJUST_REVENUE_EVENT_TOKEN");
                purchaseEvent.setRevenue(item.Price, currencyCode);

                Adjust.trackEvent(purchaseEvent);
            }
        }
    }

    /// <summary>
    /// Handled like any other failure: error feedback is shown and the pending sku is cleared.
    /// </summary>
    private void OnPurchaseCancelledByGoogle(string sku)
    {
        if(_debug)
        {
            DebugController.Log(GetType() + " - OnPurchaseCancelledByGoogle: sku -> " + sku);
        }
        SetIABFeedback(false, new IabResult() { ProductId = sku });
        tryToPurchase = string.Empty;
    }

    #endregion Purchase Completed

    #region Receipt Posted

    private void OnGoogleReceiptPosted(string response)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnReceiptPosted Fired. Server Response: " + response);
        }

        // Only the forced-verification flow acts on the server response.
        if (!ForceServerVerification) return;

        // The Google callback carries no sku, so the id stored by Purchase is used; a response
        // that arrives with nothing pending is ignored.
        if (!String.IsNullOrEmpty(tryToPurchase))
            OnReceiptPosted(tryToPurchase, response);
    }

    private void OnFailedToPostReceipt(string err)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnFailedToPostReceipt Fired. Err: " + err);
        }

        if (!ForceServerVerification) return;

        // Hides the Prime31 Etcetera progress dialog before the error screen opens.
        Prime31.EtceteraAndroid.hideProgressDialog();

        if (!String.IsNullOrEmpty(tryToPurchase))
            SetIABFeedback(false, new IabResult() { ProductId = tryToPurchase });
        tryToPurchase = string.Empty;
    }

    /// <summary>
    /// if(ForceServerVerification == false)
    ///     callback is not needed
    /// 
    /// if(ForceServerVerification == true)
    ///     if success
    ///         ApplyItem()
    ///     else
    ///         reset tryToPurchase
    /// 
    /// </summary>
    /// <param name="productID"></param>
    /// <param name="response"></param>
    private void OnReceiptPosted(string productID, string response)
    {
        // Guarded here too, because both OnAppleReceiptPosted and OnGoogleReceiptPosted lead to
        // this method.
        if(!ForceServerVerification) { return; }

        // 1. Test if whether success == status=1560

        JSONObject j = new JSONObject(response);
        int status = 0;

        j.GetField(out status, "status", 0);

        // The dialog is hidden before either outcome opens its feedback screen.
        Prime31.EtceteraAndroid.hideProgressDialog();

        // Only a status of exactly 1560 grants the item, with empty receipt data; any other value,
        // including the initial 0, shows the error screen.
        if (status == 1560)
        {
            // 2. apply purchased items
            ApplyItem(productID, isRestore: false, receiptData: String.Empty);
        }
        else
        {
            SetIABFeedback(false, new IabResult() { ProductId = productID });
        }
    }

    #endregion

    #region Apple Events

    /// <summary>
    /// Apple counterpart of OnGoogleBillingSupported; it stores the flag the same way.
    /// </summary>
    private void OnAppleBillingSupported(bool supported)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnIAPSupported: supported -> " + supported);
        }
        iabSupported = supported;
    }

    private void OnApplePurchaseCompleted(AppleIAPReceipt receipt)
    {
        if (receipt == null) return;

        if (_debug)
        {
            DebugController.Log("*** OnApplePurchaseCompleted(receipt) fired!");
        }

        // Logged even when _debug is off.
        DebugController.Log(GetType() + " - OnPurchaseCompleted Fired. { \n" +
                              "productId -> " + receipt.productId + ", \n" +
                              "transactionDate -> " + receipt.transactionDate + ", \n" +
                              "transactionId -> " + receipt.transactionId + ", \n" +
                              "quantity -> " + receipt.quantity + " }");

        // Same grant path as Google's state "0", but with no purchase-state check, and the Apple
        // revenue event also carries the transaction id.
        if (receipt.productId != null)
        {
            if (!ForceServerVerification)
            {
                purchaseTime = ConvertDateTime(receipt.transactionDate);

                ApplyItem(receipt.productId, isRestore: false, receiptData: receipt.data);

                if (!PlayerPrefs.HasKey("PayingUser"))
                {
                    AnalyticsController.Instance.LogEvent("ShopFirstIAPFinished", "Product", receipt.productId, true);

                    PlayerPrefs.SetInt("PayingUser", 1);
                    PlayerPrefs.Save();
                }

                AnalyticsController.Instance.LogEvent("ShopIAPFinished", "Product", receipt.productId, true);

                IABItem item = GetItemInfo(receipt.productId);

                if (item == null)
                    return;

                // Adjust Revenue Event
                string currencyCode = CurrencyUnicodeSymbolToCode(item.Currency);

                // Handling when symbol could not be read!
                if (string.IsNullOrEmpty(currencyCode))
                {
                    currencyCode = item.Currency;
                }

                AdjustEvent purchaseEvent = new AdjustEvent("YOUR_ADJUST_REVENUE_EVENT_TOKEN");

                purchaseEvent.setRevenue(item.Price, currencyCode);
                purchaseEvent.setTransactionId(receipt.transactionId);

                Adjust.trackEvent(purchaseEvent);
            }
        }

        // With forced verification this handler grants nothing; the grant depends on
        // OnAppleReceiptPosted passing the response on to OnReceiptPosted.
        if (ForceServerVerification) // Receipt Validation
        {
            // test it via server
        }
    }

    /// <summary>
    /// End of an Apple restore: shows the restore screen and arms Update, so the queue built from
    /// owned-item reports starts draining.
    /// </summary>
    private void OnCompletedTransactionsRestored()
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnCompletedTransactionsRestored() Fired.");
        }

        SetupAppForPurchaseRestore(false);

        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopRestore, null);

        canRedeliverOwnedIabItems = true;
    }

    /// <summary>
    /// A failed restore shows the error screen and leaves both the queue and the trigger untouched.
    /// </summary>
    private void OnCompletedTransactionsFailedToRestore(string err)
    {
        if(_debug)
        {
            DebugController.Log(GetType() + " - OnCompletedTransactionsFailedToRestore Fired. err -> " + err);
        }

        SetupAppForPurchaseRestore(false);
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopError, null);
    }

    private void OnAppleReceiptPosted(string productId, string response)
    {
        if(_debug)
        {
            DebugController.Log(GetType() + " - OnReceiptPosted(" + productId + ") Fired. Server Response -> " + response);
        }

        if (!ForceServerVerification) return;
        // Apple supplies the product id itself, so the response is checked against that id rather
        // than against tryToPurchase.
        OnReceiptPosted(productId, response);
    }

    /// <summary>
    /// Under forced verification a failed post counts as a failed purchase; without it this call
    /// only logs.
    /// </summary>
    private void OnReceiptFailedToPost(string productId, string response)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnReceiptFailedToPost(" + productId + ") Fired. Server Response -> " + response);
        }

        if (!ForceServerVerification) { return; }

        SetIABFeedback(false, new IabResult() { ProductId = productId });
        tryToPurchase = string.Empty;
    }

    #endregion Apple Events

    #region IabItemDataReady

    /// <summary>
    /// Logs only; GetItemInfo falls back to the DefaultIABItems entries when store data is missing.
    /// </summary>
    private void OnItemDataFailed(string err)
    {
        if (_debug)
        {
            DebugController.Log(GetType() + " - OnItemDataFailed Fired. Err -> " + err);

        }
    }

    private void OnItemDataReady()
    {
        // Runs only with _debug on, and dumps each catalogue entry's merged info and contents.
        if (!_debug) return;

        DebugController.Log("*** ItemDataReady now!");

        foreach (IABItem iab in DefaultIABItems)
        {
            IABItem info =  GetItemInfo(iab.ProductID);

            if(info == null)
            {
                DebugController.Log("No Info about " + iab.ProductID + "from API!");
                continue;
            }

            string logString = string.Empty;

            logString += "ProductID: " + info.ProductID;
            logString += "\nTitle: " + info.Title;
            logString += "\nDescription: " + info.Title;
            logString += "\nType: " + info.Type;
            logString += "\nPrice: " + info.Price;

            // An IabResult built from the item exposes its contents, such as Gold and Rubies.
            IabResult iabResult = new IabResult(info);
            logString += "\nContent: ";
            logString += "\n- Gold    : " + iabResult.Gold;
            logString += "\n- Rubies  : " + iabResult.Rubies;

            DebugController.Log(logString);
            
        }
    }   

    #endregion
    
    #region Owned Items

    /// <summary>
    /// Android report of an item the store says the player owns. It is checked and possibly queued
    /// for redelivery, but delivery waits for the trigger.
    /// </summary>
    private void OnOwnedItemReported(string sku)
    {
        if (_debug)
        {
            DebugController.Log("*** OwnedItemReported(" + sku + ") fired!");
        }

        CheckOnOwnedItemReported(sku);
    }

    /// <summary>
    /// Works better and is better in APPLE, not used in Android!
    /// </summary>
    /// <param name="receipt"></param>
    private void OnOwnedItemReported(AppleIAPReceipt receipt)
    {
        if (_debug)
        {
            DebugController.Log("*** OwnedItemReported(" + receipt.productId + ") fired!");
        }

        // Same check as the Android overload, keyed by the receipt's productId.
        CheckOnOwnedItemReported(receipt.productId);
    }

    #endregion

    #region Purchase Error

    private void OnPurchaseFailed(string productId, string error)
    {
        if (_debug)
        {
            DebugController.Log("*** OnPuchaseFailed(" + productId + ") fired!");
            DebugController.Log("Reason: " + error);
        }

        // Error feedback plus clearing the pending sku, so a late Google receipt response has
        // nothing to apply.
        SetIABFeedback(false, new IabResult() { ProductId = productId });
        tryToPurchase = string.Empty;
    }

    private void OnPurchaseCancelled(string productId)
    {
        if (_debug)
        {
            DebugController.Log(" *** OnPurchaseCancelled(" + productId + ") fired!");
        }

        SetIABFeedback(false, new IabResult() { ProductId = productId });
        tryToPurchase = string.Empty;
    }

    /// <summary>
    /// The store says the item is already owned, so its full content is granted again as a normal
    /// purchase, with feedback and statistics, rather than as a restore.
    /// </summary>
    private void OnItemAlreadyOwned(string productId)
    {
        if (_debug)
        {
            DebugController.Log("*** OnItemAlreadyOwnedItem(" + productId + ") fired!");
        }

        // lets assume the user owns what he ordered
        ApplyItem(productId, isRestore: false, receiptData: String.Empty);
    }

    #endregion

    #region Consume Items

    private void OnItemConsumed(string productId)
    {
        if (_debug)
        {
            DebugController.Log("*** OnItemConsumed(" + productId + ") fired!");
        }
        // Logged as a warning even when _debug is off.
        DebugController.LogWarning("OnItemConsumed(" + productId + ") should not fire since GoogleIAB Plugin 1.4.0 -> AutoConsum for Consumable-Items is enabled!");
    }

    private void OnItemFailedToConsume(string productId)
    {
        if (_debug)
        {
            DebugController.Log("*** OnItemFailedToConsume(" + productId + ") fired!");
        }
    }

    #endregion

    #endregion ALL IABS

#region Apply Item Content

    /// <summary>
    /// Apply bought item
    /// e.g. PlayerPrefs value or controller that items/
    /// </summary>
    /// <param name="productId">Product ID of the bought item</param>
    /// <param name="isRestore">if the purchase is restoring, special actions will be executed</param>
    /// <param name="receiptData"></param>
    /// <param name="sendSalesEvent">when Item Content need to be applied but no sales event should be send</param>
    private void ApplyItem(string productId, bool isRestore = false, string receiptData = "", bool sendSalesEvent = true)
    {
        // An item missing from DefaultIABItems cannot be applied; this warning is the only trace
        // it leaves.
        IABItem iabItem = GetItemInfo(productId);

        if(iabItem == null)
        {
            DebugController.LogWarning("Unable to apply item '" + productId + "', because IABItem is null!");
            return;
        }

        IabResult purchaseResult = new IabResult(iabItem);
        

        // A restore gives back only lasting content: gold, rubies, legions, XP and potions are
        // zeroed, while legion limit, heroes, packs and ad-free still apply.
        if (isRestore)
        {
            purchaseResult.Gold = 0;
            purchaseResult.Rubies = 0;
            purchaseResult.Legions = 0;
            purchaseResult.XP = 0;
            purchaseResult.Potions.Clear();
        }

        // Content is granted before the event, the save and the feedback below, so listeners and
        // the saved state already see it.
        GiveUserIabResultContent(purchaseResult, isRestore);

        if (_debug) DebugController.Log("Item " + productId + " successfully consumed!");

		// Fires for restores too, with purchaseTime as it was last set.
		if (OnInappItemPurchased != null) OnInappItemPurchased(productId, purchaseTime);

        // Skipped when no SaveController exists.
        if (SaveController.Instance != null) SaveController.Instance.Save();

        // Type comes from GetItemInfo, which on Android is the store's type string.
        if (iabItem.Type.Equals("non-consumable"))
        {
            ownedPersisitentIabItems.Add(productId);
            // Switches the shop view to all packages and refreshes it after the ownership change.
            GuiIabShop.Instance.SetIabShopTypeAndUpdateView(Enums.IabShopType.Packages, Enums.InappShopFilter.All, true);
        }


        // For packs, each sub-item's ApplyItem has already called this; the outer call runs last,
        // so lastPurchase ends up holding the pack itself.
        SetIABFeedback(true, purchaseResult);

        // Restored items add zeroed gold and rubies here, but their price is still added to the
        // euro total.
        inappStatistic.GoldPurchased += purchaseResult.Gold;
        inappStatistic.RubiesPruchased += purchaseResult.Rubies;
        inappStatistic.OverallMoneyInEuroSpend += GetItemPriceInEuro(iabItem.Currency, iabItem.Price);
    }

    /// <summary>
    /// Returns price for "€" or "EUR" and 0 otherwise, so a 4.99 "USD" item adds nothing.
    /// </summary>
    private float GetItemPriceInEuro(string currency, float price)
    {
        if (currency == "€" || currency == "EUR")
        {
            return price;
        }
        return 0f;
    }

    /// <summary>
    /// Each kind of content is granted only when present; zero counts and empty lists are skipped.
    /// </summary>
    private void GiveUserIabResultContent(IabResult iabResult, bool isRestore = false)
    {
        // Currency Content
        if (iabResult.Gold > 0)
        {
            Player.Instance.CurrentNation.AddGold(iabResult.Gold);
        }

        if (iabResult.Rubies > 0)
        {
            Player.Instance.AddRubies(iabResult.Rubies);
            // FirstRubiesPurchased goes from 0 to 2 on the first bought rubies. Purchase later
            // moves it from 2 to 1 when an exchange follows, so that analytics event fires once.
            if (!isRestore && PlayerPrefs.GetInt("FirstRubiesPurchased", 0) == 0)
            {
                PlayerPrefs.SetInt("FirstRubiesPurchased", 2);
                PlayerPrefs.Save();
            }
        }


        // Legions Content
        if (iabResult.Legions > 0)
        {
            LegionController.Instance.AddLegion(iabResult.Legions);
        }

        if (iabResult.LegionLimit > 0)
        {
            LegionController.Instance.IncreaseLegionLimit(iabResult.LegionLimit);
        }

        if (iabResult.XP > 0)
        {
            Player.Instance.CurrentNation.AddNationXp(iabResult.XP);
        }

        if (iabResult.Potions.Count > 0)
        {
            foreach (int potionId in iabResult.Potions)
            {
                BuffController.Instance.StartOrUpdateBuff(potionId);
            }
        }

        if (iabResult.HeroIds.Count > 0)
        {
            foreach (int id in iabResult.HeroIds)
            {
                Hero h = Player.Instance.CurrentNation.GetHeroByID(id);

                if (h != null)
                {
                    h.UnlockHero();
                    h.SetBought();
                }
            }
            
        }

        // Packs grant other catalogue items by calling ApplyItem again with the same isRestore, so
        // a restored pack also zeroes its sub-items' currency.
        if (iabResult.Packs.Count > 0)
        {
            foreach (string subContentIabSku in iabResult.Packs)
            {
                // Only a pack that lists its own sku is skipped here.
                if (subContentIabSku != iabResult.ProductId)
                    ApplyItem(subContentIabSku, isRestore, null, false);
                else
                    Debug.LogWarning("Unable to apply Content '" + subContentIabSku + "', its equal to Inapp-Item SKU -> would loop!");
            }
        }

        // Non-consumables are recorded as owned, without duplicates; pack sub-items are covered
        // too, since they also pass through ApplyItem.
        if (GetItemInfo(iabResult.ProductId).Type.Equals("non-consumable"))
        {
            string productId = iabResult.ProductId;
            if (!ownedPersisitentIabItems.Contains(productId))
            {
                ownedPersisitentIabItems.Add(productId);
            }
        }

        // Ad-free is only ever switched on here, never off.
        if (iabResult.AdFree)
        {
            IsAddFree = true;
        }
    }

    #endregion

#region Restore Purchase Callbacks

    /// <summary>
    /// Re-arms Update for the next queued item, but only during a restore.
    /// </summary>
    public void StartRedeliverIabItemsNow()
    {
        if (!IsRestoringPurchases) return;

        canRedeliverOwnedIabItems = true;
    }

    /// <summary>
    /// Both supported platforms apply the item the same way, as a restore.
    /// </summary>
    private void RedeliverIabItem(string productId)
    {
        if (_debug)
        {
            DebugController.Log("RedeliverIabItem(" + productId + ") now!");
        }

        switch (platform)
        {
            case Enums.Platform.Android:
                ApplyItem(productId, isRestore: true, receiptData: String.Empty);
                break;
            case Enums.Platform.Apple:
                ApplyItem(productId, isRestore: true, receiptData: String.Empty);
                break;
            case Enums.Platform.Unknown:
                Debug.LogError("not supported platform '" + platform + "'");
                break;
        }
    }

#endregion Restore Purchase Callbacks

#region OWNED INAPPS
    
    /// <summary>
    /// Reflects the last billing-supported callback; it is false until one arrives.
    /// </summary>
    public bool IsIabSupported()
    {
        return iabSupported;
    }

    /// <summary>
    /// Check if user is Owner of e.g. 'removeAds', 'bundle_1' etc.
    /// </summary>
    /// <returns></returns>
    public bool IsOwningPackage(string productId)
    {
        // Exact string match against the saved non-consumable list.
        return ownedPersisitentIabItems.Contains(productId);
    }

#endregion OWNED INAPPS

#region PRODUCTIDS / IabItem / IabResult GETTER in PLATFORMS

    internal IABItem GetItemInfo(string productId)
    {
        // The catalogue entry is required; without it no store data is looked up.
        IABItem defaultIabItem = GetDefaultIabItem(productId);

        if (defaultIabItem == null)
            return null;

        //Exchangeble Get via default Item
        if (defaultIabItem.Type.Equals("Exchange"))
            return defaultIabItem;

        // Exchange items have already returned above, unchanged. Otherwise store title,
        // description, price and currency replace the catalogue's, while id, icon, bonus, position
        // and tag stay from the catalogue; a store miss returns the catalogue entry itself.
        switch (platform)
        {
            case Enums.Platform.Android:
                GoogleIABItem googleApi = GoogleIAB.Instance().GetItemInfo(productId);
                if (googleApi == null)
                {
                    if (_debug)
                    {
                        DebugController.LogWarning("GetItemInfo(" + productId + ") returned null, return Default item");
                    }
                    return defaultIabItem;
                }
                // The Android result takes its Type from the store, while the Apple one below
                // keeps the catalogue Type.
                return new IABItem()
                       {
                           ProductID = defaultIabItem.ProductID,
                           IabCategory = IABController.GetProductIDCategory(productId),
                           Title = googleApi.title,
                           Description = googleApi.description,
                           Price = googleApi.price,
                           Type = googleApi.type,
                           Currency = googleApi.currency,
                           ShopIcon = defaultIabItem.ShopIcon,
						   Bonus = defaultIabItem.Bonus,
                           Position = defaultIabItem.Position,
                           Tag = defaultIabItem.Tag
                       };
            case Enums.Platform.Apple:
                AppleIAPItem appleApi = AppleIAP.Instance().GetItemInfo(productId);
                if (appleApi == null)
                {
                    if (_debug)
                    {
                        DebugController.LogWarning("GetItemInfo(" + productId + ") returned null, return default item");
                    }
                    return defaultIabItem;
                }
                return new IABItem()
                {
                    ProductID = defaultIabItem.ProductID,
                    IabCategory = IABController.GetProductIDCategory(productId),
                    Title = appleApi.title,
                    Description = appleApi.description,
                    Price = appleApi.price,
                    Type = defaultIabItem.Type,
                    Currency = appleApi.currency,
                    ShopIcon = defaultIabItem.ShopIcon,
					Bonus = defaultIabItem.Bonus,
                    Position = defaultIabItem.Position,
                    Tag = defaultIabItem.Tag
                };
            // An unknown platform logs a warning on every call and uses the catalogue entry.
            default:
                DebugController.LogWarning("GetItemInfo() platform not defined, return default IabItem!");
                return defaultIabItem;
        }
    }


    /// <summary>
    /// Returns one entry per catalogue item, in catalogue order, each merged with store data when
    /// that is available.
    /// </summary>
    internal List<IABItem> GetInfoListForIABItems()
    {
        List<IABItem> _iabItems = new List<IABItem>();
        foreach (IABItem iabItem in DefaultIABItems)
        {
            IABItem iabApi = GetItemInfo(iabItem.ProductID);

            if (iabApi != null)
            {
                _iabItems.Add(iabApi);
            } else
            {
                _iabItems.Add(iabItem);
            }
            
        }
        return _iabItems;
    }

    internal List<IABItem> GetInAppProductListOfIabCategory(Enums.IABCategory iabCategory)
    {
        List<IABItem> list = new List<IABItem>();

        // Buff categories other than InappBuff, recognised by a name starting with "Buff", come
        // from BuffController instead of the catalogue.
        if (iabCategory != Enums.IABCategory.InappBuff && iabCategory.ToString().StartsWith("Buff"))
        {
            return BuffController.Instance.GetBuffListAsIabItemCategory(iabCategory);
        }

        foreach (IABItem iabItem in DefaultIABItems)
        {
            if (iabItem.IabCategory != iabCategory) continue;

            IABItem iabApi = GetItemInfo(iabItem.ProductID);

            // Entries keep catalogue order.
            list.Add(iabApi);
        }
        return list;
    }

    /// <summary>
    /// Amount of what you get for this product: Gold, Rubies etc.
    /// </summary>
    /// <param name="productId"></param>
    /// <returns></returns>
    public int GetAmount(string productId)
    {
        // The amount is the integer first word of the item's description, so "500 Gold" gives 500.
        // Int32.Parse throws FormatException if that word is not a number, and -1 means the item
        // was not found.
        IABItem iabApi = GetItemInfo(productId);

        if (iabApi == null)
        {
            iabApi = GetDefaultIabItem(productId);
            if (iabApi == null) return -1;
        }

        string[] values = iabApi.Description.Split(' ');
        if (values.Length > 0)
        {
            return Int32.Parse(values[0]);
        }

        return -1;
    }

    /// <summary>
    /// Takes the description from store data when present, otherwise from the catalogue, otherwise
    /// returns an empty string.
    /// </summary>
    private string GetDiscription(string productId)
    {
        IABItem iabApi = GetItemInfo(productId);

        if (iabApi == null)
        {
            iabApi = GetDefaultIabItem(productId);
            if (iabApi == null) return string.Empty;
        }

        return iabApi.Description;
    }

    /// <summary>
    /// Returns the percentage a coin or karma pack saves over buying its amount at the small pack's
    /// unit price, rounded to a multiple of five. It returns null for other ids or missing items.
    /// </summary>
    public string GetSale(string productId)
    {
        string iabSmallPackagePostFixSku = null;

        // Substring match: any id containing "coinpack" is compared with the coin small pack, and
        // that check comes before "karmapack".
        if (productId.Contains("coinpack"))
        {
            iabSmallPackagePostFixSku = "coinpack";
        } else if (productId.Contains("karmapack"))
        {
            iabSmallPackagePostFixSku = "karmapack";
        } else
        {
            DebugController.LogWarning("Wrong usage of IABController.GetSale(prodictId): Only use this for coinpacks or karmapacks!");
            return null;
        }


        // The small pack's id is built from a fixed prefix, the pack kind and ".small".
        IABItem small = GetItemInfo("seldarix." + iabSmallPackagePostFixSku + ".small");
        if (small == null)
        {
            small = GetDefaultIabItem("seldarix." + iabSmallPackagePostFixSku + ".small");
            if (small == null)
            {
                DebugController.LogWarning("Unable to GetItemInfo("+iabSmallPackagePostFixSku+".small) in IABController.GetSale(" + productId + ")");
                return null;
            }
        }

        IABItem product = GetItemInfo(productId);

        if (product == null)
        {
            product = GetDefaultIabItem(productId);
            if (product == null)
            {
                DebugController.LogWarning("Unable to GetItemInfo(" + productId + ") in IABController.GetSale(" + productId + ")");
                return null;
            }
        }

        // Example: a unit value of 0.01 and an amount of 500 give an upper price of 5.00; at a
        // price of 3.99 the ratio is about 1.253, the sale 25.3, rounded to "25".
        int amount = GetAmount(productId);
        // GetCoinValue returns -1 when it finds no item, which makes both the upper price and the
        // sale negative.
        double valueSmall = GetCoinValue(iabSmallPackagePostFixSku +".small");
        double smallItemBasedUpperPrice = amount * valueSmall;

        try
        {
            double sale = smallItemBasedUpperPrice / product.Price;


            // Ratio minus one as a percentage, so 1.25 becomes 25.
            sale = (sale - 1) * 100;
            return RoundSaleValue(sale);
        }
        catch (Exception e)
        {
            Debug.LogError("Something went wrong calculating the sale amount!");
            DebugController.Log(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Truncates, then rounds to the nearest multiple of five: 37.8 becomes 37 and then "35", and
    /// 38.2 becomes 38 and then "40". For negatives C# % keeps the dividend's sign, so -7 gives
    /// remainder -2 and "-5".
    /// </summary>
    private string RoundSaleValue(double sale)
    {
        int iSale = (int) sale;
        int remainder = iSale%5;
        int iRoundFactor = (iSale - remainder)/5;
        if (remainder > 2) iRoundFactor++;

        return (iRoundFactor*5).ToString();
    }

    /// <summary>
    /// Price per unit: the price divided by the amount from GetAmount, so 0.99 for 100 gives
    /// 0.0099; -1 if no item is found.
    /// </summary>
    private double GetCoinValue(string productId)
    {
        IABItem iabApi = GetItemInfo(productId);

        if (iabApi == null)
        {
            iabApi = GetDefaultIabItem(productId);
            if (iabApi == null)
            {
                DebugController.LogWarning("Unable to GetItemInfo(" + productId + ") in IABController.GetCoinValue(+"+productId+")");
                return -1;
            }
        }

        int amount = GetAmount(productId);
        return iabApi.Price/amount;
    }

    #endregion

    #region Touch Functions & Purchase Functions

    /// <summary>
    /// Starts a purchase. Exchange items are paid in rubies and applied at once; everything else
    /// goes to the platform store and finishes later in the completion or failure callbacks.
    /// </summary>
    internal void Purchase(string productId)
    {
        IABItem iabItem = GetItemInfo(productId);
        if (iabItem == null)
        {
            Debug.LogWarning("Unable to get IABItem-Info of productId '"+ productId +"', about purchase!");
            return;
        }

        // Set before both paths; OnInappItemPurchased carries this value for exchanges.
        purchaseTime = DateTime.Now;
        
        // Stored so that callbacks without an sku, such as the Google receipt ones, know what is
        // pending; the failure paths clear it.
        tryToPurchase = productId;

        // GetItemInfo returns the catalogue entry for Exchange items, so Price here is a rubies
        // amount.
        if (iabItem.Type == "Exchange")
        {
            // The price is cast to int, so an item priced at 49.9 rubies is checked and charged as
            // 49.
            if (!Player.Instance.HasEnoughRubies((int)iabItem.Price))
            {
                // The feedback screen gets a rubies Reward holding the truncated price.
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, (int)iabItem.Price));
                return;
            }
            
            
            // Rubies are taken before the content is applied, and ApplyItem runs with default
            // arguments, as a normal non-restore purchase.
            Player.Instance.RemoveRubies((int)iabItem.Price);
            ApplyItem(productId);
			AnalyticsController.Instance.LogEvent("ShopExchanged", "Product", productId, true);
            // Fires ShopPurchasedAfterRubies once for a paying user whose first ruby purchase set
            // the flag to 2; setting it to 1 stops any further events.
            if (PlayerPrefs.GetInt("PayingUser", 0) != 0 && PlayerPrefs.GetInt("FirstRubiesPurchased", 0) > 1)
            {
                AnalyticsController.Instance.LogEvent("ShopPurchasedAfterRubies", "Product", productId, true);
                PlayerPrefs.SetInt("FirstRubiesPurchased", 1);
                PlayerPrefs.Save();
            }
            return;
        }

        AnalyticsController.Instance.LogEvent("ShopIAPStarted", "Product", productId, true);

        //Adjust event
        AdjustEvent purchaseEvent = new AdjustEvent("YOUR_ADJUST_PURCHASE_STARTED_EVENT_TOKEN");
        Adjust.trackEvent(purchaseEvent);

        // An unknown platform throws ArgumentOutOfRangeException after the analytics and Adjust
        // events have already been sent.
        switch (platform)
        {
            case Enums.Platform.Android:
                if (_debug) DebugController.Log("Start purchase of " + productId);
                    GoogleIAB.Instance().Purchase(productId);
                break;
            case Enums.Platform.Apple:
                if (_debug) DebugController.Log("Start purchase of " + productId);
                    AppleIAP.Instance().Purchase(productId);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    
    /// <summary>
    /// The Google value is divided by 100, so 199 becomes 1.99; the Apple value is returned
    /// unchanged, and any other platform throws.
    /// </summary>
    internal float GetItemPrice(string productId)
    {
        switch (platform)
        {
            case Enums.Platform.Android:
                return GoogleIAB.Instance().GetItemPrice(productId)/100f;
            case Enums.Platform.Apple:
                return AppleIAP.Instance().GetItemPrice(productId);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    [Obsolete("Since GoogleIAB Plugin 1.4.0 will be an AutoConsume of consumable items!")]
    internal void Consume(string productId)
    {
        switch (platform)
        {
            case Enums.Platform.Android:
                if (_debug) DebugController.Log("Try to consume item " + productId + "...");
                    GoogleIAB.Instance().Consume(productId);
                break;
            // Apple has no consume call; this case returns without doing anything.
            case Enums.Platform.Apple:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    internal GoogleIABPurchaseInfo GetPurchaseInfo(string productId)
    {
        switch (platform)
        {
            case Enums.Platform.Android:
                GoogleIAB.Instance().GetPurchaseInfo(productId);
                break;
            case Enums.Platform.Apple:
                return null;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return null;
    }

    #endregion

    #region Restore Functions

    /// <summary>
    /// Entry point of a restore. The integrity check first queues saved non-consumables whose
    /// content is missing, then the platform path decides when Update may start delivering.
    /// </summary>
    internal void RestoreCompletedTransactions()
    {
        if (_debug) DebugController.Log("Start Restoring completed Transactions...");
        bool hasToRestorePurchases = CheckItemInpappPurchaseIntegrity();
        switch (platform)
        {
            case Enums.Platform.Android:
                // On Android the queue already holds everything to redeliver, so the coroutine
                // only waits and then arms delivery if anything is queued.
                StartCoroutine(DoAndroidRestorePurchases(hasToRestorePurchases));
                break;
            case Enums.Platform.Apple:
                DoAppleRestorePurchases();
                break;
            default:
                DebugController.LogWarning("Restoring purchases on platform " + Application.platform + " is currently not supported!");
                break;
        }
    }

    /// <summary>
    /// An Apple restore finishes through OnCompletedTransactionsRestored or
    /// OnCompletedTransactionsFailedToRestore, which either arm delivery or show an error.
    /// </summary>
    private void DoAppleRestorePurchases()
    {
        SetupAppForPurchaseRestore(true);
        AppleIAP.Instance().RestoreCompletedTransactions();
    }

    private IEnumerator DoAndroidRestorePurchases(bool hasToRestorePurchases)
    {
        // Delivery can start no earlier than 0.5 s after the restore was requested.
        yield return new WaitForSeconds(0.5f);

        if (!hasToRestorePurchases)
        {
            DebugController.Log("... nothing to restore!");
            yield break;
        }
        // Update starts draining the queue on its next frame.
        canRedeliverOwnedIabItems = true;
    }

    /// <summary>
    /// When the player lacks a reported item's content, removes it from the saved owned list and
    /// queues it for redelivery; otherwise it only logs.
    /// </summary>
    private void CheckOnOwnedItemReported(string productId)
    {
        if (!IsUserOwningContentFromIabPurchase(productId))
        {
            if (ownedPersisitentIabItems.Contains(productId))
            {
                ownedPersisitentIabItems.Remove(productId);
            }

            if (!reportedOwnedIabTtemsToRedeliver.Contains(productId))
            {
                reportedOwnedIabTtemsToRedeliver.Add(productId);
            }

            if (_debug)
            {
                DebugController.LogWarning("Reported IAB item '" + productId + "' is not available to the player, so need restore it!");
            }
        } else
        {
            if (_debug)
            {
                DebugController.Log("As owned reported IAB item '" + productId + "' is already available to the player, no need to restore!");
            }
        }
    }

    /// <summary>
    /// Returns false before InitAwake has run. After that every branch returns true, including for
    /// an id missing from the catalogue, so CheckOnOwnedItemReported takes its logging branch.
    /// </summary>
    public bool IsUserOwningContentFromIabPurchase(string productId)
    {
        if (!isInitialized)
        {
            return false;
        }

        IabResult result = GetIabResultFromProductId(productId);
        if (result == null) return true; // with error correction applying would get endless

        if (result.HeroIds.Count == 0)
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// Starts the coroutine below; the call itself returns at once.
    /// </summary>
    private void SetupAppForPurchaseRestore(bool isRestoring)
    {
        StartCoroutine(ExecuteSetupAppForPurchaseRestore(isRestoring));
    }

    /// <summary>
    /// Yields 0.5 s when isRestoring is true and ends at once otherwise.
    /// </summary>
    private IEnumerator ExecuteSetupAppForPurchaseRestore(bool isRestoring)
    {
        if (isRestoring)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    // DEBUG FUNCTIONS =====================================
    #region DEBUGGING

    [ContextMenu("Simulate Android ReportedItems")]
    private void SimulateAndroidReportedItems()
    {
        // Editor context-menu helper that reports every Special-category item as owned, feeding
        // the same check as a real Android report.
        List<IABItem> specialInapps = GetInAppProductListOfIabCategory(Enums.IABCategory.Special);
        foreach (IABItem specialInapp in specialInapps)
        {
            OnOwnedItemReported(specialInapp.ProductID);
        }
    }

    /// <summary>
    /// Simulates an Apple restore: after 3 s it reports each Special item as an owned receipt, then
    /// runs the completed-restore handler that arms delivery.
    /// </summary>
    private IEnumerator SimulatePurchaseRestoreSuccess()
    {
        yield return new WaitForSeconds(3);

        List<IABItem> specialInapps = GetInAppProductListOfIabCategory(Enums.IABCategory.Special);
        foreach (IABItem specialInapp in specialInapps)
        {
            OnOwnedItemReported(new AppleIAPReceipt(){productId = specialInapp.ProductID});
        }
        OnCompletedTransactionsRestored();
    }

    [ContextMenu("Simulate ReportOwnedItem removed from app")]
    private void SimulateReportOwnedItemRemoved()
    {
        // Reports a single fixed sku as owned, through the Android path.
        OnOwnedItemReported("seldarix.special.minigames");
    }

    #endregion
        
    
#endregion RESTROE FUNCTIONS

#region IAB SCREEN INTERFACE
    /// <summary>
    /// Returns the last result passed to SetIABFeedback, which is null before any purchase attempt.
    /// </summary>
    public IabResult GetResultOfLastPurchase()
    {
        return lastPurchase;
    }

    public bool WasLastPurchaseSuccessful()
    {
        return lastPurchaseWasSuccessful;
    }

    /// <summary>
    /// Records the outcome, then opens ShopBought with the merged item info on success, or
    /// ShopError with no data on failure.
    /// </summary>
    private void SetIABFeedback(bool success, IabResult iabResult)
    {
        lastPurchase = iabResult;
        lastPurchaseWasSuccessful = success;

        if (success)
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopBought, GetItemInfo(iabResult.ProductId));
        } else
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopError, null);
        }
    }

    /// <summary>
    /// Called when the feedback screen closes. The 0.5 s Invoke delays re-arming restore delivery,
    /// and StartRedeliverIabItemsNow ignores the call outside a restore.
    /// </summary>
    public void IABFeedbackGuiClosed()
    {
        Invoke("StartRedeliverIabItemsNow", 0.5f);
    }


#endregion IAB SCREEN INTERFACE

#region STATIC FUNCTIONS

    /// <summary>
    /// The category is the id's second dot-separated part, matched against lowercased enum names,
    /// so "x.special.y" gives Special. That part must already be lowercase, an id without a dot
    /// throws IndexOutOfRangeException, and no match gives Unknown.
    /// </summary>
    public static Enums.IABCategory GetProductIDCategory(string productId)
    {
        string[] productIdSplits = productId.Split('.');

        foreach (Enums.IABCategory category in (Enums.IABCategory[]) Enum.GetValues(typeof(Enums.IABCategory)))
        {
            if (category.ToString().ToLower().Equals(productIdSplits[1]))
            {
                return category;
            }
        }
        return Enums.IABCategory.Unknown;
    }

    /// <summary>
    /// Returns currency code for a given local currency symbol
    /// US$9.99,  - NOT RECOMMENDED, only returns $
    /// S$13,30
    /// £14, - NOT RECOMMENDED, only returns £
    /// ₹200,19
    /// </summary>
    public static string CurrencyUnicodeSymbolToCode(string currencySymbol)
    {
        // Fixed multi-character symbols and codes are checked first; any other input longer than
        // one character, such as "US$", returns an empty string.
        if (currencySymbol.Equals("CHF")) { return "CHF"; }
        if (currencySymbol.Equals("руб") || currencySymbol.Equals("RUB")) { return "RUB"; }
        if (currencySymbol.Equals("R$") || currencySymbol.Equals("BRL")) { return "BRL"; }
        if (currencySymbol.Equals("NZ$") || currencySymbol.Equals("NZD")) { return "NZD"; }

        char[] chars = currencySymbol.ToCharArray();
        if (chars.Length == 1)
        {
            // Single characters are mapped by code point in the char overload, which returns null
            // when unknown; callers treat empty and null alike through IsNullOrEmpty.
            return CurrencyUnicodeSymbolToCode(chars[0]);
        }
        return string.Empty;
    }

    /// <summary>
    /// Only three code points are known; anything else returns null.
    /// </summary>
    public static string CurrencyUnicodeSymbolToCode(char currencySymbol)
    {
        switch ((int)currencySymbol)
        {
            case 8364: return "EUR";
            case 36: return "USD";
            case 163: return "GBP";
            default: return null;
        }
    }

    /// <summary>
    /// Turns Google purchase states into words; an unknown state becomes "unknown." followed by the
    /// value, for example "unknown.4".
    /// </summary>
    private string GooglePurchaseStateToText(string purchaseState)
    {
        switch (purchaseState)
        {
            case "0": return "purchased";
            case "1": return "canceled";
            case "2": return "refunded";
            default: return "unknown." + purchaseState;
        }
    }


    #endregion STATIC FUNCTIONS

#region GETTER/SETTER and other FUNCTIONS 

    

    /// <summary>
    /// Linear search by exact, case-sensitive id; if ids repeat, the first match wins.
    /// </summary>
    private IABItem GetDefaultIabItem(string productID)
    {
        // We could optimize this by caching the default items rather than
        // searching in the IABItem list every time the caller wants to do an IAP
        foreach(IABItem i in DefaultIABItems)
        {
            if (i.ProductID == productID){
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the id is not in the catalogue; each caller decides how to treat that
    /// case.
    /// </summary>
    public IabResult GetIabResultFromProductId(string productId)
    {
        IABItem iabItem = GetItemInfo(productId);
        if (iabItem == null) return null;
        IabResult iabResult = new IabResult(iabItem);
        return iabResult;
    }

    public string GetInfoBarText(Enums.IabItemTag tagname, int amount = 0)
    {
        // A tag without a case below keeps this key, which Localize returns unchanged.
        string resText = "<undefined>";
        switch (tagname)
        {
            case Enums.IabItemTag.None:
                return string.Empty;


            case Enums.IabItemTag.BestPrice:
                resText = "inapp.info.bestPrice";
                break;
            case Enums.IabItemTag.Popular:
                resText = "inapp.info.popular";
                break;
            case Enums.IabItemTag.Save:
                resText = "inapp.info.save";
                break;
            case Enums.IabItemTag.Bonus:
                resText = "inapp.info.bonus";
                break;
            case Enums.IabItemTag.Gifted:
                resText = "inapp.info.legions.gifted";
                break;
        }

        string res = Localize(resText);

        // Example: Bonus with amount 20 gives "+ 20% Bonus!"; texts without the placeholder stay
        // as they are.
        return res.Replace("<amount>", amount.ToString());
    }

    /// <summary>
    /// Fixed text table keyed like localisation keys; an unknown key comes back as given.
    /// </summary>
    private string Localize(string key)
    {
        switch (key)
        {
            case "inapp.info.legions.gifted":
                return "<amount> Legionen geschenkt!";
            case "inapp.info.bonus":
                return "+ <amount>% Bonus!";
            case "inapp.info.bestPrice":
                return "Beste Preis-Leistung";
            case "inapp.info.popular":
                return "Beliebt";
            case "inapp.info.save":
                return "Spare <amount>%";
            default:
                return key;
        }
    }


#endregion GETTER/SETTER and other FUNCTIONS 

#region [TESTING]

    /// <summary>
    /// Editor helper that copies catalogue ids into the store agents: Apple gets every non-Exchange
    /// id, Google gets the ids split by type, and unlisted types are left out.
    /// </summary>
    [ContextMenu("Update Apple and Google Inapp-Store Agent ProductIds")]
    private void UpdateInappStoreAgents()
    {
        GameObject go = transform.root.gameObject;
        GoogleIABAgent googleAgent = go.GetComponentInChildren<GoogleIABAgent>() as GoogleIABAgent;
        AppleIAPAgent appleAgent = go.GetComponentInChildren<AppleIAPAgent>() as AppleIAPAgent;
        IABController iabController = go.GetComponentInChildren<IABController>() as IABController;

        List<string> consumables = new List<string>();
        List<string> nonconsumables = new List<string>();
        List<string> subscriptions = new List<string>();

        //Define
        if (iabController != null)
        {
            foreach (IABItem iabItem in iabController.DefaultIABItems)
            {
                // Types other than the four listed are dropped without a warning.
                switch (iabItem.Type)
                {
                    case "consumable":
                        consumables.Add(iabItem.ProductID);
                        break;
                    case "non-consumable":
                        nonconsumables.Add(iabItem.ProductID);
                        break;
                    case "subscription":
                        subscriptions.Add(iabItem.ProductID);
                        break;
                    case "Exchange":
                        break;
                }                
            }

            if (appleAgent != null)
            {
                List<string> toAssign = new List<string>();
                for (int i = 0; i < DefaultIABItems.Count; i++)
                {
                    if (DefaultIABItems[i].Type.Equals("Exchange")) continue; // exchange list arent purchasabble in the app store
                    toAssign.Add(DefaultIABItems[i].ProductID);
                }

                appleAgent.productIds = new string[toAssign.Count];
                appleAgent.productIds = toAssign.ToArray ();
            }

            //Assign
            if (googleAgent != null)
            {
                // Each array is sized from its list and then filled in the same order.
                googleAgent.consumableProductSkus = new string[consumables.Count];
                googleAgent.nonconsumableProductSkus = new string[nonconsumables.Count];
                googleAgent.subscriptionProductSkus = new string[subscriptions.Count];

                for (int i = 0; i < consumables.Count; i++)
                {
                    googleAgent.consumableProductSkus[i] = consumables[i];
                }

                for (int i = 0; i < nonconsumables.Count; i++)
                {
                    googleAgent.nonconsumableProductSkus[i] = nonconsumables[i];
                }

                for (int i = 0; i < subscriptions.Count; i++)
                {
                    googleAgent.subscriptionProductSkus[i] = subscriptions[i];
                }
            }
        }
    }
#endregion TESTING    

#region SAVE AND LOAD

    /// <summary>
    /// Saved non-consumable ids. ApplyItem fills the list, restore checks prune it, IsOwningPackage
    /// reads it, and SaveValues and LoadValues persist it.
    /// </summary>
    private List<string> ownedPersisitentIabItems  = new List<string>();

    /// <summary>
    /// Running totals of gold and rubies bought and euros spent, updated by ApplyItem and persisted
    /// the same way as the owned list.
    /// </summary>
    private InappStatistic inappStatistic = new InappStatistic();

    /// <summary>
    /// Writes both lists to PlayerPrefs and also returns them in one object, so the same data lives
    /// both in PlayerPrefs and in the caller's save.
    /// </summary>
    public JSONObject SaveValues()
    {

        JSONObject json = new JSONObject();

        JSONObject j = new JSONObject(JSONObject.Type.ARRAY);
        foreach (string ownedPersisitentIabItem in ownedPersisitentIabItems)
        {
            j.Add(ownedPersisitentIabItem);
        }
        // Stored as a JSON array string, which LoadValues parses back.
        PlayerPrefs.SetString("ownedPersisitentIabItems", j.ToString());
        json.AddField("ownedPersisitentIabItems", j);

        JSONObject statisticsJSON = inappStatistic.Serialize();
        PlayerPrefs.SetString("InappStatistics", statisticsJSON.ToString());
        json.AddField("InappStatistics", statisticsJSON);

        return json;
    }

    /// <summary>
    /// Rebuilds state from PlayerPrefs; the owned list is cleared first, so ids that are no longer
    /// stored do not survive a reload.
    /// </summary>
    public void LoadValues(bool afterPause = false)
    {
        // OwnedPersmanentIabItems
        ownedPersisitentIabItems.Clear();
        string ownedPersisitentIabItemsString = PlayerPrefs.GetString("ownedPersisitentIabItems", string.Empty);
        if (!string.IsNullOrEmpty(ownedPersisitentIabItemsString))
        {
            JSONObject j = new JSONObject(ownedPersisitentIabItemsString);
            foreach (JSONObject jsonObject in j.list)
            {
                // Duplicates in the stored array are dropped on load.
                if (!ownedPersisitentIabItems.Contains(jsonObject.str)){
                    ownedPersisitentIabItems.Add(jsonObject.str);
                }
            }
        }

        //InappStatistics
        string inappStatisticsString = PlayerPrefs.GetString("InappStatistics", string.Empty);
        // Missing or null statistics keep the current statistics object.
        if(!string.IsNullOrEmpty(inappStatisticsString))
        {
            JSONObject json = new JSONObject(inappStatisticsString);
            if(!json.IsNull)
            {
                InappStatistic inappStatistic = new InappStatistic(json);
                this.inappStatistic = inappStatistic;

                DebugController.Log("InappStatistic: " + inappStatistic);
            }
            
        }
    }

    public void LoadValues(JSONObject json)
    {
        // The save holds what SaveValues also wrote to PlayerPrefs; without it those are read.
        if (json != null)
        {
            // Writes the two saved fields back into PlayerPrefs as text, so the parameterless
            // LoadValues below can parse them.
            PlayerPrefs.SetString("ownedPersisitentIabItems", json.GetField("ownedPersisitentIabItems").ToString());
            PlayerPrefs.SetString("InappStatistics", json.GetField("InappStatistics").ToString());
        }
        LoadValues();
    }

    /// <summary>
    /// Only the owned list is included, URL-escaped so its JSON text travels as a plain string;
    /// DeserializeValues reverses the escaping.
    /// </summary>
    public void SerializeValues(ref JSONObject json)
    {
        json.AddField("ownedPersisitentIabItems", WWW.EscapeURL(PlayerPrefs.GetString("ownedPersisitentIabItems", string.Empty)));
    }

    public void DeserializeValues(JSONObject json)
    {
        // An absent field leaves PlayerPrefs unchanged. Nothing is reloaded here, so LoadValues
        // has to run afterwards for the restored list to take effect.
        if (json.HasField("ownedPersisitentIabItems"))
        {
            PlayerPrefs.SetString("ownedPersisitentIabItems", WWW.UnEscapeURL(json.GetField("ownedPersisitentIabItems").ToString()));
        }

    }

#endregion


    /// <summary>
    /// Scans the server receipt list for a package_name equal to packageID; the last match wins,
    /// and null means there was none.
    /// </summary>
    private string GetTransactionID(string packageID)
    {
        string transactionID = null;

        if (jsonArrayPackageTransactionID != null)
            for (int i = 0; i < jsonArrayPackageTransactionID.list.Count; i++)
            {
                JSONObject jo = jsonArrayPackageTransactionID.list[i];

                string pkgID = jo.GetField("package_name").str;

                if (pkgID.Equals(packageID))
                    transactionID = jo.GetField("transaction_id").str;
            }

        return transactionID;
    }

    /// <summary>
    /// Copies the date and time, down to the millisecond, into a new DateTime; a missing value
    /// becomes DateTime.Now.
    /// </summary>
    private DateTime ConvertDateTime(System.Nullable<DateTime> purchaseDateTime)
    {
        if (!purchaseDateTime.HasValue) return DateTime.Now;

        // The component constructor gives DateTimeKind.Unspecified and drops ticks below one
        // millisecond.
        DateTime d = new DateTime(purchaseDateTime.Value.Year,
                                  purchaseDateTime.Value.Month,
                                  purchaseDateTime.Value.Day,
                                  purchaseDateTime.Value.Hour,
                                  purchaseDateTime.Value.Minute,
                                  purchaseDateTime.Value.Second,
                                  purchaseDateTime.Value.Millisecond);

        return d;
    }

    /// <summary>
    /// Editor helper that lowercases catalogue ids; GetProductIDCategory compares the id's category
    /// part with lowercased enum names, so mixed-case ids would resolve to Unknown.
    /// </summary>
    [ContextMenu("Iab ProductIds to Lower")]
    void IabToLower()
    {
        foreach (IABItem iabItem in DefaultIABItems)
        {
            iabItem.ProductID = iabItem.ProductID.ToLower();
        }
    }


}

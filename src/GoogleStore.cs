/*
 * Drives Google Play in-app billing through Prime31's IAP and GoogleIAB wrappers, using flags that
 * UpdateStore and UpdateRestore check on each call. InitializeStore builds parallel lists of game
 * item ids and store ids, subscribes to GoogleIABManager events and starts billing. The
 * billing-supported event queries the inventory and consumes every owned purchase, blocking other
 * work until that is done. UpdateRestore then requests product data once, and UpdateStore copies
 * the prices into premium-currency store data before marking the store initialized. A purchase
 * settles only after two independent callbacks arrive, the consume result and the backend receipt
 * check; UpdateStore then rewards or reports it and clears the pending purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Prime31;

public class GoogleStore : BaseStore {
    #region Fields

    /// <summary>
    /// Store product data keyed by the game's item id, not the store id. The UpdateRestore callback
    /// fills it through getProductIDForIAPID, so products whose store id is not in iapids are
    /// dropped.
    /// </summary>
    private Dictionary<string, IAPProduct> purchasableProducts = new Dictionary<string, IAPProduct>();
    /// <summary>
    /// The purchase awaiting settlement. formatReceipt sets it only when the purchase token is
    /// non-empty, and triggerTransactionSequence clears it.
    /// </summary>
    private GooglePurchase purchasingProduct;	
    /// <summary>
    /// True from the billing-supported event until every owned purchase from the inventory query
    /// has reported a consume result. While it is set, UpdateStore, UpdateRestore and
    /// ConfirmPurchase return at once, and consume callbacks only count down.
    /// </summary>
    private bool inAppPurchaseInProgress;
    /// <summary>
    /// Consume results still awaited in that inventory pass; the consume handlers lift the block
    /// when this reaches zero or below.
    /// </summary>
    private int numProductsConsuming;
    /// <summary>
    /// transactionConsumed and receiptValidated are the two halves of settling a purchase and can
    /// arrive in either order; UpdateStore waits for both. An empty transactionConsumeError means
    /// the consume succeeded.
    /// </summary>
    protected bool transactionConsumed;
    protected string transactionConsumeError;
    /// <summary>
    /// receiptValid only means something once receiptValidated is set; both are reset after each
    /// settlement.
    /// </summary>
    protected bool receiptValidated;
    protected bool receiptValid;
    /// <summary>
    /// Maps an item id to the matching store item's yield. Validation fills it, and
    /// triggerTransactionSequence reads it as the icon id of a transaction event.
    /// </summary>
    private Dictionary<string, int> iconIds;
    /// <summary>
    /// itemIds and iapids are parallel lists: index i of one pairs with index i of the other, which
    /// is how the two lookup methods translate between them.
    /// </summary>
    private List<string> itemIds;
    private List<string> iapids;
    private List<string> iapidsTEST;
    private List<string> iapidsPROD;

    /// <summary>
    /// Set once premium-currency prices are copied into store data; each billing-supported event
    /// resets it so the prices are copied again.
    /// </summary>
    private bool validationPreviouslySuccesful = false;
    /// <summary>
    /// Set by the billing-supported event and cleared when billing is not supported; it gates
    /// purchases, product data requests and validation.
    /// </summary>
    private bool initializationPreviouslySuccesful = false;
    /// <summary>
    /// Guards against adding the handlers twice, since += on a C# event adds a duplicate
    /// subscription on every call.
    /// </summary>
    private bool _subscribedToEvents = false;
    /// <summary>
    /// Static, so every instance shares it; it holds the key passed to IAP.init.
    /// </summary>
    private static string base64EncodedPublicKey = string.Empty;

    #endregion

    #region Private: Awake

    private void Awake() {
        // Identifies this store; the value is sent as an int with each receipt check.
        store = StoreType.Google_Play_Store;
    }

    #endregion

    #region Private: Start

    internal override void InitializeStore() {
        // Setup the event handlers.
        this.subscribeToEvents();
        // The products sold for money, in store data order.
        this.itemIds = new List<string>();
        // Collects each distinct productId whose currency is MONEY. Duplicates across categories
        // are skipped, so each item id has exactly one index.
        foreach (List<StoreData> categoryItems in GameManager.Instance.StoreDatas.Values) {
            foreach (StoreData data in categoryItems) {
                if (data.currency == StoreCurrency.MONEY && !this.itemIds.Contains(data.productId)) {
                    this.itemIds.Add(data.productId);
                }
            }
        }
        // Setup the key.
        if (Application.bundleIdentifier == "YOUR_PROD_BUNDLE_IDENTIFIER") {
            base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY_PROD";
            iapids = iapidsPROD;
        } else if (Application.bundleIdentifier == "YOUR_TEST_BUNDLE_IDENTIFIER") {
            base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY_TEST";
            iapids = iapidsTEST;
        } else {
            // Any other bundle sells each product under its own product id.
            base64EncodedPublicKey = string.Empty;
            // This is the same list object as itemIds, so both lookups are the identity: an item
            // id is its own store id.
            iapids = itemIds;
        }
        if (Config.IsDevelopmentBuild()) {
            GoogleIAB.enableLogging(true);
        }
        // Reset our variables to be safe.
        storeInitialized = false;
        storeInitializationInProgress = false;
        // purchasesRestored doubles as the flag for a sent product data request, so clearing it
        // lets UpdateRestore send the request again.
        purchasesRestored = false;
        purchasesRestorationInProgress = false;
        this.initializationPreviouslySuccesful = false;
        this.inAppPurchaseInProgress = false;
        numProductsConsuming = 0;
        this.receiptValidated = false;
        this.receiptValid = false;
        this.transactionConsumed = false;
        this.transactionConsumeError = string.Empty;
        // Start the store.
        IAP.init(GoogleStore.base64EncodedPublicKey);
        // Force auto verify signatures.
        GoogleIAB.setAutoVerifySignatures(true);
    }

    #endregion

    #region Private: Poller

    internal override void Poll() {}

    #endregion

    #region Private: Checker

    internal override void Check() {}

    #endregion

    #region Internal: OnDestroy

    internal override void OnDestroy() {
        // Handlers are removed so GoogleIABManager's static events stop calling into a destroyed
        // object.
        base.OnDestroy();
        this.unsubscribeFromEvents();
        storeInitialized = false;
    }

    #endregion

    #region Private: Update

    internal override void UpdateStore() {
        // Wait while owned purchases are being consumed.
        if (this.inAppPurchaseInProgress) {
            return;
        }
        // Check if transaction is in progress.
        if (this.purchasingProduct != null && this.transactionConsumed && this.receiptValidated) {
            this.handlePurchaseAfterTransactionConsumed();
        }
        // Check if store has loaded and formatted our prices. This triggers once after
        // the store loads.
        if (this.initializationPreviouslySuccesful && storeInitializationInProgress && !this.validationPreviouslySuccesful && GameManager.Instance.isStoreDataLoaded) {
            this.validateAndFormatProductData();
        }
        // Mark the store as ready once the product data has been validated.
        else if (!storeInitialized && this.initializationPreviouslySuccesful && this.validationPreviouslySuccesful && storeInitializationInProgress) {
            storeInitialized = true;
        }
    }

    #endregion

    #region Private: UpdateRestore

    internal override void UpdateRestore(ref List<string> result) {
        // Wait while owned purchases are being consumed or product data was already requested.
        if (this.inAppPurchaseInProgress || purchasesRestored) {
            return;
        }
        if (!this.initializationPreviouslySuccesful) {
            return;
        }
        // Update IAP products with fetching data.
        if (this.initializationPreviouslySuccesful && !purchasesRestored) {
            // Requests product data for every store id. The callback may arrive later, so the flag
            // below marks the request as sent.
            IAP.requestProductData(null, this.iapids.ToArray(), delegate(List<IAPProduct> productList) {
                // Unity's overloaded == makes a destroyed component compare equal to null, so a
                // late callback does nothing.
                if (this == null) {
                    return;
                }
                // Only runs once.
                if (!purchasesRestored || (storeInitializationInProgress && this.purchasableProducts.Count > 0)) {
                    return;
                }
                // Prepare product data.
                IAPProduct product = null;
                if (this.purchasableProducts.Count > 0) {
                    this.purchasableProducts.Clear();
                }
                string iapid = string.Empty;
                int length = (productList == null) ? 0 : productList.Count;
                for (int i = 0; i < length; i++) {
                    product = productList[i];
                    if (product == null) {
                        continue;
                    }
                    // Translates the store id back to the item id. A product whose store id is not
                    // in iapids gets an empty id and is skipped.
                    iapid = this.getProductIDForIAPID(product.productId);

                    if (!string.IsNullOrEmpty(iapid)) {
                        // Dictionary.Add throws if two returned products map to the same item id.
                        this.purchasableProducts.Add(iapid, product);
                    }
                }
                // The product data is loaded. We are almost fully initialized now.
                storeInitializationInProgress = true;
            });
            // Mark the product data request as sent.
            purchasesRestored = true;
        }
        // Disable the restore lock.
        purchasesRestorationInProgress = false;
    }

    #endregion

    #region Internal: ConfirmPurchase

    internal override void ConfirmPurchase(string productID) {
        // Purchases are refused without any message while owned purchases from the inventory query
        // are still being consumed.
        if (this.inAppPurchaseInProgress) {
            return;
        }
        if (storeInitialized) {
            base.StopCoroutine(this.confirmPurchaseCoroutine(productID));
            base.StartCoroutine(this.confirmPurchaseCoroutine(productID));
        } else {
            // Store was not initialized, show GUI error.
            string msg = Language.Get("PURCHASE_FAILED_MESSAGE", "Store");
            this.disableStoreWait();
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), msg, Language.Get("IDLE_BUTTON", "Backend"), PurchaseManager.hideOkDialog, PurchaseManager.hideOkDialog);
        }
    }

    private IEnumerator confirmPurchaseCoroutine(string productID) {
        // Get IAP ID.
        string iapid = productID;
        // Translates the game item id to the store id; an unknown item id yields an empty string.
        iapid = this.getIAPIDForProductID(iapid);
        // Buy product.
        if (this.initializationPreviouslySuccesful) {
            if (Config.IsDevelopmentBuild()) {
                GoogleIAB.purchaseProduct(iapid, "Test");
            } else {
                GoogleIAB.purchaseProduct(iapid);
            }
        }
        // The purchase call comes before the first yield, so it runs inside the StartCoroutine
        // call itself.
        yield return null;
    }

    #endregion

    #region Private: InitializationCheck

    /// <summary>
    /// Validates and formats the product data. This is done after first
    /// initialization (specifically after GameManager loads store data
    /// from the backend).
    /// </summary>
    private void validateAndFormatProductData() {
        StoreData shownItem = default(StoreData);
        this.iconIds = new Dictionary<string, int>();
        StoreData item;
        int i;
        IAPProduct product;
        List<StoreData> superRareCategoryItems = new List<StoreData>();
        if (GameManager.Instance != null) {
            if (GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out superRareCategoryItems)) {

                // When any product data has arrived, every premium-currency item is hidden first,
                // so only items matched to a loaded product below are shown again. Assigning
                // through shownItem changes the listed item itself.
                if (this.purchasableProducts.Count > 0) {
                    foreach (StoreData loadedItem in superRareCategoryItems) {
                        shownItem = loadedItem;
                        shownItem.showInStore = false;
                    }
                }

                product = null;
                // Reset icon ID data.
                this.iconIds.Clear();
                // Walks the item ids in itemIds order. For each id with loaded product data, every
                // category item with that product id gets the store's values.
                for (i = 0; i < this.itemIds.Count; i++) {
                    if (this.purchasableProducts.TryGetValue(this.itemIds[i], out product)) {
                        foreach (StoreData listItem in superRareCategoryItems) {
                            item = listItem;
                            if (this.itemIds[i] == item.productId) {
                                // Google reports prices in micros, so 4990000 micros becomes 4.99.
                                item.price = (float)product.priceAmountMicros / 1000000.0f;
                                // The store's localized price string is shown as is, while price
                                // keeps the number.
                                item.formattedPrice = product.price;
                                item.currencyCode = product.currencyCode;
                                // Offers stay hidden by default. An item with a fuseboxxKey is
                                // shown only when that game parameter exists and its bool is true,
                                // which overrides the offer rule.
                                item.showInStore = !item.offer;
                                if (!string.IsNullOrEmpty(item.fuseboxxKey)) {
                                    bool visibility = false;
                                    if (LocalGame.HasGameParameter(item.fuseboxxKey)) {
                                        visibility = LocalGame.GetGameParameterValue(item.fuseboxxKey).b;
                                    }
                                    item.showInStore = visibility;
                                }
                                // Add throws if two category items share this product id, which
                                // would stop validation before its flag is set.
                                this.iconIds.Add(this.itemIds[i], item.yield);
                            }
                        }
                    }
                }
                // Lets the store know that the store data load was successful.
                // This will cause the store buttons to be formatted.
                this.validationPreviouslySuccesful = true;
            }
        }
    }

    /// <summary>
    /// Formats the receipt.
    /// </summary>
    /// <param name="lastPurchase">Last purchase.</param>
    private void formatReceipt(GooglePurchase lastPurchase) {
        string receipt = string.Empty;
        // Counter fraud check.
        if (string.IsNullOrEmpty(lastPurchase.purchaseToken)) {
            // Error!!!
            this.disableStoreWait();
            // The pending purchase is not recorded, so nothing later settles or rewards it; the
            // dialog shows only an error code.
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), "#NG3002", Language.Get("IDLE_BUTTON", "Backend"), PurchaseManager.hideOkDialog, PurchaseManager.hideOkDialog);
            return;
        }
        // Save purchased product in stead of received one in case it is different.
        this.purchasingProduct = lastPurchase;
        // Consume it, so it can be bought again; its consume result is awaited with the receipt check.
        GoogleIAB.consumeProduct(lastPurchase.productId);
        // Read original purchase info JSON from receipt.
        receipt = lastPurchase.originalJson;
        // Convert string to Base64 encoded data..
        if (StringExtensions.IsBase64String(receipt) == false) {
            // If the receipt is U8 encoded convert it to Base64 first.
            byte[] bytes = Encoding.UTF8.GetBytes(receipt);
            receipt = Convert.ToBase64String(bytes);
        }
        // Get IAP ID.
        string iapid = this.getProductIDForIAPID(lastPurchase.productId);
        // Verify receipt with back end code.
        if (NetworkManager.Instance != null) {
            // The purchase token is sent as both receipt and purchaseid, and the store type goes
            // as its int value.
            NetworkManager.Instance.BeginNetworkRequest(new GoogleReceipt(GameManager.Instance.GetPlayerId(), new Hashtable {
                { "receipt", lastPurchase.purchaseToken },
                { "productid", lastPurchase.productId },
                { "iapid", iapid },
                { "purchaseid", lastPurchase.purchaseToken },
                { "store", (int)store }
            }, delegate(string obj) {
                if (this == null) {
                    return;
                }
                // Starts as invalid, so every early return below leaves a failed check.
                this.receiptValid = false;
                if (string.IsNullOrEmpty(obj)) {
                    // An empty reply still marks the check as done. The purchase then settles
                    // without a reward, and no dialog appears unless the consume failed.
                    this.receiptValidated = true;
                    return;
                }
                JSONObject result = new JSONObject(obj, -2, false, false);
                if (result == null) {
                    this.receiptValidated = true;
                    return;
                }
                // The receipt is valid only if the reply has a "valid" field whose bool is true; a
                // missing field counts as invalid.
                bool valid = result.HasField("valid") && result["valid"].b;
                this.receiptValid = valid;
                if (!this.receiptValid) {
                    // Setting this error makes the settle step show this code instead of granting
                    // a reward.
                    this.transactionConsumeError = "#NG3001";
                }
                this.receiptValidated = true;
            }));
        }
    }

    /// <summary>
    /// Handles the purchase after transaction consumed and the receipt is validated.
    /// This method triggers before the next transaction is logged.
    /// </summary>
    private void handlePurchaseAfterTransactionConsumed() {
        // Check if we sucessfully completed both validation and consumption.
        bool rewardItem = false;
        // Both halves must pass: a valid receipt and a consume with no error.
        if (this.receiptValid && this.transactionConsumeError.Length == 0) {
            rewardItem = true;
            // Get product ID.
            string productID = this.getProductIDForIAPID(this.purchasingProduct.productId);
            // Update Server - Subtract Money - Save Data.
            if (PurchaseManager.Instance != null) {
                PurchaseManager.Instance.finalizePurchaseAfterStoreValidation(productID, false);
            }
        } else {
            // An invalid receipt with no error text, as after an empty backend reply, ends with no
            // dialog.
            if (this.transactionConsumeError.Length > 0) {
                // Show error to user. Transaction failed.
                GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), this.transactionConsumeError, Language.Get("IDLE_BUTTON", "Backend"), PurchaseManager.hideOkDialog, PurchaseManager.hideOkDialog);
            }
        }
        // Reset purchase check variables.
        this.receiptValidated = false;
        this.receiptValid = false;
        this.transactionConsumed = false;
        this.transactionConsumeError = string.Empty;
        // Trigger transaction sequence.
        this.triggerTransactionSequence(rewardItem);
    }

    #endregion

    #region Google IAP Methods

    /// <summary>
    /// Consumes every owned purchase returned by the inventory query.
    /// </summary>
    /// <param name="purchases">Purchases.</param>
    /// <param name="skus">Skus.</param>
    private void billingSupportedPurchaseHistory(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
        // Acts only during the inventory pass that the billing-supported event starts.
        if (this.inAppPurchaseInProgress) {
            bool consuming = false;
            this.numProductsConsuming = 0;
            // Each owned purchase is consumed and adds one to the count that the consume callbacks
            // count down, so 2 owned purchases set the count to 2. Those callbacks grant nothing.
            foreach (GooglePurchase purchase in purchases) {
                consuming = true;
                GoogleIAB.consumeProduct(purchase.productId);
                this.numProductsConsuming++;
            }
            // With nothing owned, no consume callback will come, so the block is lifted here.
            if (!consuming) {
                this.inAppPurchaseInProgress = false;
                this.numProductsConsuming = 0;
            }
        }
    }

    /// <summary>
    /// Called when the inventory query failed.
    /// </summary>
    /// <param name="error">Error.</param>
    private void billingSupportedPurchaseHistoryFailed(string error) {
        this.disableStoreWait();
        // A failed query lifts the block without consuming anything.
        if (this.inAppPurchaseInProgress) {
            this.inAppPurchaseInProgress = false;
            return;
        }
    }

    /// <summary>
    /// Called when a purchase has been consumed.
    /// </summary>
    /// <param name="purchase">Purchase.</param>
    private void purchaseProductSucceeded(GooglePurchase purchase) {
        this.disableStoreWait();
        // During the inventory pass, each consume result counts down, and the block lifts at zero
        // or below. With a count of 2, the first result gives 1 and the second gives 0, which
        // clears the flag.
        if (this.inAppPurchaseInProgress) {
            this.numProductsConsuming--;
            if (this.numProductsConsuming <= 0) {
                this.inAppPurchaseInProgress = false;
                this.numProductsConsuming = 0;
            }
            return;
        }
        // A consume with no pending purchase settles nothing and clears any half-finished flags.
        if (this.purchasingProduct == null) {
            this.receiptValidated = false;
            this.receiptValid = false;
            this.transactionConsumed = false;
            this.transactionConsumeError = string.Empty;
            return;
        }
        // Marks the consume half as done; UpdateStore settles once the receipt check is also done.
        this.transactionConsumed = true;
        this.transactionConsumeError = string.Empty;
    }

    /// <summary>
    /// Called when consuming a purchase failed.
    /// </summary>
    /// <param name="error">Error.</param>
    private void purchaseProductFailed(string error) {
        this.disableStoreWait();
        if (this.inAppPurchaseInProgress) {
            this.numProductsConsuming--;
            if (this.numProductsConsuming <= 0) {
                this.inAppPurchaseInProgress = false;
                this.numProductsConsuming = 0;
            }
            return;
        }
        // A failed consume still counts as finished, so settlement goes ahead, but the error
        // blocks the reward.
        this.transactionConsumed = true;
        this.transactionConsumeError = error;
        if (this.transactionConsumeError.Length == 0) {
            // An empty error is replaced with the localized ERROR_FAIL text, with its {X}
            // placeholder removed.
            this.transactionConsumeError = Language.Get("ERROR_FAIL", "Errors").Replace("{X}", string.Empty);
        }
    }

    /// <summary>
    /// Triggers the transaction sequence.
    /// </summary>
    /// <param name="rewarded">If set to <c>true</c> rewarded.</param>
    private void triggerTransactionSequence(bool rewarded) {
        // With no pending purchase, this only clears the field below.
        if (this.purchasingProduct != null) {
            string productID = this.getProductIDForIAPID(this.purchasingProduct.productId);

            // Get the purchased IAP item prices and currency code.
            IAPProduct iapProduct;
            double price = 0D;
            string currencyCode = string.Empty;
            int iconId = 0;
            // purchasableProducts is keyed by item id. Without loaded product data, the price
            // stays 0, the currency stays empty, the icon id stays 0 and iapProduct is null.
            if (this.purchasableProducts.TryGetValue(productID, out iapProduct)) {
                // Converts micros to units as a double, so 1990000 becomes 1.99.
                price = (double)iapProduct.priceAmountMicros / 1000000.0D;
                currencyCode = iapProduct.currencyCode;
                this.iconIds.TryGetValue(productID, out iconId);
            }
            if (EventManager.Instance != null) {
                // Set event so that events are posted.
                IAPTransaction transaction = new IAPTransaction(this.purchasingProduct, iapProduct, iconId);
                EventManager.Instance.AddIAPEvent(PirateEventCreator.InAppTransactionRestKit(transaction, rewarded));
                if (rewarded) {
                    PirateEventCreator.InAppTransactionGoogleDDNA(transaction);
                }
            }
            // Notify purchase listeners.
            if (rewarded && PurchaseManager.onPurchase != null) {
                StoreData storeData = PurchaseManager.Instance.getStoreDataByItemID(productID);
                PurchaseManager.onPurchase(new PurchaseInformation(this.purchasingProduct.productId, price, currencyCode, storeData != null ? storeData.dollarPrice : 0D));
            }
        }
        // Reset product so it does not interfere in the future (it can be null).
        this.purchasingProduct = null;
    }

    /// <summary>
    /// Returns the store id at the first index where itemIds holds productID, or an empty string if
    /// there is none. With itemIds [x, y] and iapids [p, q], y gives q. This needs iapids to be at
    /// least as long as itemIds.
    /// </summary>
    private string getIAPIDForProductID(string productID) {
        for (int i = 0; i < this.itemIds.Count; i++) {
            if (this.itemIds[i] == productID) {
                return this.iapids[i];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// The reverse lookup: the first match in iapids gives the item id at the same index, or an
    /// empty string if there is none.
    /// </summary>
    private string getProductIDForIAPID(string iapID) {
        for (int i = 0; i < this.iapids.Count; i++) {
            if (this.iapids[i] == iapID) {
                return this.itemIds[i];
            }
        }
        return string.Empty;
    }

    private void subscribeToEvents() {
        if (!this._subscribedToEvents) {
            GoogleIABManager.billingSupportedEvent += this.facebookBillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += this.facebookBillingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += this.billingSupportedPurchaseHistory;
            GoogleIABManager.queryInventoryFailedEvent += this.billingSupportedPurchaseHistoryFailed;
            GoogleIABManager.purchaseSucceededEvent += this.facebookPurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += this.facebookPurchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += this.purchaseProductSucceeded;
            GoogleIABManager.consumePurchaseFailedEvent += this.purchaseProductFailed;
            this._subscribedToEvents = true;
        }
    }

    private void unsubscribeFromEvents() {
        if (this._subscribedToEvents) {
            GoogleIABManager.billingSupportedEvent -= this.facebookBillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= this.facebookBillingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= this.billingSupportedPurchaseHistory;
            GoogleIABManager.queryInventoryFailedEvent -= this.billingSupportedPurchaseHistoryFailed;
            GoogleIABManager.purchaseSucceededEvent -= this.facebookPurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= this.facebookPurchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= this.purchaseProductSucceeded;
            GoogleIABManager.consumePurchaseFailedEvent -= this.purchaseProductFailed;
            this._subscribedToEvents = false;
        }
    }

    private void facebookPurchaseSucceededEvent(GooglePurchase purchase) {
        if (this == null || purchase == null) {
            return;
        }
        // Use purchased item.
        this.formatReceipt(purchase);
    }

    private void facebookPurchaseFailedEvent(string error, int reponseCode) {
        // A failure without error text is ignored: no dialog is shown and no cancel event is sent.
        if (this == null || string.IsNullOrEmpty(error)) {
            return;
        }
        this.disableStoreWait();
        // The response code and error text replace {X}, so code 6 with text err shows "6 err".
        string msg = Language.Get("ERROR_FAIL", "Errors").Replace("{X}", reponseCode + " " + error);
        GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), msg, Language.Get("IDLE_BUTTON", "Backend"), PurchaseManager.hideOkDialog, PurchaseManager.hideOkDialog);
        PirateEventCreator.InAppPurchaseCanceled();
    }

    private void facebookBillingSupportedEvent() {
        if (this == null) {
            return;
        }
        // Blocks UpdateStore, UpdateRestore and ConfirmPurchase until the owned purchases found by
        // the query are consumed.
        this.inAppPurchaseInProgress = true;
        this.initializationPreviouslySuccesful = true;
        // Clearing these makes each new billing setup request product data and copy the prices
        // again.
        this.validationPreviouslySuccesful = false;
        purchasesRestored = false;
        // The result arrives at billingSupportedPurchaseHistory or
        // billingSupportedPurchaseHistoryFailed.
        GoogleIAB.queryInventory(this.iapids.ToArray());
    }

    private void facebookBillingNotSupportedEvent(string error) {
        if (this == null || string.IsNullOrEmpty(error)) {
            return;
        }
        // An empty error is ignored and leaves this flag as it was.
        this.initializationPreviouslySuccesful = false;
    }

    #endregion
}

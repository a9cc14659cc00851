/*
 * Sells non-consumable store products through Unity IAP and applies each verified purchase to the
 * saved game state. Start builds the product catalog from fixed IDs plus the characters that open
 * for money, and store initialization fills the controller and sets the ready flag. Buy and
 * restore calls do nothing until then, and price calls return only a placeholder. A purchase
 * raises the hide event, goes to the store, and on ProcessPurchase is handed to the verifier and
 * left pending. The verifier's callback confirms it on success or fail, grants the goods on
 * success, and raises the unhide event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System;

public class InAppManager : MonoBehaviour, IStoreListener
{
    #region Events

    /// <summary>
    /// Raised when a purchase or restore starts; the matching unhide comes from the verify,
    /// purchase-failed or restore callback.
    /// </summary>
    public event Action OnNeedToHideScreen;
    public event Action OnNeedToUnHideScreen;
    /// <summary>
    /// Raised after a verified product has been written to the state persister.
    /// </summary>
    public event Action OnBought;
    public event Action OnPurchaseFailedAction;

    #endregion

    /// <summary>
    /// Returned as the price before initialization, and replaced by "USD " in store price strings.
    /// </summary>
    const string kDefaultPriceString = "$";

    #region VerificationComponents

    [SerializeField]
    private InAppVerifier _verifier;

    #endregion

    #region Info Keys
    /// <summary>
    /// Character product IDs are this prefix plus the character's iapPostfix;
    /// DeliverProductAfterPayValid reverses this by cutting the prefix off.
    /// </summary>
    public readonly string kCharIAPProductIDPrefix = "com.ralnolor.ff.iap.";
    public readonly string kRemoveAdsIAPProductID = "com.ralnolor.ff.iap.ra";
    public readonly string kRemoveAdsUnlockAllIAPProductID = "com.ralnolor.ff.iap.ru";
    public readonly string kUnlockAllIAPProductID = "com.ralnolor.ff.iap.uh";
    #endregion

    /// <summary>
    /// Set only by OnInitialized; if initialization fails it stays false, which keeps the buy and
    /// restore calls as no-ops.
    /// </summary>
    private bool _infoRecieved;
    
    public bool InfoRecieved
    {
        get
        {
            return _infoRecieved;
        }
    }

    #region UnityPurchasingComponents
    private IStoreController _controller;
    private IExtensionProvider _extensions;
    #endregion

    #region Private variable

    private ConfigurationBuilder _builder;
    private StatePersister _sp;

    #endregion

    #region Unity methods
    
    void Awake()
    {
        // Registers itself in the shared toolbox and survives scene loads, so one instance serves
        // every scene.
        Toolbox.Instance.inAppManager = this;
        DontDestroyOnLoad(gameObject);
    }
    
    void Start()
    {
        // Start runs after the Awake calls, and BuildConfiguration needs the persister's character
        // list to build the catalog.
        _sp = Toolbox.Instance.statePersister;
        BuildConfiguration();
    }

    #endregion
    
    #region Get prices

    /// <summary>
    /// Takes the character's iapPostfix, not a full product ID.
    /// </summary>
    public string GetPriceForChar(string iapPostfix)
    {
        return GetPriceForProductID(kCharIAPProductIDPrefix + iapPostfix);
    }

    public string GetPriceForRemoveAds()
    {
        return GetPriceForProductID(kRemoveAdsIAPProductID);
    }

    public string GetPriceForUnlockAll()
    {
        return GetPriceForProductID(kUnlockAllIAPProductID);
    }

    public string GetPriceForUnlockAllRemoveAds()
    {
        return GetPriceForProductID(kRemoveAdsUnlockAllIAPProductID);
    }

    #endregion

    #region Restore

    /// <summary>
    /// Goes through the Apple extension; restored items come back through ProcessPurchase and the
    /// normal verify path.
    /// </summary>
    public void RestorePurchases()
    {
        if(!InfoRecieved) {
            return;
        }
        NotifyIAPNeedToHideScreen();
        _extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
            if(result) {
                MyDebug.Log("InAppManager: Success restoration");    
                // This does not mean anything was restored,
                // merely that the restoration process succeeded.
            }
            else {
                MyDebug.Log("InAppManager: Failed restoration");
                // Restoration failed.
            }
            NotifyIAPNeedToUnHideScreen();
        });
    }

    #endregion

    #region Buy methods

    public void BuyCharByName(string iapPostfix)
    {
        if(!InfoRecieved) {
            return;
        }
        // Only postfixes added in BuildConfiguration exist in the catalog.
        StartCoroutine(BuyItem(_controller.products.WithID(kCharIAPProductIDPrefix + iapPostfix)));
    }

    public void BuyRemoveAds()
    {
        if(!InfoRecieved) {
            return;
        }
        
        StartCoroutine(BuyItem(_controller.products.WithID(kRemoveAdsIAPProductID)));
    }
    
    public void BuyUnlockAll()
    {
        if(!InfoRecieved) {
            return;
        }
        
        StartCoroutine(BuyItem(_controller.products.WithID(kUnlockAllIAPProductID)));
    }

    public void BuyRemoveUnlock()
    {
        if(!InfoRecieved) {
            return;
        }
        
        StartCoroutine(BuyItem(_controller.products.WithID(kRemoveAdsUnlockAllIAPProductID)));
    }


    #endregion

    #region Purchasing

    /// <summary>
    /// Events go to analytics only outside debug builds. IDs are matched with Contains in order,
    /// and the first match wins. Any other ID is treated as a character and must be at least as
    /// long as the character prefix, since Substring throws otherwise.
    /// </summary>
    void DeliverProductAfterPayValid(Product product)
    {
        string productID = product.definition.id;
        if (!Debug.isDebugBuild) 
        {
            LogPurchase(product);
        }
        if (productID.Contains(kRemoveAdsIAPProductID))
        {
            _sp.RemoveAllAdsBought = true;
            MyDebug.Log("InAppManager: Buying Remove ads");
        }
        else if (productID.Contains(kUnlockAllIAPProductID))
        {
            _sp.OpenAllChars();
            _sp.UnlockAllHeroesBought = true;
            MyDebug.Log("InAppManager: Buying  all chars");
        }
        else if (productID.Contains(kRemoveAdsUnlockAllIAPProductID))
        {
            _sp.RemoveAllAdsBought = true;
            _sp.UnlockAllHeroesRemoveAdsBought = true;
            _sp.OpenAllChars();
            MyDebug.Log("InAppManager: Buying  all chars and removing Ads");
        }
        else
        {
            // For an ID made of the prefix plus "x1" this yields "x1", the same postfix
            // BuildConfiguration used.
            string boughtPostfix = productID.Substring(kCharIAPProductIDPrefix.Length);
            _sp.OpenCharByIAPPostfix(boughtPostfix);
            _sp.CheckIfNeedToEnableSpecialForChar(boughtPostfix);
            MyDebug.Log("InAppManager: Buying " + boughtPostfix);
        }

        if (OnBought != null) 
        {
            OnBought();
        }
    }

    /// <summary>
    /// Confirming closes the pending transaction without granting anything; the purchase is then
    /// passed to parseManager.RegisterPirate.
    /// </summary>
    public void OnVerifyFail(Product product)
    {
        _controller.ConfirmPendingPurchase(product);
        Toolbox.Instance.parseManager.RegisterPirate();
        NotifyIAPNeedToUnHideScreen();
    }

    public void OnVerifySuccess(Product product)
    {
        _controller.ConfirmPendingPurchase(product);
        MyDebug.Log("InAppManager: Purchasing after validate");
        DeliverProductAfterPayValid(product);
        NotifyIAPNeedToUnHideScreen();
    }

    /// <summary>
    /// Nothing is confirmed, so the transaction stays pending with the store and can reach
    /// ProcessPurchase again on a later initialization.
    /// </summary>
    public void OnVerifyServerError(Product product)
    {
        NotifyIAPNeedToUnHideScreen();
    }
    
    #endregion

    #region IStoreListener methods
    
    /// <summary>
    /// Unity IAP calls this once the catalog loads; only from here on are _controller and
    /// _extensions set.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _extensions = extensions;
        _infoRecieved = true;
        MyDebug.Log("InAppManager: Init OK");
        // Deferred purchases only get their ID written to the console, with no state change.
        extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(product => {
            Console.WriteLine(product.definition.id);
        });
        _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
    }
    
    
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        MyDebug.Log("InAppManager: Initialization error!" + error.ToString());
    }
    
    /// <summary>
    /// Returning Pending keeps the transaction open until a verify callback calls
    /// ConfirmPendingPurchase, so goods are granted before the store treats it as done.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        MyDebug.Log("InAppManager: Processing incoming purchase");
        Product product = e.purchasedProduct;
        _verifier.VerifyPurchaseAndroidGoogle(product, OnVerifySuccess, OnVerifyFail, OnVerifyServerError, InAppVerifier.VerificationStrenght.LocalVerify);
        MyDebug.Log("InAppManager: Purchase pending for check");
        
        return PurchaseProcessingResult.Pending;
    }
    
    /// <summary>
    /// Raises the unhide event that BuyItem's hide is waiting for, then lets listeners react to the
    /// failure.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        MyDebug.Log("InAppManager: Error purchasing: " + p.ToString());
        NotifyIAPNeedToUnHideScreen();
        
        if (OnPurchaseFailedAction != null)
        {
            OnPurchaseFailedAction();
        }
    }

    #endregion

    #region Utility
    
    
    /// <summary>
    /// Returns 0 before initialization; the store's decimal price is narrowed to float.
    /// </summary>
    float GetNumberPriceForProductID(string productID)
    {
        if (_controller != null)
        {
            return (float)_controller.products.WithID(productID).metadata.localizedPrice;
        }
        return 0;
    }
    
    /// <summary>
    /// Every "$" is replaced, so "$0.99" becomes "USD 0.99", while strings in other currencies pass
    /// through. Before initialization only "$" is returned.
    /// </summary>
    string GetPriceForProductID(string productID)
    {
        if (_controller != null)
        {
            string result = _controller.products.WithID(productID).metadata.localizedPriceString;
            if (result.Contains(kDefaultPriceString)) 
            {
             	result = result.Replace(kDefaultPriceString, "USD ");
            }
            return result;
        }
        return kDefaultPriceString;
    }

    /// <summary>
    /// Yields one frame between the hide event and the store call, so the screen change can render
    /// before the store takes over.
    /// </summary>
    IEnumerator BuyItem(Product product)
    {
        NotifyIAPNeedToHideScreen();
        yield return null;
        _controller.InitiatePurchase(product);
    }
    
    /// <summary>
    /// Registers the three bundle products and one product per character whose opensFor is Money or
    /// CoinsAndMoney, all non-consumable, then starts initialization. The result arrives in
    /// OnInitialized or OnInitializeFailed.
    /// </summary>
    void BuildConfiguration()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(kRemoveAdsIAPProductID, ProductType.NonConsumable);
        builder.AddProduct(kRemoveAdsUnlockAllIAPProductID, ProductType.NonConsumable);
        builder.AddProduct(kUnlockAllIAPProductID, ProductType.NonConsumable);
        for (int i = 0; i < _sp.chars.Length; ++i)
        {
            if (_sp.chars[i].opensFor == StatePersister.OpensFor.Money  || _sp.chars[i].opensFor == StatePersister.OpensFor.CoinsAndMoney)
            {
                builder.AddProduct(kCharIAPProductIDPrefix + _sp.chars[i].iapPostfix, ProductType.NonConsumable);
            }
        }
        
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// The logged amount is the localized price times LogPurchaseFactor, e.g. a price of 4 and a
    /// factor of 0.5 log 2. It goes to the Facebook SDK with the total score and to AppsFlyer as
    /// one af_purchase with quantity 1.
    /// </summary>
    void LogPurchase(Product p)
    {
        string currency = p.metadata.isoCurrencyCode;
        float amount = (float) p.metadata.localizedPrice * _sp.LogPurchaseFactor;
        
        Dictionary<string, object> extras = new Dictionary<string, object>();
        extras.Add("totalscore", _sp.TotalScore);
        Facebook.Unity.FB.LogPurchase(amount, currency, extras);

        Dictionary<string, string> appsFlyerValues = new Dictionary<string, string>();
        appsFlyerValues.Add("af_currency", currency);
        appsFlyerValues.Add("af_revenue", amount.ToString());
        appsFlyerValues.Add("af_quantity", "1");
        AppsFlyer.trackRichEvent("af_purchase", appsFlyerValues);
    }
    
    void NotifyIAPNeedToHideScreen()
    {
        MyDebug.Log("InAppManager: Hiding screen");
        if (OnNeedToHideScreen != null)
        {
            OnNeedToHideScreen();
        }
    }
    
    void NotifyIAPNeedToUnHideScreen()
    {
        MyDebug.Log("InAppManager: Unhiding screen");
        if (OnNeedToUnHideScreen != null)
        {
            OnNeedToUnHideScreen();
        }
    }

    /// <summary>
    /// Field names match the keys of a Unity IAP receipt JSON, so JsonUtility can read a receipt
    /// into this class.
    /// </summary>
    [Serializable]
    public class ReceiptInfo
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    #endregion
}

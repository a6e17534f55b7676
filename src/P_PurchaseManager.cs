/*
 * Sells four consumable coin packs through Unity Purchasing and credits their coins when the store
 * confirms payment. Start registers the four product IDs with the store. The store's ready
 * callback then sets m_Initialised, and until then buying, price lookups and restores do nothing
 * but warn. On a successful purchase the pack's coins come from GetCoinsAwardedForProduct and are
 * awarded through the economy manager. The purchase is then counted in the game data, the data is
 * saved, and OnPurchaseMadeSuccessfully is raised with the product ID and its price in cents.
 * Failures are only logged.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

/// <summary>
/// In-app purchases of the four coin packs through the store. Coins are only given once the store
/// reports a purchase paid; any purchase also stops interstitial adverts for good.
/// </summary>
public class P_PurchaseManager : MonoBehaviour
{
    private static P_PurchaseManager _instance = null;
    public static P_PurchaseManager instance
    {
        get
        {
            return _instance;
        }
    }

    public const string m_ProductIDCoinsPack1 = "com.vallanix.hangline.coinspackage1";
    public const string m_ProductIDCoinsPack2 = "com.vallanix.hangline.coinspackage2";
    public const string m_ProductIDCoinsPack3 = "com.vallanix.hangline.coinspackage3";
    public const string m_ProductIDCoinsPack4 = "com.vallanix.hangline.coinspackage4";

    [Header("Coin Packs")]
    public int m_CoinsAwardedPack1 = 100;
    public int m_CoinsAwardedPack2 = 250;
    public int m_CoinsAwardedPack3 = 600;
    public int m_CoinsAwardedPack4 = 1500;
    /// <summary>
    /// Shown as "% free" on the shop entry; 0 hides it.
    /// </summary>
    public int m_PercentageExtraPack1 = 0;
    public int m_PercentageExtraPack2 = 25;
    public int m_PercentageExtraPack3 = 50;
    public int m_PercentageExtraPack4 = 100;

    /// <summary>
    /// Only HandleStoreInitialised sets this to true. If the store never answers it stays false,
    /// and no purchase, price or restore can happen.
    /// </summary>
    public bool m_Initialised { get; private set; }

    /// <summary>
    /// Subscribers receive the store product ID as productName and the price in hundredths of the
    /// store currency as productCost.
    /// </summary>
    public delegate void PurchaseManagerAction(string productName, int productCost);
    public static event PurchaseManagerAction OnPurchaseMadeSuccessfully;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
        m_Initialised = false;
    }

    void Start()
    {
        InitialisePurchasing();
    }

    private void InitialisePurchasing()
    {
        // Skips registration once the store has already reported itself ready.
        if (m_Initialised)
        {
            return;
        }
        // Each pack is Consumable, so the store lets the player buy it again and again. These IDs
        // must match the cases in GetCoinsAwardedForProduct, or a paid purchase is credited with 0
        // coins.
        List<ProductDefinition> products = new List<ProductDefinition>();
        products.Add(new ProductDefinition(m_ProductIDCoinsPack1, ProductType.Consumable));
        products.Add(new ProductDefinition(m_ProductIDCoinsPack2, ProductType.Consumable));
        products.Add(new ProductDefinition(m_ProductIDCoinsPack3, ProductType.Consumable));
        products.Add(new ProductDefinition(m_ProductIDCoinsPack4, ProductType.Consumable));
        Debug.Log("Initialising purchasing with " + products.Count + " products");
        UnityPurchasing.Initialize(products, HandleStoreInitialised);
    }

    private void HandleStoreInitialised()
    {
        Debug.Log("Purchasing initialised, store is ready");
        m_Initialised = true;
    }

    public void BuyProductID(string productID)
    {
        if (!m_Initialised)
        {
            Debug.LogWarning("Trying to buy product: " + productID + " but purchasing isn't initialised");
            return;
        }
        // The coin table doubles as the list of sellable products. Any ID outside the four packs
        // maps to 0 and is refused before the store is contacted.
        if (GetCoinsAwardedForProduct(productID) <= 0)
        {
            Debug.LogError("Trying to buy product: " + productID + " but it is not one of the coin packs");
            return;
        }
        Debug.Log("Attempting to buy product: " + productID);
        // Nothing is credited here. The outcome arrives later through HandlePurchaseSucceeded or
        // HandlePurchaseFailed.
        UnityPurchasing.InitiatePurchase(productID, HandlePurchaseSucceeded, HandlePurchaseFailed);
    }

    /// <summary>
    /// The store's price text for the product in the player's currency, e.g. "$0.99", or "N/A"
    /// when the store does not know it.
    /// </summary>
    public string GetLocalisedPriceString(string productID)
    {
        if (!m_Initialised)
        {
            Debug.LogWarning("Trying to get price of product: " + productID + " but purchasing isn't initialised");
            return "N/A";
        }
        Product product = UnityPurchasing.GetProduct(productID);
        if (product == null || product.metadata == null)
        {
            Debug.LogWarning("Store has no product: " + productID + ", can't get its price");
            return "N/A";
        }
        return product.metadata.localizedPriceString;
    }

    /// <summary>
    /// Asks the store to give back earlier purchases. The coin packs are consumables, which the
    /// store never restores, so only the outcome is logged.
    /// </summary>
    public void RestorePurchases()
    {
        if (!m_Initialised)
        {
            Debug.LogWarning("Trying to restore purchases but purchasing isn't initialised");
            return;
        }
        Debug.Log("Restoring purchases");
        UnityPurchasing.RestoreTransactions(HandleRestoreFinished);
    }

    private void HandleRestoreFinished(bool success)
    {
        Debug.Log("Restore purchases finished, success: " + success);
    }

    private void HandlePurchaseSucceeded(Product product)
    {
        string productID = product.definition.id;
        // The coin count is looked up again from the ID the store reports, so the credit follows
        // what was actually paid for.
        int coinsAwarded = GetCoinsAwardedForProduct(productID);
        Debug.Log("Purchase of product: " + productID + " succeeded, awarding " + coinsAwarded + " coins");

        P_EconomyManager.instance.AwardCredits(coinsAwarded, true);
        // Any purchase stops interstitial adverts.
        P_GameManager.instance.m_GameData.m_NumPurchasesMade++;
        // The save comes after the purchase counter is raised, so the new count reaches the file.
        P_GameManager.instance.SaveAllDataToFile();

        // The event fires only after the coins are awarded and the data saved. For example, a
        // price of 1.99 is reported as 199.
        SendEventPurchaseMadeSuccessfully(productID, GetPriceInCents(product));
    }

    private void HandlePurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        string productID = "UnknownProduct";
        // The store can report a failure without a product. The fallback ID keeps the log line
        // readable.
        if (product != null)
        {
            productID = product.definition.id;
        }
        Debug.Log("Purchase of product: " + productID + " failed, reason: " + failureReason + ". No coins awarded");
    }

    private int GetCoinsAwardedForProduct(string productID)
    {
        switch (productID)
        {
        case m_ProductIDCoinsPack1:
            return m_CoinsAwardedPack1;
        case m_ProductIDCoinsPack2:
            return m_CoinsAwardedPack2;
        case m_ProductIDCoinsPack3:
            return m_CoinsAwardedPack3;
        case m_ProductIDCoinsPack4:
            return m_CoinsAwardedPack4;
        // Unknown IDs give 0, which BuyProductID treats as "not for sale". A purchase with such an
        // ID would award no coins.
        default:
            return 0;
        }
    }

    /// <summary>
    /// The product's price in hundredths of the store currency, e.g. 0.99 gives 99.
    /// </summary>
    private int GetPriceInCents(Product product)
    {
        if (product.metadata == null)
        {
            return 0;
        }
        // decimal keeps the multiplication exact, and rounding only matters for prices with more
        // than two decimal places. decimal.Round rounds halves to even, so 2.345 becomes 234.5 and
        // then 234.
        return (int)decimal.Round(product.metadata.localizedPrice * 100m);
    }

    #region Events
    public void SendEventPurchaseMadeSuccessfully(string productName, int productCost)
    {
        // Raising an event with no subscribers would throw, so it is raised only when someone is
        // listening.
        if (OnPurchaseMadeSuccessfully != null)
        {
            OnPurchaseMadeSuccessfully(productName, productCost);
        }
    }
    #endregion
}

/*
 * Runs the coin shop screen. It opens either directly or when a zone unlock is refused for lack of
 * credits. On opening it counts the visit and sets up its four pack entries until the purchase
 * manager reports ready. On closing it logs an analytics event with the credit count, the zone
 * that led there and the last purchase made while open. If the shop was opened from a zone
 * attempt, closing also raises a static event saying whether that zone is now affordable.
 * Subscriptions are made in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICurrencyShop : UIGroup
{
    /// <summary>
    /// Set once Initialise has run at least once; it gates toggling the four entries.
    /// </summary>
    private bool m_Initialised = false;
    private bool m_InitialisedWithStoreReady = false;
    /// <summary>
    /// Set in Start; any close before then skips the analytics event, the zone event and the entry
    /// toggling.
    /// </summary>
    private bool m_FinishedStartup = false;

    /// <summary>
    /// Set by the cannot-afford handler and cleared by the close that reports it, so a later manual
    /// open is logged as manual.
    /// </summary>
    private bool m_OpenedFromAttemptedZonePurchase = false;
    private ZoneInfoPanel m_ZoneAttemptedToUnlock;

    /// <summary>
    /// Reset on each open; if nothing is bought, "NoProduct" and 0 are logged.
    /// </summary>
    private string m_LastProductPurchasedWhilstOpen = "NoProduct";
    private int m_LastProductPurchasedWhilstOpenPrice = 0;

    [SerializeField] private CreditsDisplay m_CreditsDisplay;
    [SerializeField] private UIGroup m_PurchasingOnline;

    [SerializeField] private UICurrencyShopEntry m_CurrencyShopEntry1;
    [SerializeField] private UICurrencyShopEntry m_CurrencyShopEntry2;
    [SerializeField] private UICurrencyShopEntry m_CurrencyShopEntry3;
    [SerializeField] private UICurrencyShopEntry m_CurrencyShopEntry4;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_CreditsDisplay);

        Util.WarnIfObjectNull(() => m_CurrencyShopEntry1);
        Util.WarnIfObjectNull(() => m_CurrencyShopEntry2);
        Util.WarnIfObjectNull(() => m_CurrencyShopEntry3);
        Util.WarnIfObjectNull(() => m_CurrencyShopEntry4);

        Util.WarnIfObjectNull(() => m_PurchasingOnline);
    }

    protected override void Start()
    {
        base.Start();

        m_FinishedStartup = true;

        ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += HandleEventTryingToUnlockZoneCantAfford;
        P_PurchaseManager.OnPurchaseMadeSuccessfully += HandleEventPurchaseMadeSuccessfully;
    }
    void OnDestroy()
    {
        ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= HandleEventTryingToUnlockZoneCantAfford;
        P_PurchaseManager.OnPurchaseMadeSuccessfully -= HandleEventPurchaseMadeSuccessfully;
    }

    //EVENT DELEGATES STUFF
    // delegate type for the event
    public delegate void CurrenyShopAction(ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone);

    // Static Event
    public static event CurrenyShopAction OnClosedAfterTryingToUnlockZone;

    //Method used to fire the event
    public void SendEventClosedAfterTryingToUnlockZone(ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone)
    {
        if (OnClosedAfterTryingToUnlockZone != null)
        {
            OnClosedAfterTryingToUnlockZone(zoneInfoPanel, canNowAffordZone);
        }
    }

    public override void SetActiveState(bool switchOn)
    {
        base.SetActiveState(switchOn);

        if(switchOn)
        {
            m_LastProductPurchasedWhilstOpen = "NoProduct";
            m_LastProductPurchasedWhilstOpenPrice = 0;

            // Counts every open, including opens triggered by a refused zone unlock.
            P_GameManager.instance.m_GameData.m_NumTimesOpenedShopScreen++;

            // Set up again until it has been set up with the purchase manager ready, so the
            // entries get the store's prices and buy buttons.
            if (!m_InitialisedWithStoreReady)
            {
                Initialise();
            }
        }
        else
        {
            if (m_FinishedStartup)
            {
                // Runs before the flag below is cleared, so the analytics still see that the shop
                // was opened from a zone attempt.
                AnalyticsEvent_ExitedShop();

                if (m_OpenedFromAttemptedZonePurchase)
                {
                    m_OpenedFromAttemptedZonePurchase = false;

                    bool zoneNowUnlockable = false;
                    // The zone counts as unlockable when the credits cover its cost, as when
                    // unlocking it. For example, a cost of 100 with 100 credits reports true.
                    if (m_ZoneAttemptedToUnlock.GetZoneUnlockCost() <= P_GameManager.instance.m_GameData.m_NumCredits)
                    {
                        zoneNowUnlockable = true;
                    }

                    SendEventClosedAfterTryingToUnlockZone(m_ZoneAttemptedToUnlock, zoneNowUnlockable);
                }
            }
        }

        // Entries are toggled only after setup, because before Initialise they hold no product
        // data.
        if(m_FinishedStartup && m_Initialised)
        {
            m_CurrencyShopEntry1.SetActiveState(switchOn);
            m_CurrencyShopEntry2.SetActiveState(switchOn);
            m_CurrencyShopEntry3.SetActiveState(switchOn);
            m_CurrencyShopEntry4.SetActiveState(switchOn);
        }
    }

    void Initialise()
    {
        // The credits display starts from the stored credit count.
        m_CreditsDisplay.Initialise(P_GameManager.instance.m_GameData.m_NumCredits);

        if (!P_PurchaseManager.instance.m_Initialised)
        {
            // Only a warning; setup continues with whatever the purchase manager currently holds.
            Debug.LogWarning("Purchase managed is not initialised. Showing shop screen regardless.");
        }

        m_PurchasingOnline.SetActiveState(true);

        // Each entry gets a store product id plus the coins awarded and the bonus percentage read
        // from the purchase manager.
        m_CurrencyShopEntry1.Initialise("com.vallanix.hangline.coinspackage1", P_PurchaseManager.instance.m_CoinsAwardedPack1, P_PurchaseManager.instance.m_PercentageExtraPack1);
        m_CurrencyShopEntry2.Initialise("com.vallanix.hangline.coinspackage2", P_PurchaseManager.instance.m_CoinsAwardedPack2, P_PurchaseManager.instance.m_PercentageExtraPack2);
        m_CurrencyShopEntry3.Initialise("com.vallanix.hangline.coinspackage3", P_PurchaseManager.instance.m_CoinsAwardedPack3, P_PurchaseManager.instance.m_PercentageExtraPack3);
        m_CurrencyShopEntry4.Initialise("com.vallanix.hangline.coinspackage4", P_PurchaseManager.instance.m_CoinsAwardedPack4, P_PurchaseManager.instance.m_PercentageExtraPack4);

        // Set last. Opens run Initialise again until it has run with the purchase manager ready.
        m_InitialisedWithStoreReady = P_PurchaseManager.instance.m_Initialised;
        m_Initialised = true;
    }

    void AnalyticsEvent_ExitedShop()
    {
        // Defaults used when the shop was opened manually: a label of EnteredShopManually and a
        // cost of 0.
        string attemptedPeakNotUnlock = "EnteredShopManually";
        int costOfZoneAttemptedUnlock = 0;

        if (m_OpenedFromAttemptedZonePurchase)
        {
            // Logs the zone name passed through the localisation lookup, not the raw key.
            attemptedPeakNotUnlock = I2.Loc.ScriptLocalization.Get(m_ZoneAttemptedToUnlock.GetZoneName());
            costOfZoneAttemptedUnlock = m_ZoneAttemptedToUnlock.GetZoneUnlockCost();
        }

        string nextCheapestPeak = P_EconomyManager.instance.MainMenuGetNextCheapestPeakName();

        Dictionary<string, object> eventParamaters = new Dictionary<string, object>();
        eventParamaters.Add("NumCredits", P_GameManager.instance.m_GameData.m_NumCredits);
        eventParamaters.Add("EnteredShopFromAttemptPeakPurchase", m_OpenedFromAttemptedZonePurchase);
        eventParamaters.Add("PeakAttemptedToUnlock", attemptedPeakNotUnlock);
        eventParamaters.Add("PeakAttemptedToUnlockCost", costOfZoneAttemptedUnlock);
        eventParamaters.Add("NextCheapestPeak", nextCheapestPeak);
        eventParamaters.Add("LastProductPurchasedWhilstOpen", m_LastProductPurchasedWhilstOpen);
        eventParamaters.Add("LastProductPurchasedWhilstOpenPrice", m_LastProductPurchasedWhilstOpenPrice);

        // Sent under the event name ExitedShop with seven parameters.
        P_AnalyticsManager.instance.MiscEvent("ExitedShop", eventParamaters);
    }

    void HandleEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
    {
        // The zone is stored before opening because closing reads it to check affordability.
        m_ZoneAttemptedToUnlock = zoneInfoPanel;
        m_OpenedFromAttemptedZonePurchase = true;

        // Opening goes through the overridden SetActiveState, so the counting and setup above
        // apply.
        SetActiveState(true);
    }

    void HandleEventPurchaseMadeSuccessfully(string productName, int productCost)
    {
        // Only the latest purchase is kept; an earlier one in the same visit is overwritten.
        m_LastProductPurchasedWhilstOpen = productName;
        m_LastProductPurchasedWhilstOpenPrice = productCost;
    }
}

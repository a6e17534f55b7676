/*
 * Shows a "need more coins" dialogue when the currency shop closes after a zone unlock failed and
 * the player still can't afford it, with an ad button for earning coins. The failed zone panel is
 * kept in m_ZoneFailedToUnlock between the shop event and a later ad reward. That lets a
 * successful ad award the credits, save and retry the unlock by clicking the zone again. Showing
 * and automatic closing are broadcast through static events.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIDialogueBox : UIGroup
{
    /// <summary>
    /// Created once in Awake from the prefab and reused every time the dialogue shows.
    /// </summary>
    private AdButton m_AdButtonEarnExtraCoins;
    /// <summary>
    /// Set by the shop-closed handler and cleared after an ad reward retries the unlock, so a later
    /// reward with no pending zone only awards credits.
    /// </summary>
    private ZoneInfoPanel m_ZoneFailedToUnlock;

    [SerializeField]
    private AdButton m_Prefab_AdButtonEarnExtraCoins;

    [SerializeField]
    private Transform m_AdButtonAnchor;
    [SerializeField]
    private Text m_TextInfoHeading;
    [SerializeField]
    private Text m_TextInfoDetail;
    [SerializeField]
    private Localize m_LocalizeInfoHeading;
    [SerializeField]
    private LocalizationParamsManager m_ParamNumCoins;

    public delegate void InfoDialogueAction();

    public static event InfoDialogueAction OnDialogueClosedAutomatically;
    public static event InfoDialogueAction OnDialogueDisplayed;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_TextInfoHeading);
        Util.WarnIfObjectNull(() => m_TextInfoDetail);
        Util.WarnIfObjectNull(() => m_Prefab_AdButtonEarnExtraCoins);
        Util.WarnIfObjectNull(() => m_AdButtonAnchor);
        Util.WarnIfObjectNull(() => m_LocalizeInfoHeading);
        Util.WarnIfObjectNull(() => m_ParamNumCoins);

        // Parenting with worldPositionStays false keeps the button's prefab-local layout under the
        // anchor instead of its world position.
        m_AdButtonEarnExtraCoins = Instantiate(m_Prefab_AdButtonEarnExtraCoins);
        m_AdButtonEarnExtraCoins.gameObject.transform.SetParent(m_AdButtonAnchor, false);
    }

    protected override void Start()
    {
        base.Start();
        // Both are static events, so OnDestroy has to remove these handlers or the events keep
        // holding and calling this destroyed dialogue.
        UICurrencyShop.OnClosedAfterTryingToUnlockZone += HandleEventCloseCurrencyShopAfterFailedZoneUnlock;
        AdButton.OnCoinEarnAdFinishedSuccessfully += HandleEventCoinEarnAdFinishedSuccessfully;
    }

    void OnDestroy()
    {
        UICurrencyShop.OnClosedAfterTryingToUnlockZone -= HandleEventCloseCurrencyShopAfterFailedZoneUnlock;
        AdButton.OnCoinEarnAdFinishedSuccessfully -= HandleEventCoinEarnAdFinishedSuccessfully;
    }

    private void HandleEventCloseCurrencyShopAfterFailedZoneUnlock(ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone)
    {
        m_ZoneFailedToUnlock = zoneInfoPanel;

        // When the player can now afford the zone, the unlock is retried at once and no dialogue
        // appears.
        if (canNowAffordZone)
        {
            zoneInfoPanel.DelegateZoneClicked();
        }
        else
        {
            StartCoroutine("CR_DisplayDialogueAfterDelay");
        }
    }

    private IEnumerator CR_DisplayDialogueAfterDelay()
    {
        yield return new WaitForEndOfFrame();

        // For example, a cost of 500 with 350 credits held gives 150. A result of 0 or below is
        // logged and shown as 0.
        int numCoinsNeeded = (m_ZoneFailedToUnlock.GetZoneUnlockCost() - P_GameManager.instance.m_GameData.m_NumCredits);

        if (numCoinsNeeded <= 0)
        {
            Debug.LogWarning("Something weird happened, saying we need negative coin value to unlock zone. Setting to zero.");
            numCoinsNeeded = 0;
        }

        m_LocalizeInfoHeading.SetTerm(Constants.m_LKEY_MainMenu_Dialogue_NeedMoreCoins);
        m_ParamNumCoins.SetParameterValue(Constants.m_LOC_Param_NumCoins, numCoinsNeeded.ToString(), true);
        m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak;

        DialogueDisplayed();
    }

    private void DialogueDisplayed()
    {
        SendEventDialogueDisplayed();
        SetActiveStateWithFade(true, 1f);
        m_AdButtonEarnExtraCoins.Initialise(0);
    }

    public void HandleEventCoinEarnAdFinishedSuccessfully(int credits)
    {
        // Every successful coin ad reaches this handler, whether or not the dialogue is showing.
        // It is hidden at once without a fade, and the closed event fires in both the warning and
        // award branches.
        SetActiveState(false);
        SendEventDialogueClosedAutomatically();

        if (credits <= 0)
        {
            Debug.LogWarning("Something wrong - trying to earn: " + credits + " from watching an ad");
        }
        else
        {
            P_EconomyManager.instance.AwardCredits(credits, true);
            P_GameManager.instance.SaveAllDataToFile();

            Debug.Log("Ad finished successfully. Num credits for watching ad: " + credits + ", num credits in game data now: " + P_GameManager.instance.m_GameData.m_NumCredits);

            if (m_ZoneFailedToUnlock != null)
            {
                m_ZoneFailedToUnlock.DelegateZoneClicked();
                m_ZoneFailedToUnlock = null;
            }
        }
    }

    public void SendEventDialogueClosedAutomatically()
    {
        if (OnDialogueClosedAutomatically != null)
        {
            OnDialogueClosedAutomatically();
        }
    }

    public void SendEventDialogueDisplayed()
    {
        if (OnDialogueDisplayed != null)
        {
            OnDialogueDisplayed();
        }
    }
}

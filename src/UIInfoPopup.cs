/*
 * Shows a popup when the level menu reports that bonus challenges, endless mode or the first peak
 * have become available. Each handler fills in the heading and detail text, remembers which real
 * menu button the popup stands for and places the tap hint. It then fades the popup in and plays
 * the hint animation. Tapping the popup invokes the remembered button, fades the popup out and
 * broadcasts that it closed.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIInfoPopup : UIGroup
{
    /// <summary>
    /// Set by each Display method and read by Button_ExecuteLinkedSelectorButton, so a popup has to
    /// be displayed before its tap is handled.
    /// </summary>
    private Button m_ButtonRealSelector;
    private RectTransform m_RectTapHint;
    /// <summary>
    /// The hint's authored position. Each popup sets the hint from this value, so offsets don't
    /// build up across showings.
    /// </summary>
    private Vector2 m_RectTapHintOriginalPos;

    [SerializeField]
    private Text m_TextInfoHeading;
    [SerializeField]
    private Text m_TextInfoDetail;
    [SerializeField]
    private Button m_ButtonFakeSelectorButton;
    [SerializeField]
    private Animator m_AnimatorTapHint;
    [SerializeField]
    private UIGroup m_UIGroupTapHint;
    [SerializeField]
    private UIGroup m_UIGroupEarnCoinsFasterButton;
    [SerializeField]
    private Button m_ButtonEarnCoinsFaster;
    [SerializeField]
    private Vector2 m_TapHintOffsetForPeak;

    public delegate void InfoPopupAction();

    public static event InfoPopupAction OnPopupClosed;
    public static event InfoPopupAction OnPopupDisplayed;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_TextInfoHeading);
        Util.WarnIfObjectNull(() => m_TextInfoDetail);
        Util.WarnIfObjectNull(() => m_UIGroupTapHint);
        Util.WarnIfObjectNull(() => m_UIGroupEarnCoinsFasterButton);

        m_RectTapHint = m_UIGroupTapHint.GetComponent<RectTransform>();
        Util.WarnIfObjectNull(() => m_RectTapHint);
        m_RectTapHintOriginalPos = m_RectTapHint.anchoredPosition;
    }

    protected override void Start()
    {
        base.Start();
        // These are static LevelMenu events, so each subscription has a matching removal in
        // OnDestroy.
        LevelMenu.OnShowBonusChallengeInfoPopup += HandleEventShowBonusChallengePopup;
        LevelMenu.OnShowEndlessModeInfoPopup += HandleEventShowEndlessModeInfoPopup;
        LevelMenu.OnShowFirstPeakAvailableInfoPopup += HandleEventShowPeakAvailablePopup;
    }

    void OnDestroy()
    {
        LevelMenu.OnShowBonusChallengeInfoPopup -= HandleEventShowBonusChallengePopup;
        LevelMenu.OnShowEndlessModeInfoPopup -= HandleEventShowEndlessModeInfoPopup;
        LevelMenu.OnShowFirstPeakAvailableInfoPopup -= HandleEventShowPeakAvailablePopup;
    }

    private void DisplayPopupForEndlessModeUnlock(EndlessModeInfoPanel endlessModeInfoPanel)
    { 
        // The earn-coins button is hidden for the endless, bonus challenge and peak popups.
        m_UIGroupEarnCoinsFasterButton.SetActiveState(false);
        m_TextInfoHeading.text = ScriptLocalization.MainMenu_InfoPopup_EndlessModeUnlocked;
        m_TextInfoDetail.text = ScriptLocalization.LevelLauncher_EndlessMountainLevelDescription;
        // Only the button reference is kept; its click listeners run later, when the popup is
        // tapped.
        m_ButtonRealSelector = endlessModeInfoPanel.GetLevelSelectButton();
        m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos;
    }

    private void DisplayPopupForBonusChallengeUnlock(LevelInfoPanel levelInfoPanel)
    {
        m_UIGroupEarnCoinsFasterButton.SetActiveState(false);
        m_TextInfoHeading.text = ScriptLocalization.MainMenu_InfoPopup_BonusChallengesUnlocked;
        m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_BonusChallengesDescription;
        m_ButtonRealSelector = levelInfoPanel.GetLevelSelectButton();
        m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos;
    }

    private void DisplayPopupForFirstPeakAvailable(ZoneInfoPanel zoneInfoPanel)
    {
        m_UIGroupEarnCoinsFasterButton.SetActiveState(false);
        m_TextInfoHeading.text = ScriptLocalization.MainMenu_InfoPopup_FirstPeakAvailableToUnlock;
        m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_FirstPeakAvailableDescription;
        m_ButtonRealSelector = zoneInfoPanel.GetZoneUnlockButton();

        // Only the peak popup moves the hint; the endless and bonus challenge popups put it back.
        m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos + m_TapHintOffsetForPeak;
    }

    private void DisplayPopupForTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
    {
        m_UIGroupEarnCoinsFasterButton.SetActiveState(true);
        zoneInfoPanel.SetActiveState(false);
        m_TextInfoHeading.text = ScriptLocalization.MainMenu_NotEnoughFunds;
        m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak;
        m_ButtonRealSelector = m_ButtonEarnCoinsFaster;
    }

    public void Button_ExecuteLinkedSelectorButton()
    {   
        // The fade-out starts before the real button runs, so anything its listeners open appears
        // while this popup is fading. The closed event fires only after those listeners have
        // returned.
        SetActiveStateWithFade(false, 0.5f);
        // onClick.Invoke calls the listeners directly, without any pointer event reaching the real
        // button.
        m_ButtonRealSelector.onClick.Invoke();

        SendEventPopupClosed();
    }

    private void HandleEventShowBonusChallengePopup(LevelInfoPanel levelInfoPanel)
    {
        DisplayPopupForBonusChallengeUnlock(levelInfoPanel);
        PopupDisplayed();
    }

    private void HandleEventShowEndlessModeInfoPopup(EndlessModeInfoPanel endlessModeInfoPanel)
    {
        DisplayPopupForEndlessModeUnlock(endlessModeInfoPanel);
        PopupDisplayed();
    }

    private void HandleEventShowPeakAvailablePopup(ZoneInfoPanel zoneInfoPanel)
    {
        DisplayPopupForFirstPeakAvailable(zoneInfoPanel);
        PopupDisplayed();
    }

    private void HandleEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
    {
        DisplayPopupForTryingToUnlockZoneCantAfford(zoneInfoPanel);
        PopupDisplayed();
    }

    /// <summary>
    /// Shared by every handler. It raises the displayed event, fades the popup in over 1 second and
    /// restarts the tap hint's "UITapHint" animation state.
    /// </summary>
    private void PopupDisplayed()
    {
        SendEventPopupDisplayed();
        SetActiveStateWithFade(true, 1f);
        m_AnimatorTapHint.Play("UITapHint");
    }

    public void SendEventPopupClosed()
    {
        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
    }

    public void SendEventPopupDisplayed()
    {
        if (OnPopupDisplayed != null)
        {
            OnPopupDisplayed();
        }
    }
}

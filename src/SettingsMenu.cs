/*
 * Backs the settings screen's buttons by forwarding to the game manager and purchase manager
 * singletons: toggling power saving, switching language, opening links and restoring purchases.
 * The battery icon is refreshed from the manager's stored mode at Start and after every toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : UIGroup
{
    [SerializeField] private Image m_BatterySavingIcon;

    [SerializeField] private UIGroup m_UIGroupOptionalRestorePurchases;


    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_UIGroupOptionalRestorePurchases);
    }
    protected override void Start()
    {
        base.Start();

        UpdateBatterySavingIndicator();
    }

    /// <summary>
    /// The string goes straight to Application.OpenURL, so the button must supply the full address.
    /// </summary>
    public void OpenUpExternalLink(string externalLink)
    {
        Application.OpenURL(externalLink);
    }

    public void ToggleBatterySavingMode()
    {
        // Any nonzero stored mode counts as on, so toggling from it switches power saving off.
        if (P_GameManager.instance.m_PowerSavingMode == 0)
        {
            P_GameManager.instance.SetPowerSavingMode(true);
        }
        else
        {
            P_GameManager.instance.SetPowerSavingMode(false);
        }

        UpdateBatterySavingIndicator();
    }
    /// <summary>
    /// The icon shows exactly when the stored mode is nonzero.
    /// </summary>
    void UpdateBatterySavingIndicator()
    {
        if (P_GameManager.instance.m_PowerSavingMode == 0)
        {
            m_BatterySavingIcon.enabled = false;
        }
        else
        {
            m_BatterySavingIcon.enabled = true;
        }
    }

    public void ChangeLanguage(string languageCode)
    {
        P_GameManager.instance.SetLanguage(languageCode);
    }

    public void Button_RestorePurchases()
    {
        P_PurchaseManager.instance.RestorePurchases();
    }
}

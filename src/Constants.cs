/// <summary>
/// Fixed strings shared by the UI code. m_LKEY_ values are localisation term keys; m_LOC_Param_
/// values are parameter names that appear in the translations as {[Name]}.
/// </summary>
public static class Constants
{
    // Localisation term keys
    public const string m_LKEY_LevelIntro_ObjectiveCompleteLevelInTimeLimit = "LevelIntro_ObjectiveCompleteLevelInTimeLimit";
    public const string m_LKEY_LevelIntro_ObjectiveReachTopUnderInjuryLimit = "LevelIntro_ObjectiveReachTopUnderInjuryLimit";
    public const string m_LKEY_MainMenu_CurrencyShop_PercentFree = "MainMenu_CurrencyShop_PercentFree";
    public const string m_LKEY_MainMenu_Dialogue_NeedMoreCoins = "MainMenu_Dialogue_NeedMoreCoins";
    /// <summary>
    /// Added to a zone name term to get its description term, e.g. PeakName_1 gives PeakName_1_Desc.
    /// </summary>
    public const string m_LKEY_ZoneNameDescSuffix = "_Desc";

    // Localisation parameter names
    public const string m_LOC_Param_NumCoins = "NumCoins";
    public const string m_LOC_Param_Time = "Time";
    public const string m_LOC_Param_NumInjuries = "NumInjuries";
    public const string m_LOC_Param_PercentageExtra = "PercentageExtra";
    public const string m_LOC_Param_StageNum = "StageNum";
}

/*
 * Shows the level's objective text when a level begins and fades it out when the climb starts.
 * Endless mode fills the text on level load from the stored best height. Normal levels fill it
 * once challenges are initialised, either as plain localised text or as a localisation term with a
 * time or injury parameter, depending on the challenge type.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LevelObjective : UIGroup {

    [SerializeField]
    private Text m_TextObjective;

    [SerializeField]
    private Localize m_LocalizedObjective;
    [SerializeField]
    private LocalizationParamsManager m_ParamsManager;

    protected override void Start() {
        base.Start();

        // The three handlers are removed again in OnDestroy.
        LevelManager.OnLevelLoaded += HandleEventLevelLoaded;
        ChallengeManager.OnChallengesInitialised += HandleEventChallengesInitialised;
        LevelManager.OnStartedClimbingMountain += HandleEventStartedClmibingMountain;
    }

    private void OnDestroy() {
        LevelManager.OnLevelLoaded -= HandleEventLevelLoaded;
        ChallengeManager.OnChallengesInitialised -= HandleEventChallengesInitialised;
        LevelManager.OnStartedClimbingMountain -= HandleEventStartedClmibingMountain;
    }

    /// <summary>
    /// Only endless mode is handled here, because normal levels set their objective in
    /// HandleEventChallengesInitialised.
    /// </summary>
    void HandleEventLevelLoaded() {
        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            // In endless mode, the challenge manager will not be advancing to the next challenge 
            // so we need to display info about endless mode here

            // Announce high score, if there was a high score preveiously
            if (Util.WasThereADifferentSceneLoadedBeforeThis()) {
                // This is reached only when a different scene was loaded before this one, so
                // reloading the same scene shows no objective. A stored height of exactly 0
                // selects the plain objective. Otherwise the previous best is appended, so 152.4
                // becomes "152m".
                if (P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed == 0f) {
                    m_TextObjective.text = ScriptLocalization.LevelIntro_ObjectiveEndlessMode;
                }
                else {
                    m_TextObjective.text = ScriptLocalization.LevelIntro_ObjectiveEndlessMode_BeatPreviousScore + P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString("F0") + "m";
                }

                SetActiveStateWithFade(true, 1f);
            }
        }
    }

    void HandleEventChallengesInitialised() {
        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            // This should get turned on in Endless mode, handled above
            Debug.Log("Something weird going on - LevelObjective.cs things we're in Endless mode but we're trying to setup challenges");
        }

        // Execution continues after the log above, so an endless-mode call still reads the current
        // challenge.
        switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType) {
            case ChallengeType.None:
                // Returning here skips the fade-in, so the objective stays hidden for a
                // no-challenge level unless the game has just started fresh.
                if (!P_GameManager.instance.m_FreshStart) {
                    // Unless this is a fresh start, don't display the objective
                    // Just reminding 'em again is annoying
                    return;
                }

                m_TextObjective.text = ScriptLocalization.LevelIntro_ObjectiveReachTop;
                break;
            case ChallengeType.Timed:
                m_LocalizedObjective.SetTerm(Constants.m_LKEY_LevelIntro_ObjectiveCompleteLevelInTimeLimit);
                // The time limit is formatted with no decimals, so 90.0 becomes "90".
                m_ParamsManager.SetParameterValue(Constants.m_LOC_Param_Time, ChallengeManager.instance.m_CurrentChallenge.m_MaxTime.ToString("F0"), true);
                break;
            case ChallengeType.Injury:
                m_LocalizedObjective.SetTerm(Constants.m_LKEY_LevelIntro_ObjectiveReachTopUnderInjuryLimit);
                m_ParamsManager.SetParameterValue(Constants.m_LOC_Param_NumInjuries, ChallengeManager.instance.m_CurrentChallenge.m_MaxInjuries.ToString(), true);
                break;
            default:
                break;
        }

        SetActiveStateWithFade(true, 1f);
    }

    void HandleEventStartedClmibingMountain() {
        // The objective is only faded when it was actually shown, since some paths above never
        // activate it.
        if (m_GroupActive) {
            SetActiveStateWithFade(false, 1.5f);
        }
    }
}

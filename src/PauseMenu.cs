/*
 * Runs the pause screen, which shows the credit count, the level name and, outside endless mode,
 * the star rating. Its SetActiveState override pauses and resumes the level together with the
 * menu's visibility. Awake creates the credits display, Start fills in the static content, and
 * each opening refreshes the credits and stars. Leaving to the menu raises a static event for
 * other code to handle.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PauseMenu : UIGroup {

    /// <summary>
    /// Created in Awake, so it exists before Start initialises it and before SetActiveState
    /// refreshes it.
    /// </summary>
    private CreditsDisplay m_CreditsDisplay;

    [SerializeField]
    private CreditsDisplay m_Prefab_CreditsDisplay;
    [SerializeField]
    private Transform m_AnchorCreditsDisplayTotal;

    [SerializeField]
    private Text m_Text_LevelName;
    [SerializeField]
    private Localize m_LocalizeLevelName;
    [SerializeField]
    private LevelStarRating m_LevelStarRating;

    [SerializeField]
    private UIGroup m_UIGroupDebugPauseMenu;

    protected override void Awake() {
        base.Awake();

        Util.WarnIfObjectNull(() => m_Prefab_CreditsDisplay);
        Util.WarnIfObjectNull(() => m_AnchorCreditsDisplayTotal);
        Util.WarnIfObjectNull(() => m_LevelStarRating);
        Util.WarnIfObjectNull(() => m_Text_LevelName);
        Util.WarnIfObjectNull(() => m_UIGroupDebugPauseMenu);

        m_CreditsDisplay = GameObject.Instantiate(m_Prefab_CreditsDisplay);
        m_CreditsDisplay.gameObject.transform.SetParent(m_AnchorCreditsDisplayTotal, false);
    }

    protected override void Start() {
        base.Start();

        m_CreditsDisplay.SetActiveState(true);
        // This starting value is replaced with the real credit total each time the menu opens.
        m_CreditsDisplay.Initialise(0);

        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            m_Text_LevelName.text = ScriptLocalization.LevelMenu_EndlessModeLevelName;
        }
        else {
            // The localisation key is "LevelName_" followed by the current scene's name key.
            string levelNameKey = "LevelName_" + Util.GetCurrentSceneNameKey();
            m_LocalizeLevelName.SetTerm(levelNameKey);
        }

        // The debug section is only hidden in full release builds, and it keeps its inspector
        // state otherwise.
        if (P_GameManager.instance.IsFullReleaseBuild()) {
            m_UIGroupDebugPauseMenu.SetActiveState(false);
        }
    }

    public void RestartLevel() {
        LevelManager.instance.ReStartLevel();
    }

    public void ReturnToMenu() {
        // The exit event is raised straight away, without waiting for the 1-second fade to finish.
        SetActiveStateWithFade(false, 1f);
        SendEventLevelExited();
    }

    /// <summary>
    /// Menu visibility and the pause state are kept together. When LevelManager.instance is
    /// missing, only the menu's visibility changes. Each opening re-reads the credits and the star
    /// count, so values changed since the last pause are shown.
    /// </summary>
    public override void SetActiveState(bool setActive) {
        base.SetActiveState(setActive);

        if (LevelManager.instance == null) {
            return;
        }

        if (setActive) {
            LevelManager.instance.SetPauseState(true);

            m_CreditsDisplay.SetCreditValueDirectly(P_GameManager.instance.m_GameData.m_NumCredits);

            if (LevelManager.instance.m_GameMode == GameMode.Endless) {
                m_LevelStarRating.SetActiveState(false);
            }
            else {
                m_LevelStarRating.SetActiveState(true);
                m_LevelStarRating.SetInitialStarRating(PickupManager.instance.m_NumLevelPickupsCollectedEver);
            }

        }
        else {
            LevelManager.instance.SetPauseState(false);
        }
    }
    
    /// <summary>
    /// This is static, so subscribers must remove themselves. SendEventLevelExited is the only code
    /// shown that raises it.
    /// </summary>
    public static event PauseMenuAction OnLevelExitFromPauseMenu;
    public delegate void PauseMenuAction();

    public void SendEventLevelExited() {
        // The delegate is null when there are no subscribers, so it is checked before the call.
        if (OnLevelExitFromPauseMenu != null) {
            OnLevelExitFromPauseMenu();
        }
    }
}

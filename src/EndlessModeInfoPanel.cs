/*
 * Drives the info panel that follows the endless-mode zone on the map. It shows or hides the panel
 * and its completed and best-height parts, depending on whether the endless mountain is unlocked
 * and has been climbed. It also reacts to clicks on the zone and counts the best height up after a
 * run. Awake finds the zone in the scene and anchors the panel to it, and Start registers the
 * click callback, so a zone object must be present before both run. Requests to load the level or
 * open the launcher leave through static events for other code to handle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndlessModeInfoPanel : UIGroup
{
    /// <summary>
    /// The one zone found by type in Awake; UpdateState also sets its material to match its lock
    /// state.
    /// </summary>
    private MapZoneEndless m_MapZoneEndless;

    [SerializeField]
    private ParticleSystem m_LevelUnlockedParticleAnim;

    [SerializeField]
    private UIFoldOut m_GroupInaccessible;

    [SerializeField]
    private Button m_ButtonLevelSelect;

    [SerializeField]
    private Text m_TextButton;

    [SerializeField]
    private Text m_TextHeightClimbed;

    [SerializeField]
    private UIGroup m_UIGroupLevelCompleted;

    [SerializeField]
    private UIGroup m_UIGroupLevelHighlight;

    [SerializeField]
    private UIGroup m_UIGroupHeightClimbed;

    [SerializeField]
    private UIGroup m_UIGroupLevelSelector;

    /// <summary>
    /// Meters added on each frame of the count in CR_PlayCompletedAnim.
    /// </summary>
    [SerializeField]
    private int m_NumMetersToChangeByPerFrame = 2;

    public delegate void EndlessPanelAction(string levelName);

    public delegate void EndlessPanelLoadAction();

    public static event EndlessPanelAction OnLoadLevelRequest;

    public static event EndlessPanelLoadAction OnDisplayLevelLauncher;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_ButtonLevelSelect);
        Util.WarnIfObjectNull(() => m_TextButton);
        Util.WarnIfObjectNull(() => m_TextHeightClimbed);
        Util.WarnIfObjectNull(() => m_UIGroupLevelCompleted);
        Util.WarnIfObjectNull(() => m_UIGroupHeightClimbed);
        Util.WarnIfObjectNull(() => m_GroupInaccessible);
        Util.WarnIfObjectNull(() => m_UIGroupLevelSelector);
        Util.WarnIfObjectNull(() => m_UIGroupLevelHighlight);

        m_MapZoneEndless = FindObjectOfType<MapZoneEndless>();
        Util.WarnIfObjectNull(() => m_MapZoneEndless);

        var followWorldObjLevelInfo = GetComponent<UIFollowWorldObject>();
        Util.WarnIfObjectNull(() => followWorldObjLevelInfo);

        // Anchors the panel to the zone so it tracks the zone's position.
        followWorldObjLevelInfo.m_WorldObjToFollow = m_MapZoneEndless.gameObject;
    }

    // Start() is called before the first frame
    protected override void Start()
    {
        base.Start();

        // Assignment rather than adding to a list, so this panel replaces any earlier click
        // handler on the zone.
        m_MapZoneEndless.Handler_OnZoneClicked = new MapZoneEndless.DelOnZoneClicked(DelegateZoneClicked);
    }

    public void DelegateZoneClicked()
    {
        // While locked, a click unfolds the inaccessible notice; the highlight is hidden in either
        // case.
        if (!P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked)
        {
            m_GroupInaccessible.SetActiveState(true);
        }

        m_UIGroupLevelHighlight.SetActiveState(false);
    }

    public Button GetLevelSelectButton()
    {
        return m_ButtonLevelSelect;
    }

    public void UpdateState(bool fadeIn)
    {
        if (P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked)
        {
            m_MapZoneEndless.UpdateMaterialBasedOnZoneStatus(ZoneStatus.Playable);

            if (fadeIn)
            {
                SetActiveStateWithFade(true, 1.0f);
            }
            else
            {
                SetActiveState(true);
            }

            // A best height of zero is treated as never having climbed, so the completed and
            // height parts stay hidden.
            if (P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed == 0)
            {
                m_UIGroupLevelCompleted.SetActiveState(false);
                m_UIGroupHeightClimbed.SetActiveState(false);
            }
            else
            {
                m_UIGroupLevelCompleted.SetActiveState(true);
                m_UIGroupHeightClimbed.SetActiveState(true);
                // F0 rounds to whole meters, e.g. 123.6 becomes "124m".
                m_TextHeightClimbed.text = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString("F0") + "m";
            }

            m_UIGroupLevelSelector.SetActiveState(true);
        }
        else
        {
            m_MapZoneEndless.UpdateMaterialBasedOnZoneStatus(ZoneStatus.Inaccessible);

            SetActiveState(false);
        }
    }

    public void Button_LoadEndlessMode()
    {
        SendEventLoadLevelRequest("EB_EndlessBase");
    }

    public void Button_DisplayLevelLauncher()
    {
        SendEventDisplayLevelLauncher();
    }

    public void Handler_PlayRevealAnimation(LevelData levelData)
    {
        // The unlock burst plays only when this is not the first scene loaded.
        if (!Util.IsThisTheFirstSceneWeLoaded())
        {
            m_LevelUnlockedParticleAnim.Play();
        }
    }

    public void PlayCompletedAnim(bool completedForFirstTime, bool beatPreviousScore, float previousHeight)
    {
        StartCoroutine(CR_PlayCompletedAnim(completedForFirstTime, beatPreviousScore, previousHeight));
    }

    private IEnumerator CR_PlayCompletedAnim(bool completedForFirstTime, bool beatPreviousScore, float previousHeight)
    {
        // A first completion scales the completed group in and pauses 0.6 s; otherwise it appears
        // at once.
        if (completedForFirstTime)
        {
            m_UIGroupLevelCompleted.SetActiveStateWithScale(true);

            yield return new WaitForSeconds(0.6f);
        }
        else
        {
            m_UIGroupLevelCompleted.SetActiveState(true);
        }

        if (beatPreviousScore)
        {
            // The old best is shown first so the count can rise from it to the stored new best.
            m_TextHeightClimbed.text = previousHeight.ToString("F0") + "m";
        }

        m_UIGroupHeightClimbed.SetActiveStateWithScale(true);

        yield return new WaitForSeconds(0.7f);

        if (beatPreviousScore)
        {
            bool heightValuesAreTheSame = false;
            float currentHeightValue = previousHeight;
            float newHeightValue = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed;

            while (!heightValuesAreTheSame)
            {
                // Example: previous 100, new 107, step 2 shows 102, 104, 106, then 108 clamped to
                // 107, five frames. The count only rises, so a new value below the start is shown
                // after the first step.
                currentHeightValue += m_NumMetersToChangeByPerFrame;

                if (currentHeightValue > newHeightValue)
                {
                    currentHeightValue = newHeightValue;

                    heightValuesAreTheSame = true;
                }

                m_TextHeightClimbed.text = currentHeightValue.ToString("F0") + "m";

                yield return new WaitForEndOfFrame();
            }
        }
    }

    public void SendEventLoadLevelRequest(string levelName)
    {
        if (OnLoadLevelRequest != null)
        {
            OnLoadLevelRequest(levelName);
        }
    }

    public void SendEventDisplayLevelLauncher()
    {
        if (OnDisplayLevelLauncher != null)
        {
            OnDisplayLevelLauncher();
        }
    }
}

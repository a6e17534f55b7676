/*
 * Drives one level launcher panel that several static events fill in. Level info, endless mode,
 * map zone clicks, endless zone clicks and hint messages each pick which text group shows, the
 * colours and what the play button does, then fade the panel in. The play button raises
 * OnLoadLevelRequest with a level id and fades the panel out, and a displayed info popup hides it.
 * Handlers are subscribed in Start and removed in OnDestroy, so each subscription needs a matching
 * removal.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class UILevelLauncher : UIGroup 
{
	[SerializeField]
	private Image m_ImageBackground;
	
	[SerializeField]
	private Text m_TextLevelName;
	
	[SerializeField]
	private Text m_TextChallengeHeading;
	[SerializeField]
	private Text m_TextChallengeCondition;
	[SerializeField]
	private Text m_TextChallengeReward;

	[SerializeField]
	private Text m_TextLevelDescriptionBlock;
	[SerializeField]
	private Text m_TextPeakDescriptionTextlines;

	[SerializeField]
	private UIGroup m_UIGroupLevelChallendgeTextlines;
	[SerializeField]
	private UIGroup m_UIGroupLevelDescriptionTextlines;
	[SerializeField]
	private UIGroup m_UIGroupPeakDescriptionTextlines;

	[SerializeField]
	private UIGroup m_UIGroupPlayLevelButton;
	[SerializeField]
	private Button m_ButtonPlayLevel;

	[SerializeField]
	private Localize m_LocalizeLevelName;
	[SerializeField]
	private Localize m_LocalizeLevelDescription;
	[SerializeField]
	private Localize m_LocalizePeakDescription;

	[SerializeField]
	private Color m_ColorBackgroundNormal;
	[SerializeField]
	private Color m_ColorBackgroundChallenge;
	[SerializeField]
	private Color m_ColorBackgroundEndless;
	[SerializeField]
	private Color m_ColorLevelNameNormal;
	[SerializeField]
	private Color m_ColorLevelNameChallenge;
	[SerializeField]
	private Color m_ColorLevelNameEndless;

	/// <summary>
	/// Seconds used to fade in on every display event; the hide paths use their own fixed times
	/// (0.5 or 1.0).
	/// </summary>
	[SerializeField]
	private float m_FadeInTimeWhenActivated = 0.35f;

	public delegate void LevelLauncherAction(string levelName);
	/// <summary>
	/// Static, so a subscriber hears requests from any launcher instance; raised only through
	/// LoadLevel.
	/// </summary>
	public static event LevelLauncherAction OnLoadLevelRequest;

	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_ImageBackground);
		Util.WarnIfObjectNull(() => m_TextLevelName);
		Util.WarnIfObjectNull(() => m_TextChallengeHeading);
		Util.WarnIfObjectNull(() => m_TextChallengeCondition);
		Util.WarnIfObjectNull(() => m_TextChallengeReward);
		Util.WarnIfObjectNull(() => m_TextPeakDescriptionTextlines);
		Util.WarnIfObjectNull(() => m_UIGroupLevelChallendgeTextlines);
		Util.WarnIfObjectNull(() => m_LocalizeLevelName);
		Util.WarnIfObjectNull(() => m_LocalizeLevelDescription);
		Util.WarnIfObjectNull(() => m_LocalizePeakDescription);
		Util.WarnIfObjectNull(() => m_UIGroupLevelDescriptionTextlines);
		Util.WarnIfObjectNull(() => m_UIGroupPeakDescriptionTextlines);
		Util.WarnIfObjectNull(() => m_TextLevelDescriptionBlock);
	}

	protected override void Start()
	{
		base.Start();

		// The static events hold a reference to this instance until OnDestroy unsubscribes, so a
		// new handler added here must also be removed there.
		LevelInfoPanel.OnDisplayLevelLauncher += HandleEventDisplayLevelInfo;
		EndlessModeInfoPanel.OnDisplayLevelLauncher += HandleEventDisplayEndlessLevelInfo;
		MapZone.OnMapZoneClicked += HandleEventMapZoneClicked;
		MapZoneEndless.OnEndlessZoneClicked += HandleEventEndlessZoneClicked;
		UIInfoPopup.OnPopupDisplayed += HandleEventInfoPopupDisplayed;
		LevelMenu.OnShowHintMessage += HandleEventShowHintMessage;
	}

	private void OnDestroy()
	{
		LevelInfoPanel.OnDisplayLevelLauncher -= HandleEventDisplayLevelInfo;
		EndlessModeInfoPanel.OnDisplayLevelLauncher -= HandleEventDisplayEndlessLevelInfo;
		MapZone.OnMapZoneClicked -= HandleEventMapZoneClicked;
		MapZoneEndless.OnEndlessZoneClicked -= HandleEventEndlessZoneClicked;
		UIInfoPopup.OnPopupDisplayed -= HandleEventInfoPopupDisplayed;
		LevelMenu.OnShowHintMessage -= HandleEventShowHintMessage;
	}

	/// <summary>
	/// Starts with all three text groups hidden and re-enables only the challenge group for
	/// challenge levels; the name term is "LevelName_" plus the id, e.g. id "A1" gives term
	/// LevelName_A1.
	/// </summary>
	private void SetLevelInfo(string levelId, Challenge challengeInfo)
	{
		m_UIGroupPeakDescriptionTextlines.SetActiveState(false);
		m_UIGroupLevelDescriptionTextlines.SetActiveState(false);
		m_UIGroupLevelChallendgeTextlines.SetActiveState(false);
		
		var levelDescTerm = "LevelName_" + levelId;
		m_LocalizeLevelName.SetTerm(levelDescTerm);
		
		// Every display path reuses this one button, so listeners are cleared first; otherwise a
		// click would also load previously shown levels.
		m_ButtonPlayLevel.onClick.RemoveAllListeners();
		// The closure captures levelId, so a click loads the level shown when this ran.
		m_ButtonPlayLevel.onClick.AddListener(delegate {LoadLevel(levelId);});

		switch (challengeInfo.m_ChallengeType) 
		{
		case ChallengeType.None:
		{
			m_ImageBackground.color = m_ColorBackgroundNormal;
			m_TextLevelName.color = m_ColorLevelNameNormal;
		} break;

		case ChallengeType.Timed:
		{
			m_UIGroupLevelChallendgeTextlines.SetActiveState(true);

			m_ImageBackground.color = m_ColorBackgroundChallenge;
			m_TextLevelName.color = m_ColorLevelNameChallenge;

			string timeAllowed = ScriptLocalization.LevelLauncher_TimeLimit;
			
			// E.g. m_MaxTime 60 shows the localised limit label followed by ": 60 Secs"; the
			// reward line is "+" followed by the reward value.
			m_TextChallengeCondition.text = timeAllowed + ": " + challengeInfo.m_MaxTime + " Secs";
			m_TextChallengeReward.text = ("+" + challengeInfo.m_Reward);
			break;
		}
		case ChallengeType.Injury:
		{
			m_UIGroupLevelChallendgeTextlines.SetActiveState(true);
			m_ImageBackground.color = m_ColorBackgroundChallenge;
			m_TextLevelName.color = m_ColorLevelNameChallenge;

			string maxInjuries = ScriptLocalization.LevelLauncher_InjuryLimit;

			// Same layout as the timed case, with the injury limit instead, e.g. 3 shows the
			// localised label followed by ": 3".
			m_TextChallengeCondition.text = maxInjuries + ": " + challengeInfo.m_MaxInjuries;
			m_TextChallengeReward.text = ("+" + challengeInfo.m_Reward);

			break;
		}
		}
	}

	/// <summary>
	/// Endless mode loads the fixed level id EB_EndlessBase and sets name and description text
	/// directly from localised strings rather than through Localize terms.
	/// </summary>
	private void SetLevelInfoEndlessMode()
	{
		// Play Button
		m_ButtonPlayLevel.onClick.RemoveAllListeners();
		m_ButtonPlayLevel.onClick.AddListener(delegate {LoadLevel("EB_EndlessBase");});

		m_TextLevelName.text = ScriptLocalization.LevelMenu_EndlessModeLevelName;
		
		m_UIGroupPeakDescriptionTextlines.SetActiveState(false);
		m_UIGroupLevelDescriptionTextlines.SetActiveState(true);

		m_UIGroupLevelChallendgeTextlines.SetActiveState(false);
		m_ImageBackground.color = m_ColorBackgroundEndless;
		m_TextLevelName.color = m_ColorLevelNameEndless;

		m_TextLevelDescriptionBlock.text = ScriptLocalization.LevelLauncher_EndlessMountainLevelDescription;
	}

	/// <summary>
	/// The zone name itself is the localisation term and the description term appends the suffix
	/// constant; listeners are cleared, and the caller hides the play button, so a zone cannot be
	/// launched from this view.
	/// </summary>
	private void SetInfoForZone(MapZone mapZone)
	{
		var zoneNameTerm = mapZone.m_ZoneName;
		var zoneDescTerm = mapZone.m_ZoneName + Constants.m_LKEY_ZoneNameDescSuffix;

		m_ButtonPlayLevel.onClick.RemoveAllListeners();

		m_LocalizeLevelName.SetTerm(zoneNameTerm);
		m_LocalizePeakDescription.SetTerm(zoneDescTerm);

		m_UIGroupPeakDescriptionTextlines.SetActiveState(true);
		m_UIGroupLevelDescriptionTextlines.SetActiveState(false);

		m_UIGroupLevelChallendgeTextlines.SetActiveState(false);
		m_ImageBackground.color = m_ColorBackgroundNormal;
		m_TextLevelName.color = m_ColorLevelNameNormal;
	}

	/// <summary>
	/// Shows fixed localised endless-mode text in the peak description group with the endless
	/// colours.
	/// </summary>
	private void SetInfoForEndlessZone(MapZoneEndless mapZone)
	{
		m_ButtonPlayLevel.onClick.RemoveAllListeners();

		m_TextPeakDescriptionTextlines.text = ScriptLocalization.LevelLauncher_EndlessMountainLevelDescription;
		m_TextLevelName.text = ScriptLocalization.LevelMenu_EndlessModeLevelName;
		
		m_UIGroupPeakDescriptionTextlines.SetActiveState(true);
		m_UIGroupLevelDescriptionTextlines.SetActiveState(false);

		m_UIGroupLevelChallendgeTextlines.SetActiveState(false);
		m_ImageBackground.color = m_ColorBackgroundEndless;
		m_TextLevelName.color = m_ColorLevelNameEndless;
	}

	/// <summary>
	/// A hint reuses the heading and peak description group, fading that group in over one second,
	/// with the normal colours and no play action.
	/// </summary>
	private void SetInfoForIntro(string headingText, string messageText)
	{
		m_ButtonPlayLevel.onClick.RemoveAllListeners();

		m_TextLevelName.text = headingText;
		m_TextPeakDescriptionTextlines.text = messageText;

		m_UIGroupPeakDescriptionTextlines.SetActiveStateWithFade(true, 1.0f);
		m_UIGroupLevelDescriptionTextlines.SetActiveState(false);

		m_UIGroupLevelChallendgeTextlines.SetActiveState(false);
		m_ImageBackground.color = m_ColorBackgroundNormal;
		m_TextLevelName.color = m_ColorLevelNameNormal;		
	}

	/// <summary>
	/// Unlike the zone handlers, which hide the play button, level info shows it with a scale
	/// animation.
	/// </summary>
	private void HandleEventDisplayLevelInfo(string levelId, Challenge challenge)
	{
		SetLevelInfo(levelId, challenge);

		SetActiveStateWithFade(true, m_FadeInTimeWhenActivated);

		m_UIGroupPlayLevelButton.SetActiveStateWithScale(true);
	}

	private void HandleEventDisplayEndlessLevelInfo()
	{
		SetLevelInfoEndlessMode();
		
		SetActiveStateWithFade(true, m_FadeInTimeWhenActivated);
		
		m_UIGroupPlayLevelButton.SetActiveStateWithScale(true);
	}

	/// <summary>
	/// Public so the play button's closure can call it; sends the request first, then fades out
	/// over half a second and plays the button sound at this transform.
	/// </summary>
	public void LoadLevel(string levelId)
	{
		SendEventLoadLevelRequest(levelId);
		SetActiveStateWithFade(false, 0.5f);
		SoundManager.Instance.PlayEvent("event:/FX/UI/PressButton", transform);
	}

	private void HandleEventMapZoneClicked(MapZone mapZone)
	{
		SetInfoForZone(mapZone);

		SetActiveStateWithFade(true, m_FadeInTimeWhenActivated);
		m_UIGroupPlayLevelButton.SetActiveState(false);
	}

	private void HandleEventEndlessZoneClicked(MapZoneEndless mapZone) 
	{
		SetInfoForEndlessZone(mapZone);

		SetActiveStateWithFade(true, m_FadeInTimeWhenActivated);
		m_UIGroupPlayLevelButton.SetActiveState(false);
	}

	// An info popup is being displayed, so make sure this one is off
	private void HandleEventInfoPopupDisplayed()
	{
		// Only an active launcher starts a fade-out; a hidden one is left alone.
		if (m_GroupActive) 
		{
			SetActiveStateWithFade(false, 0.5f);
		}
	}

	private void HandleEventShowHintMessage(string headingText, string messageText, float duration, bool continueFromPrevious)
	{
		// Cancels any pending hide first, so an earlier hint's timer cannot close a newer hint
		// early.
		StopCoroutine("CR_FadeHintAfterDelay");

		SetInfoForIntro(headingText, messageText);

		// When continuing from a previous hint the panel is already showing, so the fade-in is
		// skipped.
		if (continueFromPrevious == false) 
		{
			SetActiveStateWithFade (true, m_FadeInTimeWhenActivated);
		}
		// Zero keeps the hint up until something else hides it; otherwise, e.g. 3 shows it for 3
		// seconds and then fades it out over 1 second.
		if (duration != 0.0f)
		{
			StartCoroutine("CR_FadeHintAfterDelay", duration);
		}
	}

	/// <summary>
	/// Started by name so that the string-based StopCoroutine above can cancel it.
	/// </summary>
	IEnumerator CR_FadeHintAfterDelay(float duration)
	{
		yield return new WaitForSeconds(duration);

		SetActiveStateWithFade (false, 1.0f);


	}

	/// <summary>
	/// The null check means a request with no subscribers is silently dropped.
	/// </summary>
	void SendEventLoadLevelRequest(string levelName)
	{
		if (OnLoadLevelRequest != null)
		{
			OnLoadLevelRequest (levelName);
		}
	}
}

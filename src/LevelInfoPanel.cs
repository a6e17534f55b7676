/*
 * Drives one level entry in the level select menu. IntialisePanel wires the entry's buttons,
 * spawns its star rating panel and hands four handler methods to the LevelMarker, which then calls
 * them to show or hide parts of the entry and to play its unlock, pulse and completion animations.
 * Clicks and bonus challenge setup are passed on through static events, so one listener serves
 * every panel. IntialisePanel has to run before the handlers, because they use the star panel it
 * creates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Is activated on when an item is selected in the level select menu

public class LevelInfoPanel : UIGroup 
{
	/// <summary>
	/// The events are static and shared by all panels; listeners tell panels apart by the level
	/// name or panel argument.
	/// </summary>
	public delegate void LevelInfoAction(string levelName);
	public delegate void LevelInfoChallengeAction(string levelName, Challenge challengeInfo);
	public delegate void LevelInfoSpawnAction(LevelInfoPanel levelInfoPanel);

	public static event LevelInfoAction OnLoadLevelRequest;
	public static event LevelInfoChallengeAction OnDisplayLevelLauncher;
	public static event LevelInfoSpawnAction OnSpawnedBonusChallenge;

	[SerializeField] LevelStarRating m_Prefab_StarRatingPanel;
	[SerializeField] ParticleSystem m_LevelUnlockedParticleAnim;
	[SerializeField] Transform m_AnchorSpawnedStarRatingPanel;
	[SerializeField] Button m_ButtonLevelSelect;
	[SerializeField] Button m_ButtonLevelStart;
	[SerializeField] Image m_ImageIconLevelAvailable;
	[SerializeField] UIGroup m_UIGroupLevelCompleted;
	[SerializeField] Text m_TextButton;
	[SerializeField] Text m_TextNumPickups;
	[SerializeField] Image m_IconPickup;
	[SerializeField] Image m_IconLocked;
	[SerializeField] UIGroup m_UIGroupBonusChallenge;
	[SerializeField] UIGroup m_UIGroupBonusChallengeHider;
	[SerializeField] UIGroup m_UIGroupLevelSelector;
	[SerializeField] I2.Loc.Localize m_LocalizeLevelName;
	LevelStarRating m_StarRatingPanel;
	/// <summary>
	/// Taken from the level selector group in Awake; it stays null when that object has no
	/// Animator, which is why every use checks for null.
	/// </summary>
	Animator m_LevelSelectorDrawAttentionAnimator;

	protected override void Awake() 
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_Prefab_StarRatingPanel);
		Util.WarnIfObjectNull(() => m_ButtonLevelStart);
		Util.WarnIfObjectNull(() => m_ImageIconLevelAvailable);
		Util.WarnIfObjectNull(() => m_UIGroupLevelCompleted);
		Util.WarnIfObjectNull(() => m_TextButton);
		Util.WarnIfObjectNull(() => m_TextNumPickups);
		Util.WarnIfObjectNull(() => m_IconPickup);
		Util.WarnIfObjectNull(() => m_IconLocked);
		Util.WarnIfObjectNull(() => m_LocalizeLevelName);
		Util.WarnIfObjectNull(() => m_UIGroupBonusChallenge);
		Util.WarnIfObjectNull(() => m_UIGroupBonusChallengeHider);
		Util.WarnIfObjectNull(() => m_UIGroupLevelSelector);

		m_LevelSelectorDrawAttentionAnimator = m_UIGroupLevelSelector.GetComponent<Animator>();
	}

	protected override void Start()
	{
		base.Start();
		// The menu event is static and outlives this panel, so OnDestroy removes the handler
		// again.
		LevelMenu.OnReadyToShowBonusChallenges += HandleEventReadyToShowBonusChallenges;
	}

	void OnDestroy()
	{
		LevelMenu.OnReadyToShowBonusChallenges -= HandleEventReadyToShowBonusChallenges;
	}

	public Button GetLevelSelectButton ()
	{
		return m_ButtonLevelSelect;
	}

	public void IntialisePanel(LevelData levelData, LevelMarker levelMarker)
	{
		// After this the marker decides when each visual change happens and this panel only
		// carries it out.
		levelMarker.Handler_SetUIActiveState = Handler_SetVisibilityOfEachComponent;
		levelMarker.Handler_PlayUiUnlockAnim = Handler_PlayRevealAnimation;
		levelMarker.Handler_PlayUiDrawAttentionAnimation = Handler_PlayDrawAttentionAnimation;
		levelMarker.Handler_PlayUiCompletedLevelAnim = Handler_PlayCompletedAnim;

		name = "Button_" + levelData.m_LevelName;

		// The lambdas capture levelData, so a click sends the challenge held by that object at
		// click time. Each call adds new listeners without removing old ones.
		m_ButtonLevelSelect.onClick.AddListener(() => 
			{
				DisplayLevelLauncher(levelData.m_LevelName, levelData.m_CurrentChallenge);
			});
		
		m_ButtonLevelStart.onClick.AddListener(() => 
			{
				LoadLevel(levelData.m_LevelName);
			});

		m_StarRatingPanel = Instantiate(m_Prefab_StarRatingPanel);
		m_StarRatingPanel.gameObject.transform.SetParent(m_AnchorSpawnedStarRatingPanel, false);

		SetupBonusChallenge(levelData);
	}

	/// <summary>
	/// Timed and Injury challenges show the hider group and announce the panel to listeners; None
	/// hides it; any other type leaves both unchanged.
	/// </summary>
	void SetupBonusChallenge(LevelData levelData)
	{
		switch(levelData.m_CurrentChallenge.m_ChallengeType)
		{
			case ChallengeType.None:
				m_UIGroupBonusChallengeHider.SetActiveState(false);
			break;

			case ChallengeType.Timed:
				m_UIGroupBonusChallengeHider.SetActiveState(true);
				SendEventSpawnedBonusChallenge(this);
			break;

			case ChallengeType.Injury:
				m_UIGroupBonusChallengeHider.SetActiveState(true);
				SendEventSpawnedBonusChallenge(this);
			break;
		}
	}

	public void Handler_SetVisibilityOfEachComponent(LevelData levelData)
	{
		// The panel stays hidden for any status that no case below sets visible. Hidden and Locked
		// are handled the same way.
		bool uiActiveState = false;

		switch(levelData.m_Status)
		{
			case LevelStatus.Hidden:
				uiActiveState = false;
				m_IconLocked.enabled = false;
				m_IconPickup.enabled = false;
			break;

			case LevelStatus.Locked:
				uiActiveState = false;
				m_IconLocked.enabled = false;
				m_IconPickup.enabled = false;
			break;

			case LevelStatus.Playable:
				uiActiveState = true;
				SetButtonName(levelData.m_LevelName);
				m_StarRatingPanel.SetActiveState(false);
				m_ButtonLevelStart.interactable = true;
				m_ImageIconLevelAvailable.enabled = true;
				m_UIGroupLevelCompleted.SetActiveState(false);
				m_TextNumPickups.text = string.Empty;
				m_IconLocked.enabled = false;
				m_IconPickup.enabled = false;
			break;

			case LevelStatus.Completed:
				uiActiveState = true;
				SetButtonName(levelData.m_LevelName);
				m_ImageIconLevelAvailable.enabled = true;
				m_UIGroupLevelCompleted.SetActiveState(true);
				// For example, 3 pickups collected out of 5 in the level shows "3/5".
				m_TextNumPickups.text = levelData.GetNumPickupsCollected() + "/" + P_EconomyManager.instance.m_NumPickupsInEachLevelTotal;
				m_StarRatingPanel.SetActiveState(true);
				m_StarRatingPanel.SetInitialStarRating(levelData.m_StarRating);
				m_ButtonLevelStart.interactable = true;
				m_IconLocked.enabled = false;
				m_IconPickup.enabled = true;
			break;
		}

		SetActiveState(uiActiveState);
	}

	public void PrepareForCompletedAnim()
	{
		m_StarRatingPanel.SetActiveState(false);
		m_UIGroupLevelCompleted.SetActiveState(false);
	}

	void SetButtonName(string levelId)
	{
		// A level id of "Forest" gives the localisation term "LevelName_Forest".
		string levelKeyName = "LevelName_" + levelId;
		m_LocalizeLevelName.SetTerm(levelKeyName);
	}

	public void Handler_PlayRevealAnimation(LevelData levelData)
	{
		Debug.Log("Handler_PlayRevealAnimation for: " + levelData.m_LevelName);
		float delay = 0;

		// On the first loaded scene the scale-in, particles and sound are skipped and the delay
		// stays 0, so the pulse starts after only the 0.2 second pause.
		if(!Util.IsThisTheFirstSceneWeLoaded())
		{
			m_UIGroupLevelSelector.SetActiveStateWithScale(true);
			m_LevelUnlockedParticleAnim.Play();
			delay = m_UIGroupLevelSelector.m_FadeTimeScaleTransition;

			SoundManager.Instance.PlayOneShotSound ("event:/FX/UI/UnlockNewLevel", transform);
		}
	
		// The coroutine is started by name, so the string must match the method name exactly.
		StartCoroutine("CR_PlayDrawAttentionAnimAfterDelay", delay);
	}

	IEnumerator CR_PlayDrawAttentionAnimAfterDelay(float delay)
	{
		const float additionalPause = 0.2f;
		yield return new WaitForSeconds(delay + additionalPause);

		Handler_PlayDrawAttentionAnimation();
	}

	public void Handler_PlayDrawAttentionAnimation()
	{
		if(m_LevelSelectorDrawAttentionAnimator != null)
		{
			m_LevelSelectorDrawAttentionAnimator.Play("UIGroupPulsate");
		}
		Debug.Log("Playing draw attention anim");
	}

	/// <summary>
	/// Returns roughly how many seconds the animation takes, so the caller can wait for it.
	/// </summary>
	public float Handler_PlayCompletedAnim(LevelData levelData)
	{
		float fadeTime = 0;

		if(levelData.m_NumTimesCompletedLevel == 1)
		{
			StartCoroutine("CR_LevelCompletedForFirstTimeAnim", levelData);
			// A fixed time that covers the 0.7 second wait in the first-completion coroutine plus
			// its star reveal.
			fadeTime = 1.4f;
		}
		else
		{
			if(levelData.m_NumTimesCompletedLevel == 0)
			{
				Debug.LogWarning("Something weird is going on: numtimescompletedlevel should never be zero if we've just completed this level");
			}

			m_UIGroupLevelCompleted.SetActiveStateWithFade(true, 0.3f);

			// Load in previously earned stars
			if(levelData.m_PreviousStarRating == levelData.m_StarRating)
			{
				// No new stars were earned, so the existing rating just fades in.
				const float fadeRate = 0.4f;
				m_StarRatingPanel.SetActiveStateWithFade(true, fadeRate);
				fadeTime = fadeRate;	
			}
			else
			{
				m_StarRatingPanel.SetActiveState(true);
				m_StarRatingPanel.MakeNewlyEarnedStarsAppearOneByOne(levelData.m_PreviousStarRating, levelData.m_StarRating);
				// Each new star takes 0.4 seconds; going from 1 to 3 stars gives 0.8 seconds.
				fadeTime = (levelData.m_StarRating - levelData.m_PreviousStarRating) * 0.4f;	// Workout out time newly earned stars will take to fade in
			}
		}

		return fadeTime;
	}

	void HandleEventReadyToShowBonusChallenges()
	{
		m_UIGroupBonusChallenge.SetActiveStateWithScale(true);
	}

	/// <summary>
	/// The completed group scales in first, and the stars start after 0.7 seconds so the two do not
	/// overlap.
	/// </summary>
	IEnumerator CR_LevelCompletedForFirstTimeAnim(LevelData levelData)
	{
		m_UIGroupLevelCompleted.SetActiveStateWithScale(true);
		yield return new WaitForSeconds(0.7f);
		m_StarRatingPanel.SetActiveState(true);
		m_StarRatingPanel.MakeStarsAppearOneByOne(levelData.m_StarRating);
	}

	public void DisplayLevelLauncher(string levelName, Challenge challengeInfo)
	{
		SendEventDisplayLevelLauncher(levelName, challengeInfo);

		// Playing "NoMotion" replaces the pulse animation once the player has chosen this level.
		if(m_LevelSelectorDrawAttentionAnimator != null)
		{
			m_LevelSelectorDrawAttentionAnimator.Play("NoMotion");
		}
	}

	public void LoadLevel(string levelName)
	{
		SendEventLoadLevelRequest(levelName);
	}

	public void SendEventLoadLevelRequest(string levelName)
	{		
		// A static event with no subscribers is null, so it is checked before it is raised.
		if (OnLoadLevelRequest != null) 
		{
			OnLoadLevelRequest(levelName);
		}
	}

	public void SendEventDisplayLevelLauncher(string levelName, Challenge challengeInfo)
	{		
		if (OnDisplayLevelLauncher != null) 
		{
			OnDisplayLevelLauncher(levelName, challengeInfo);
		}
	}

	public void SendEventSpawnedBonusChallenge(LevelInfoPanel levelInfoPanel)
	{		
		if (OnSpawnedBonusChallenge != null) 
		{
			OnSpawnedBonusChallenge(levelInfoPanel);
		}
	}
}

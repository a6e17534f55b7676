/*
 * Runs the end-of-level results screen as a timed printout. When LevelEnd or FailMenu reports the
 * end screen was reached, HandleEventEndScreenReached resets every display and starts
 * CR_ShowLevelStats, which reveals the completion bonus, optional time, stars and credits in turn,
 * pausing between steps with CR_WaitForTime unless the skip flag is set. The same coroutine writes
 * results into the level's save record, awards the credits, sends analytics, sets up the coin ad
 * and saves. The continue and retry buttons then show the updated total, play an interstitial if
 * one was requested during the level, and either raise OnLevelExitFromCompletion or restart the
 * level. Static events from other managers drive all of this, so handlers are hooked in Start and
 * unhooked in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;


// Shows level stats which increment over time.
// 1. Starts off displaying previous credits.
// 2. Next line is credits for completing / failing level.
// 3. Final level time.
// 4. Level stars.
// 5. Credits earned.
// 5. Then shows continue button to return to menu, or restart button if the level completion counts as a fail.
// 6. Falls back to return to main menu in uncertain circumstances.

public class EndLevelScreen : UIGroup
{
	/// <summary>
	/// Raised from SendEventLevelComplete on the continue path, after the level has been paused;
	/// listeners take over from there.
	/// </summary>
	public static event EndLevelScreenAction OnLevelExitFromCompletion;

	//===============================================
	// Constants
	//===============================================

	// None.
	

	//===============================================
	// Delegates & Events
	//===============================================
	
	public delegate void EndLevelScreenAction();
	
	
	//===============================================
	// Public Members
	//===============================================

	// None.
	

	
	//===============================================
	// Private & Protected Members
	//===============================================

	[SerializeField]
	private LevelBonusLine m_Prefab_LevelBonusLine;
	[SerializeField]
	private Transform m_LevelBonusLinesAnchor;
	
	[SerializeField]
	private AdButton m_Prefab_AdButtonEarnExtraCoins;
	[SerializeField]
	private Transform m_AnchorAdButtonCoins;

	[SerializeField]
	private CreditsDisplay m_Prefab_CreditsDisplayTotal;
	[SerializeField]
	private Transform m_AnchorCreditsDisplayTotal;

	[SerializeField]
	private CreditsDisplay m_Prefab_CreditsDisplayThisLevel;
	[SerializeField]
	private Transform m_AnchorCreditsDisplayThisLevel;

	/// <summary>
	/// Vertical offset given only to the stars bonus line in Awake, so it sits apart from the
	/// level-complete line under the same anchor.
	/// </summary>
	[SerializeField]
	private float m_DistBetweenLevelBonusLines;

	[SerializeField]
	private UIGroup m_PauseButtonGroup;

	[SerializeField]
	private UnityEngine.UI.Button m_SkipPrintoutButton;

	[SerializeField]
	private UIGroup m_EndScreenButtons;

	[SerializeField]
	private Text m_TextFinalLevelTime;
	[SerializeField]
	private Text m_TextBeatPreviousTime;

	[SerializeField]
	private LevelStarRating m_LevelStarRating;

	[SerializeField]
	private UIGroup m_UIGroupCreditsTillNextZoneUnlockMain;
	[SerializeField]
	private UIGroup m_UIGroupCreditsTillNextZoneUnlockHowMuch;
	[SerializeField]
	private UIGroup m_UIGroupCreditsTillNextZoneUnlockCanAffordAlready;
	[SerializeField]
	private Text m_TextCreditsValueTillNextCheapestZoneUnlock;
	
	[SerializeField]
	private UIGroup m_UIGroupHeightCimbed;
	[SerializeField]
	private Text m_Text_HeightClimbed;
	[SerializeField]
	private Text m_Text_HeightClimbedBestHeading;
	[SerializeField]
	private Text m_Text_HeightClimbedBestValue;
	private string m_HeightClimbedBestHeadingDefault;
	
	/// <summary>
	/// Pause lengths in seconds of scaled game time, used through CR_WaitForTime. Very short
	/// separates the opening steps and endless-mode stars; short and long separate the later steps,
	/// and long also separates each new star on normal levels.
	/// </summary>
	[SerializeField]
	private float m_DelayBetweenShowingEachNewElementVeryShort = 0.25f;
	[SerializeField]
	private float m_DelayBetweenShowingEachNewElementShort = 0.5f;
	[SerializeField]
	private float m_DelayBetweenShowingEachNewElementLong = 1.0f;

	/// <summary>
	/// When off, the time line, the time bonus and the best-time record update are all skipped.
	/// </summary>
	[SerializeField]
	private bool m_ShowLevelCompleteTime;

	/// <summary>
	/// Set by CR_SkipPrintout; every wait in CR_ShowLevelStats is bypassed while it is true, and
	/// CR_ShowLevelStats clears it when the printout finishes.
	/// </summary>
	private bool m_SkippingSlowPrintout;
	/// <summary>
	/// True for the whole run of CR_ShowLevelStats; CR_SkipPrintout polls it to know when the
	/// printout has ended.
	/// </summary>
	private bool m_PrintingOutValues;

	/// <summary>
	/// Set when the current scene has no entry in the level data dictionary. Stats then go into a
	/// throwaway LevelData, saving is suppressed and the coin ad is allowed.
	/// </summary>
	private bool m_EditorTestNoSaving;

	/// <summary>
	/// Running total shown on the this-level display. It is reset at the start of
	/// CR_ShowLevelStats, grown by each bonus, awarded near the end of the printout and grown again
	/// by a rewarded coin ad.
	/// </summary>
	private int m_NumCreditsEarnedThisLevel;

	[SerializeField]
	private Image m_ImageButtonIconReturnToMenuNormal;
	[SerializeField]
	private Image m_ImageButtonIconReturnToMenuEndless;

	[SerializeField]
	private UIGroup m_UIGroupRestartButton;

	/// <summary>
	/// Two instances of the same bonus line prefab created in Awake: one for the completion reward,
	/// one for star bonuses.
	/// </summary>
	private LevelBonusLine m_BonusLine_LevelComplete;
	private LevelBonusLine m_BonusLine_StarsCollected;
	
    private AdButton m_AdButtonCoins;
    private CreditsDisplay m_CreditsDisplayCreditsEarnedThisLevel;
    private CreditsDisplay m_CreditsDisplayCreditsEarnedTotal;

	/// <summary>
	/// Cleared when a level starts and set when LevelManager or LevelEnd requests an interstitial.
	/// An ad plays on exit or restart only when this is set and P_AdManager also reports that one
	/// is needed.
	/// </summary>
	private bool m_InterAdNeededOnExit;

	/// <summary>
	/// Built once in Awake and handed to P_AdManager, whose callback continues the exit or the
	/// restart after the ad.
	/// </summary>
	private P_AdManager.DelOnAdFinished Handler_InterAdOnExitingFinished;
	private P_AdManager.DelOnAdFinished Handler_InterAdOnRestartFinished;
	
	
	//===============================================
	// Virtual Functions (Called by Unity)
	//===============================================
	
	protected override void Awake()
	{
		base.Awake ();

		// Every serialized reference the screen later dereferences is passed to
		// Util.WarnIfObjectNull at load, so a missing scene link is reported here rather than deep
		// inside a coroutine.
		Util.WarnIfObjectNull(() => m_PauseButtonGroup);
		Util.WarnIfObjectNull(() => m_EndScreenButtons);
		Util.WarnIfObjectNull(() => m_SkipPrintoutButton);
		
		Util.WarnIfObjectNull(() => m_TextFinalLevelTime);
		Util.WarnIfObjectNull(() => m_TextBeatPreviousTime);
		
		Util.WarnIfObjectNull(() => m_Prefab_CreditsDisplayThisLevel);
		Util.WarnIfObjectNull(() => m_Prefab_CreditsDisplayTotal);

		Util.WarnIfObjectNull(() => m_AnchorCreditsDisplayThisLevel);
		Util.WarnIfObjectNull(() => m_AnchorCreditsDisplayTotal);

		Util.WarnIfObjectNull(() => m_LevelStarRating);

		Util.WarnIfObjectNull(() => m_Prefab_LevelBonusLine);
		
		Util.WarnIfObjectNull(() => m_UIGroupCreditsTillNextZoneUnlockMain);
		Util.WarnIfObjectNull(() => m_UIGroupCreditsTillNextZoneUnlockHowMuch);
		Util.WarnIfObjectNull(() => m_UIGroupCreditsTillNextZoneUnlockCanAffordAlready);
		Util.WarnIfObjectNull(() => m_TextCreditsValueTillNextCheapestZoneUnlock);

		Util.WarnIfObjectNull(() => m_Text_HeightClimbed);
		Util.WarnIfObjectNull(() => m_Text_HeightClimbedBestHeading);
		Util.WarnIfObjectNull(() => m_Text_HeightClimbedBestValue);
		Util.WarnIfObjectNull(() => m_UIGroupHeightCimbed);
		
		Util.WarnIfObjectNull(() => m_Prefab_AdButtonEarnExtraCoins);
		Util.WarnIfObjectNull(() => m_AnchorAdButtonCoins);
		
		Util.WarnIfObjectNull(() => m_ImageButtonIconReturnToMenuNormal);
		Util.WarnIfObjectNull(() => m_ImageButtonIconReturnToMenuEndless);

		Util.WarnIfObjectNull(() => m_UIGroupRestartButton);
		
		// Level bonus lines.
		m_BonusLine_LevelComplete = GameObject.Instantiate(m_Prefab_LevelBonusLine);
		// Parenting with worldPositionStays false keeps the prefab's local layout relative to the
		// anchor.
		m_BonusLine_LevelComplete.gameObject.transform.SetParent(m_LevelBonusLinesAnchor, false);

		m_BonusLine_StarsCollected = GameObject.Instantiate(m_Prefab_LevelBonusLine);
		m_BonusLine_StarsCollected.gameObject.transform.SetParent(m_LevelBonusLinesAnchor, false);

		// Only the stars line is initialised here. The level-complete line gets its text in
		// CR_ShowLevelStats, because that text depends on the game mode and challenge type.
		Vector2 textOffset = new Vector2(0.0f, m_DistBetweenLevelBonusLines);

		m_BonusLine_StarsCollected.Initialise(I2.Loc.ScriptLocalization.LevelEndScreen_StarsCollected,
												textOffset);

		// Ad offer button.
        m_AdButtonCoins = GameObject.Instantiate(m_Prefab_AdButtonEarnExtraCoins);
        m_AdButtonCoins.gameObject.transform.SetParent(m_AnchorAdButtonCoins, false);

		// Credit displays.
  		m_CreditsDisplayCreditsEarnedThisLevel = GameObject.Instantiate(m_Prefab_CreditsDisplayThisLevel);
        m_CreditsDisplayCreditsEarnedTotal = GameObject.Instantiate(m_Prefab_CreditsDisplayTotal);

        m_CreditsDisplayCreditsEarnedThisLevel.gameObject.transform.SetParent(m_AnchorCreditsDisplayThisLevel, false);
        m_CreditsDisplayCreditsEarnedTotal.gameObject.transform.SetParent(m_AnchorCreditsDisplayTotal, false);

		// Ad delegate
		Handler_InterAdOnExitingFinished = new P_AdManager.DelOnAdFinished(DelegateInterAdOnExitingFinished);
		Handler_InterAdOnRestartFinished = new P_AdManager.DelOnAdFinished(DelegateInterAdOnRestartFinished);
	}
		
	// Use this for initialization
	protected override void Start () 
	{
		base.Start ();

		// Kept so a run that doesn't beat the best shows the scene's own heading again.
		m_HeightClimbedBestHeadingDefault = m_Text_HeightClimbedBestHeading.text;

		// Subscribed in Start, so any of these events raised before this screen's Start runs is
		// not seen.
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
		// Reaching the level end and continuing from the fail menu both open the same results
		// screen.
		LevelEnd.OnReachedEndOfLevelScreen += HandleEventEndScreenReached;
		FailMenu.OnContinueToEndOfLevelScreen += HandleEventEndScreenReached;
		DebugHud.OnSkipToEndScreen += HandleEventEndScreenSkippedTo;
		DebugHud.OnAutoPressContinue += HandleEventAutoPressContinue;
		AdButton.OnCoinEarnAdFinishedSuccessfully += HandleEventCoinEarnAdFinishedSuccessfully;
		LevelManager.OnInterAdRequested += HandleEventInterAdRequested;
		LevelEnd.OnInterAdRequested += HandleEventInterAdRequested;
	}

	private void OnDestroy()
	{
		// Static events keep a reference to this instance, so each subscription made in Start must
		// be removed here or the handlers would run against a destroyed object.
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
		LevelEnd.OnReachedEndOfLevelScreen -= HandleEventEndScreenReached;
		FailMenu.OnContinueToEndOfLevelScreen -= HandleEventEndScreenReached;
		DebugHud.OnSkipToEndScreen -= HandleEventEndScreenSkippedTo;
		DebugHud.OnAutoPressContinue -= HandleEventAutoPressContinue;
		AdButton.OnCoinEarnAdFinishedSuccessfully -= HandleEventCoinEarnAdFinishedSuccessfully;
		LevelManager.OnInterAdRequested -= HandleEventInterAdRequested;
		LevelEnd.OnInterAdRequested -= HandleEventInterAdRequested;
	}
	
	IEnumerator CR_WaitForTime(float delay)
	{
		// Polls once per frame against Time.time, which follows the time scale;
		// HandleEventEndScreenReached restores the default scale first so these waits can elapse.
		// The loop also ends as soon as m_SkippingSlowPrintout becomes true. E.g. a delay of 0.5
		// started at time 10.0 ends on the first frame at or after 10.5.
		float timeStarted = Time.time;
		
		while (Time.time < timeStarted + delay && !m_SkippingSlowPrintout)
		{
			yield return new WaitForEndOfFrame();
		}
	}
	
	IEnumerator CR_ShowLevelStats()
	{
		m_PrintingOutValues = true;

		string currentSceneName = Util.GetCurrentSceneNameKey();
		LevelData currentLevelData = null;

		m_NumCreditsEarnedThisLevel = 0;

		// Normal and challenge levels pick the return icon and the completion text by challenge
		// type. They also load this level's saved record, which the rest of the coroutine updates
		// in place.
		if (LevelManager.instance.m_GameMode != GameMode.Endless)
		{
			m_ImageButtonIconReturnToMenuNormal.enabled = true;
			m_ImageButtonIconReturnToMenuEndless.enabled = false;

			switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType)
			{
				case ChallengeType.None:
					m_BonusLine_LevelComplete.Initialise(I2.Loc.ScriptLocalization.LevelEndScreen_LevelCompleteNormal);
					break;
				case ChallengeType.Timed:
				case ChallengeType.Injury:
					// Challenge completions hide the retry button.
					m_UIGroupRestartButton.SetActiveState(false);
					m_BonusLine_LevelComplete.Initialise(I2.Loc.ScriptLocalization.LevelEndScreen_LevelCompleteChallenge);
					break;
			}

			// Keyed by the current scene's name key. On a miss, a fresh LevelData with default
			// save data stands in so the code below has a record to write into, and
			// m_EditorTestNoSaving keeps it out of the save.
			bool result = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(currentSceneName, out currentLevelData);

			if (!result)
			{
				Debug.LogWarning("Not saving stats for level as it doesn't exist in the level list. Not in editor so this is very bad!!");
				currentLevelData = new LevelData();
				currentLevelData.m_CurrentChallenge = new Challenge();
				currentLevelData.SetDefaultSaveData();
				m_EditorTestNoSaving = true;
			}
		}
		else
		{
			m_ImageButtonIconReturnToMenuNormal.enabled = false;
			m_ImageButtonIconReturnToMenuEndless.enabled = true;

			// Endless mode has no LevelData, so currentLevelData stays null and every later use of
			// it sits behind a non-endless check. Heights print rounded to whole metres, so 123.6
			// shows as 124m.
			m_UIGroupHeightCimbed.SetActiveState(true);
			m_Text_HeightClimbed.text = EndlessModeManager.instance.m_MaxHeightReachedThisAttempt.ToString("F0") + "m";
			// The best value is printed before the comparison below, so it shows the previous best
			// even when this run beats it.
			m_Text_HeightClimbedBestValue.text = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString("F0") + "m";
			
			// The test is strictly greater, so equalling the best keeps the default heading.
			if (EndlessModeManager.instance.m_MaxHeightReachedThisAttempt > P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed)
			{
				m_Text_HeightClimbedBestHeading.text = I2.Loc.ScriptLocalization.EndlessMode_BeatPreviousBestHeight;
				Debug.Log("Beat previous best height: " + P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed + 
				          " with new height: " + EndlessModeManager.instance.m_MaxHeightReachedThisAttempt);
				EndlessModeManager.instance.StoreNewMaxHeightIfBeatBest();
			}
			else
			{
				m_Text_HeightClimbedBestHeading.text = m_HeightClimbedBestHeadingDefault;
			}

			m_BonusLine_LevelComplete.Initialise(I2.Loc.ScriptLocalization.LevelEndScreen_LevelCompleteEndless);
		}



		// Victory sound.
		int howWellCompletedLevel = 3;	// Valid between 0 and 6, where 0 = collected star, lost it again, 3 = default just completed for first time, 6 = did something great like beat a challenge.

		// Worked cases: a first normal completion with no new third star gives 2, and any
		// challenge completion gives 1. Newly reaching three stars gives 0 and overrides both,
		// while a repeat normal completion keeps 3. In endless mode the value is 1 when this
		// attempt's height equals the stored best at this point, otherwise 3.
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			if (EndlessModeManager.instance.m_MaxHeightReachedThisAttempt == P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed)
			{
				howWellCompletedLevel = 1;
			}
		}
		else
		{
			if (currentLevelData.m_Status != LevelStatus.Completed)
			{
				// The completed status is written to the record here, ahead of the printout, and
				// saved with everything else at the end.
				currentLevelData.m_Status = LevelStatus.Completed;
				howWellCompletedLevel = 2;
			}

			if (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType != ChallengeType.None)
			{
				howWellCompletedLevel = 1;
			}

			// Compares the rating from the pickup count with the rating saved before this attempt;
			// m_StarRating itself is only raised later in the coroutine.
			if (P_EconomyManager.instance.GetStarRatingBasedOnPickups(PickupManager.instance.m_NumLevelPickupsCollectedEver) == 3 &&
				currentLevelData.m_StarRating < 3)
			{
				howWellCompletedLevel = 0;
			}
		}

		// Keeps the index at or below the top of the 0 to 6 range before it becomes part of the
		// sound event name.
		if (howWellCompletedLevel > 6)
		{
			Debug.Log("Something went wrong, trying to use a 'how well completed' level sound above maximum. Sound num: " + howWellCompletedLevel);
			howWellCompletedLevel = 6;
		}

		// E.g. a value of 2 plays event:/Music/FinishLevel2.
		string finishLevelSoundName = "event:/Music/FinishLevel" + howWellCompletedLevel.ToString();
		Debug.Log("About to play victory sound: " + finishLevelSoundName);
		SoundManager.Instance.PlayEvent(finishLevelSoundName, transform);


		
		// Credits!	
		m_CreditsDisplayCreditsEarnedTotal.SetActiveState(true);
		m_CreditsDisplayCreditsEarnedThisLevel.SetActiveState(true);

		// Each wait is guarded by the skip flag. Once the flag is set, the remaining steps run
		// without yielding.
		if (!m_SkippingSlowPrintout)
		{
			yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementVeryShort));
		}
		
		// Show the credits awarded for completing the level
		int numCreditsForComplete = 0;

		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// In endless mode the completion line and its reward appear only when
			// EndlessModeManager reports the minimum height was reached. Otherwise the reward
			// stays 0 and the line stays hidden, though 0 is still passed to it below.
			if (EndlessModeManager.instance.ShouldWeAwardBonusForReachingMinHeight())
			{
				m_BonusLine_LevelComplete.SetActiveState(true);
				numCreditsForComplete = P_EconomyManager.instance.GetNumCreditsForReachingCertainHeightEndless();
			}
		}
		else
		{
			m_BonusLine_LevelComplete.SetActiveState(true);
			switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType)
			{
				case ChallengeType.None:
					numCreditsForComplete = P_EconomyManager.instance.GetNumCreditsForCompletingLevel();
					break;
				case ChallengeType.Timed:
				case ChallengeType.Injury:
					// Challenges pay their own reward instead of the normal completion amount.
					numCreditsForComplete = ChallengeManager.instance.m_CurrentChallenge.m_Reward;
					break;
			}
		}

		if (!m_SkippingSlowPrintout)
		{
			yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementVeryShort));
		}

		// Credits build up in m_NumCreditsEarnedThisLevel, and the display is refreshed after each
		// bonus; nothing is awarded to the player yet.
		m_BonusLine_LevelComplete.DisplayBonus(numCreditsForComplete);
		m_NumCreditsEarnedThisLevel += numCreditsForComplete;
		m_CreditsDisplayCreditsEarnedThisLevel.UpdateCreditsValue(m_NumCreditsEarnedThisLevel);

		if (!m_SkippingSlowPrintout)
		{
			yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementShort));
		}

		// Activate time display.
		if (m_ShowLevelCompleteTime &&
			LevelManager.instance.m_GameMode != GameMode.Endless)
		{
			// The time bonus is added to this level's credits without a bonus line of its own. F1
			// shows one decimal, so 42.37 seconds prints as 42.4.
			m_TextFinalLevelTime.enabled = true;
			float timeTookToCompleteLevel = LevelManager.instance.GetTimeBeenPlayingLevel();
			m_TextFinalLevelTime.text = timeTookToCompleteLevel.ToString("F1");
			
			// Show time bonus.
			m_NumCreditsEarnedThisLevel += P_EconomyManager.instance.GetNumCreditsBonusForTimeCompletedLevel(timeTookToCompleteLevel);
			m_CreditsDisplayCreditsEarnedThisLevel.UpdateCreditsValue(m_NumCreditsEarnedThisLevel);
			
			if (!m_SkippingSlowPrintout)
			{
				yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementLong));
			}
		
			// Check if beat old time on this level.
			if (currentLevelData.m_TimeTookToComplete == 0.0f ||
				timeTookToCompleteLevel < currentLevelData.m_TimeTookToComplete)
			{
				// A stored time of 0 means no record yet, so the first timed completion always
				// sets one; after that only a strictly faster time replaces it. E.g. stored 50.0
				// and a run of 48.2 saves 48.2 and shows the beat-previous text.
				currentLevelData.m_TimeTookToComplete = timeTookToCompleteLevel;
				m_TextBeatPreviousTime.enabled = true;
				
				if (!m_SkippingSlowPrintout)
				{
					yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementLong));
				}
			}
		}

		// Rating from all pickups counted on this level so far, including earlier playthroughs, as
		// mapped by P_EconomyManager.
		int newLevelStarRating = P_EconomyManager.instance.GetStarRatingBasedOnPickups(PickupManager.instance.m_NumLevelPickupsCollectedEver);
		int lastStarRatingOnLevel = 0;

		// Show last level star rating if not in endless mode
		if (LevelManager.instance.m_GameMode != GameMode.Endless)
		{
			m_LevelStarRating.SetActiveState(true);
			// The stars already earned are shown first; only the newly earned ones are animated in
			// by the loop below.
			m_LevelStarRating.SetInitialStarRating(currentLevelData.m_StarRating);
			
			if (!m_SkippingSlowPrintout)
			{
				yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementShort));
			}

			lastStarRatingOnLevel = currentLevelData.m_StarRating;

			// The stars bonus line appears only when this attempt raises the rating.
			if (newLevelStarRating > lastStarRatingOnLevel)
			{
				m_BonusLine_StarsCollected.SetActiveState(true);
			}
		}
		// Otherwise if we've got stars then be prepared to show them.
		else if (newLevelStarRating > 0)
		{
			m_BonusLine_StarsCollected.SetActiveState(true);
		}

		// Worked example: saved rating 1, new rating 3. The loop skips i = 1, then adds one
		// GetStarBonus each for i = 2 and 3; with a bonus of 50 the line ends at 100, and 100 is
		// added to this level's credits. In endless mode lastStarRatingOnLevel stays 0, so every
		// star counts.
		int numStarsCollectedThisAttempt = 0;
		int totalStarBonus = 0;

		// Go through each star until we get to the number we currently have.
		for (int i = 1; i <= newLevelStarRating; ++i)
		{
			// Ignore stars we've already collected.
			if (lastStarRatingOnLevel < i)
			{
				// Increment num stars collected this attempt.
				++numStarsCollectedThisAttempt;
				
				// Animate the stars appearing on the menu.
				// Don't do in endless mode as it's hidden.
				if (LevelManager.instance.m_GameMode != GameMode.Endless)
				{
					m_LevelStarRating.MakeStarAppear(i, true, true);
				}

				int bonusForStar = P_EconomyManager.instance.GetStarBonus();
				// Update the display and update the credits accrued at the end of the level.
				m_NumCreditsEarnedThisLevel += bonusForStar;
				totalStarBonus += bonusForStar;
				m_BonusLine_StarsCollected.AddValueToEndOfLine(" :  " + numStarsCollectedThisAttempt);
				m_BonusLine_StarsCollected.DisplayBonus(totalStarBonus);

				if (LevelManager.instance.m_GameMode == GameMode.Endless)
				{
					if (!m_SkippingSlowPrintout)
					{
						yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementVeryShort));
					}
				}
				else
				{
					if (!m_SkippingSlowPrintout)
					{
						yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementLong));
					}
				}
			}
		}

		// Final refresh after the star loop, which only updated its own bonus line.
		m_CreditsDisplayCreditsEarnedThisLevel.UpdateCreditsValue(m_NumCreditsEarnedThisLevel);
		
		if (LevelManager.instance.m_GameMode != GameMode.Endless)
		{
			// Update data on level.
			if (lastStarRatingOnLevel < newLevelStarRating)
			{
				// The saved rating only ever rises, while m_PreviousStarRating records the rating
				// from before this attempt either way.
				currentLevelData.m_StarRating = newLevelStarRating;
			}
			currentLevelData.m_PreviousStarRating = lastStarRatingOnLevel;
		}

		// Update total number of permanent stars collected.
		int numPickupsCollectedThisPlaythrough = 0;
		int numPickupsPreviouslyCollectedOnLevel = 0;
		
		if (LevelManager.instance.m_GameMode != GameMode.Endless)
		{
			// New pickups are PickupManager's total minus those the record already marks as
			// collected. E.g. 5 against 3 saved gives 2, which are added to the permanent total;
			// the saved flags are then rewritten from each pickup's current state.
			numPickupsCollectedThisPlaythrough = PickupManager.instance.m_NumLevelPickupsCollectedEver - currentLevelData.GetNumPickupsCollected();
			numPickupsPreviouslyCollectedOnLevel = currentLevelData.GetNumPickupsCollected();

			// Try mark pickups as collected if they were collected last play through.
			if (numPickupsCollectedThisPlaythrough > 0)
			{
				P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected += numPickupsCollectedThisPlaythrough;

				// The saved flags are indexed by position in PickupManager's pickup array, so both
				// must list the level's pickups in the same order, and the saved array must be at
				// least as long.
				for (int i = 0; i < PickupManager.instance.m_LevelPickups.Length; ++i)
				{
					if (PickupManager.instance.m_LevelPickups[i].m_PickupState == PickupState.Collected)
					{
						currentLevelData.m_PickupsCollected[i] = true;
					}
					else
					{
						currentLevelData.m_PickupsCollected[i] = false;
					}
				}
			}
		}
		else
		{
			// Just display the number of pickups collected.
			numPickupsCollectedThisPlaythrough = PickupManager.instance.m_NumLevelPickupsCollectedEver;
		}

		// Sort out level complete flag.
		if (!m_SkippingSlowPrintout)
		{
			yield return StartCoroutine(CR_WaitForTime(m_DelayBetweenShowingEachNewElementShort));
		}
		
		P_GameManager.instance.m_GameData.m_UnlockedLevelLastTimePlayed = false;

		// Analytics stats.
		P_GameManager.instance.m_GameData.m_NumRecoveriesOfferedEver += LevelManager.instance.m_NumRecoveriesOfferedThisLevel;
		// Per-level recovery counts are folded into lifetime totals before the analytics event and
		// the save below.
		P_GameManager.instance.m_GameData.m_NumRecoveriesTakenEver += LevelManager.instance.m_NumRecoveriesTakenThisLevel;

		// In endless mode currentLevelData is null, which routes this call to the endless event.
		AnalyticsEvent_CompletedLevel(currentLevelData, numPickupsPreviouslyCollectedOnLevel, numPickupsCollectedThisPlaythrough);
		
		// Peak unlock event.
		if (LevelManager.instance.m_GameMode != GameMode.Endless &&
			currentLevelData.m_NextLevelName == "lastLevelInZone" &&
			currentLevelData.m_NumTimesCompletedLevel == 0 && 
		    currentLevelData.m_CurrentChallenge.m_ChallengeType == ChallengeType.None)
		{
			// Fires only for the first normal completion of a level whose next-level name marks it
			// as last in its zone. The completion count is tested before it is incremented below.
			AnalyticsEvent_PeakComplete(currentLevelData);
		}

		// Award credits earned this level now to the player.
		P_EconomyManager.instance.AwardCreditsNoDisplayUpdate(m_NumCreditsEarnedThisLevel);

		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			P_GameManager.instance.m_GameData.m_LastCompletedLevelName = "EB_EndlessBase";
		}
		else
		{
			// Incremented after the peak check above, which relies on the count from before this
			// completion.
			currentLevelData.m_NumTimesCompletedLevel++;
			P_GameManager.instance.m_GameData.m_LastCompletedLevelName = currentLevelData.m_LevelName;
		}

		// Check we've currently unlocked a zone we can play before allowing the ad.
		// Don't worry about checking failures because we keep loading zones until we find
		// the next playable zone.

		// Ignore all that if we're in the test level.
		bool allowAd = false;

		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// Zone 0 is the only case that checks further: the coin ad is offered there only once
			// one of its linked zones is playable or completed. Endless runs, later zones and
			// unsaved test levels always get it.
			allowAd = true;
		}
		else if (m_EditorTestNoSaving ||
		         currentLevelData.m_ZoneIndex > 0)
		{
			allowAd = true;
		}
		else
		{
			foreach (int linkedZone in P_GameManager.instance.m_GameData.m_Zones[currentLevelData.m_ZoneIndex].m_LinkedZones)
			{
				if (P_GameManager.instance.m_GameData.m_Zones[linkedZone].m_Status == ZoneStatus.Playable ||
				    P_GameManager.instance.m_GameData.m_Zones[linkedZone].m_Status == ZoneStatus.Completed)
				{
					allowAd = true;
					break;
				}
			}
		}

		if (allowAd)
		{
			// The ad button gets the level total after every bonus has been added.
			m_AdButtonCoins.Initialise(m_NumCreditsEarnedThisLevel);
		}
		else
		{
			Debug.Log("We're on the first zone and haven't unlocked the next, so not giving opportunity to watch the add at the end");
		}

		// Update the credits display that shows how close the player is from unlocking
		// the cheapest next zone.
		RecalcAndShowCreditsTillNextUnlockIfNeeded();

		// Save.
		if (!m_EditorTestNoSaving)
		{
			// Skipped for a level missing from the dictionary, so its throwaway record is never
			// written out.
			P_GameManager.instance.SaveAllDataToFile();
		}

		// Show button for moving back to the menu
		m_EndScreenButtons.SetActiveState(true);

		// Clearing both flags ends any pending CR_SkipPrintout loop and lets the next end screen
		// print slowly again.
		m_SkippingSlowPrintout = false;
		m_PrintingOutValues = false;
	}

	private void AnalyticsEvent_PeakComplete(LevelData levelData)
	{
		if (levelData != null)
		{
			string zoneName = P_GameManager.instance.m_GameData.m_Zones[levelData.m_ZoneIndex].m_ZoneName;

			// This runs before the credits are awarded, so this level's earnings are applied by
			// hand. E.g. a cost of 1000, a balance of 300 and 150 earned gives 550 left to earn
			// and reports NumCredits as 450.
			int numLeftToCompleteForNextCheapestPeak = P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock -
				P_GameManager.instance.m_GameData.m_NumCredits - m_NumCreditsEarnedThisLevel;

			P_AnalyticsManager.instance.MiscEvent("PeakComplete", new Dictionary<string, object>
			                                      {
				{ "PeakName", I2.Loc.ScriptLocalization.Get(zoneName) },
				{ "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain },
				{ "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected },
				{ "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched },
				{ "NumTimesLoadedChallengeLevel", P_GameManager.instance.m_GameData.m_NumTimesLoadedAnyChallengeLevel },
				{ "NumCredits", P_GameManager.instance.m_GameData.m_NumCredits + m_NumCreditsEarnedThisLevel },
				{ "CostOfNextCheapestPeak", P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock },
				{ "NumCoinsLeftToEarnForNextCheapestPeak", numLeftToCompleteForNextCheapestPeak }
				                                      });
		}
	}

	private void AnalyticsEvent_CompletedLevel(LevelData levelData, int numPickupsPreviouslyCollectedOnLevel, int numPickupsCollectedThisPlaythrough)
	{
		// A non-null record means a normal or challenge level. A null record is expected only in
		// endless mode, and any other null case is logged as an error.
		if (levelData != null)
		{
			switch (levelData.m_CurrentChallenge.m_ChallengeType)
			{
				case ChallengeType.None:
				{
                    P_AnalyticsManager.instance.LevelEvent("CompletedLevelNormal", new Dictionary<string, object>{ 
						{ "NumStarsPreviouslyCollectedOnLevel", numPickupsPreviouslyCollectedOnLevel },
						{ "NumStarsCollectedThisPlaythrough", numPickupsCollectedThisPlaythrough },
						{ "NumDeaths", LevelManager.instance.m_NumDeathsThisLevel },
						{ "NumRecoveriesOffered", LevelManager.instance.m_NumRecoveriesOfferedThisLevel },
						{ "NumRecoveriesTaken", LevelManager.instance.m_NumRecoveriesTakenThisLevel },
						{ "TimeSinceLoadedLevel", P_GameManager.instance.GetTimeSinceLoadedLastGameLevel() },
						{ "AverageFPS", LevelManager.instance.GetAverageFPS() }
					}, levelData);
					break;
				}
				case ChallengeType.Timed:
    			case ChallengeType.Injury:
				{
					P_AnalyticsManager.instance.LevelEvent("CompletedLevelChallenge", new Dictionary<string, object>{ 
						{ "NumStarsPreviouslyCollectedOnLevel", numPickupsPreviouslyCollectedOnLevel },
						{ "ChallengeType", levelData.m_CurrentChallenge.m_ChallengeType },
						{ "ChallengeDifficulty", levelData.m_CurrentChallenge.m_Difficulty },
						{ "NumRecoveriesOffered", LevelManager.instance.m_NumRecoveriesOfferedThisLevel },
						{ "NumRecoveriesTaken", LevelManager.instance.m_NumRecoveriesTakenThisLevel },
						{ "TimeSinceLoadedLevel", P_GameManager.instance.GetTimeSinceLoadedLastGameLevel() },
						{ "AverageFPS", LevelManager.instance.GetAverageFPS() }
					}, levelData);
					break;
				}
			}
		}
		// Assume the other case is endless mode.
		else if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			P_AnalyticsManager.instance.LevelEventEndless("CompletedLevelEndless", new Dictionary<string, object>{ 
				{ "NumStarsCollectedThisPlaythrough", numPickupsCollectedThisPlaythrough },
				{ "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected },
				{ "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain },
				{ "NumTimesLoadedChallengeLevel", P_GameManager.instance.m_GameData.m_NumTimesLoadedAnyChallengeLevel },
				{ "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched },
				{ "NumRecoveriesTaken", LevelManager.instance.m_NumRecoveriesTakenThisLevel },
				{ "AverageFPS", LevelManager.instance.GetAverageFPS() }
			});
		}
		else
		{
			Debug.LogError("Trying to log analytics event on completing level yet it's not in the level dict and it's also not endless.");
		}
	}

	private void RecalcAndShowCreditsTillNextUnlockIfNeeded()
	{
		// If we have nothing to show/buy then don't show/buy anything.
		if (P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock <= 0)
		{
			m_UIGroupCreditsTillNextZoneUnlockMain.SetActiveState(false);
		}
		else
		{
			// Reads the balance from game data on each call. E.g. a cost of 500 with 350 credits
			// shows 150 still needed; with 600 credits the difference is -100, so the can-afford
			// group shows instead. A cost of 0 or less hides the whole group.
			int numCreditsTillNextCheapest = P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock - P_GameManager.instance.m_GameData.m_NumCredits;

			if (numCreditsTillNextCheapest <= 0)
			{
				m_UIGroupCreditsTillNextZoneUnlockHowMuch.SetActiveState(false);
				m_UIGroupCreditsTillNextZoneUnlockCanAffordAlready.SetActiveStateWithScale(true);
			}
			else
			{
				m_UIGroupCreditsTillNextZoneUnlockHowMuch.SetActiveState(true);
				m_UIGroupCreditsTillNextZoneUnlockCanAffordAlready.SetActiveState(false);

				m_TextCreditsValueTillNextCheapestZoneUnlock.text = numCreditsTillNextCheapest.ToString();
			}

			m_UIGroupCreditsTillNextZoneUnlockMain.SetActiveStateWithFade(true, 0.5f);
		}
	}
	
	//===============================================
	// Public Functions
	//===============================================
	
	public void Button_SkipPrintout()
	{
		// Disable this button temporarily to encourage the player to
		// click the menu at the appropriate time.
		m_SkipPrintoutButton.enabled = false;

		StartCoroutine("CR_SkipPrintout");
	}
	
	IEnumerator CR_SkipPrintout()
	{
		// Sets the flag that every wait in CR_ShowLevelStats checks, then holds it until that
		// printout reports it has finished, so the later steps skip their pauses too.
		m_SkippingSlowPrintout = true;
		
		StopCoroutine("CR_WaitForTime");
		
		// If no printout is running, the loop exits at once and the flag is cleared straight away.
		while (m_PrintingOutValues)
		{
			yield return new WaitForEndOfFrame();
		}
		
		m_SkippingSlowPrintout = false;
	}

	IEnumerator CR_UpdateMainCreditsFromCreditsEarnedThisLevel()
	{
		// Hides the buttons and the coin ad so neither can be pressed again while the exit or
		// restart is under way.
		m_EndScreenButtons.SetActiveState(false);
		m_AdButtonCoins.SetActiveState(false);

		// The total display moves to the saved balance and the this-level display drops to 0,
		// showing the level's credits moving into the total. The pause that follows uses real
		// time, so the time scale does not affect it.
		m_CreditsDisplayCreditsEarnedTotal.UpdateCreditsValue(P_GameManager.instance.m_GameData.m_NumCredits);
		m_CreditsDisplayCreditsEarnedThisLevel.UpdateCreditsValue(0, false);
		
		// Wait a partice and allow the user to see the credits count done total and
		// done this game before moving on to the menu. Yrreah.
		yield return new WaitForSecondsRealtime(0.8f);
	}

	IEnumerator CR_ShowTotalCreditUpdateThenExit()
	{
		yield return StartCoroutine(CR_UpdateMainCreditsFromCreditsEarnedThisLevel());

		// Level time scale of zero will likely mess up the music engine.
		LevelManager.instance.ReturnToDefaultTimeScale();

		// With an ad, the callback continues to PrepareToExit whatever the result; without one,
		// the screen exits directly.
		if (m_InterAdNeededOnExit && P_AdManager.instance.NeedToShowInterstitialAd())
		{
			P_AdManager.instance.AttemptToPlayAd(Handler_InterAdOnExitingFinished, AdType.Interstitial);
		}		
		else
		{
			Debug.Log("End screen not showing interstitial on exit since it wasn't requested");
			PrepareToExit();
		}
	}

	public void DelegateInterAdOnRestartFinished(AdResult result)
	{
		// Every result, failures included, is only logged; the restart goes ahead regardless.
		DealWithInterstitialResult(result);

		LevelManager.instance.ReStartLevel();
	}

	public void DelegateInterAdOnExitingFinished(AdResult result)
	{
		DealWithInterstitialResult(result);

		PrepareToExit();
	}

	/// <summary>
	/// Pauses before raising the completion event so the level stays frozen while listeners move
	/// on.
	/// </summary>
	private void PrepareToExit()
	{
		// Pause the level so most scripts stop executing.
		LevelManager.instance.SetPauseState(true);
		
		// Inform things so we can return to the main menu/etc.
		SendEventLevelComplete();
	}

	private void DealWithInterstitialResult(AdResult result)
	{
		// Logging only; no result changes what happens next.
		switch (result)
		{
			case AdResult.Watched:
				Debug.Log("Player finished watching interstitial ad");
				break;
			
			case AdResult.Skipped:
				Debug.Log("Player skipped interstitial ad");
				break;
			
			case AdResult.FailedAdAlreadyPlaying:
			case AdResult.FailedNoAdsAvailable:
			case AdResult.FailedNoInternet:
			case AdResult.FailedServerResponseFailed:
			case AdResult.FailedPlacementLimitReached:
			case AdResult.FailedUnknownReason:
				Debug.Log("Interstitial ad failed to display. Reason: " + result);
				break;
		}
	}

	public void Button_ContinueToMainMenu()
	{
		StartCoroutine("CR_ShowTotalCreditUpdateThenExit");
	}

	IEnumerator CR_ShowTotalCreditUpdateThenRestart()
	{
		yield return StartCoroutine(CR_UpdateMainCreditsFromCreditsEarnedThisLevel());
		
		// Reset pause menus and exit endscreen.
		SetActiveState(false);
		// The end screen is hidden and the pause button restored so the restarted level begins
		// with its normal in-game controls.
		m_PauseButtonGroup.SetActiveState(true);
		
		LevelManager.instance.ReturnToDefaultTimeScale();

		// The same ad gate as on exit, but the continuation is ReStartLevel.
		if (m_InterAdNeededOnExit && P_AdManager.instance.NeedToShowInterstitialAd())
		{
			P_AdManager.instance.AttemptToPlayAd(Handler_InterAdOnRestartFinished, AdType.Interstitial);
		}		
		else
		{
			Debug.Log("End screen not showing interstitial on restarting since it wasn't requested");
			LevelManager.instance.ReStartLevel();
		}
	}

	public void Button_RetryLevel()
	{
		StartCoroutine("CR_ShowTotalCreditUpdateThenRestart");
	}
	
	//===============================================
	// Private Functions
	//===============================================


	
	//===============================================
	// Events Handlers
	//===============================================
	
	private void HandleEventPlayerStartingLevel()
	{
		// Each new level attempt starts with no interstitial pending.
		m_InterAdNeededOnExit = false;
	}

	private void HandleEventInterAdRequested()
	{
		m_InterAdNeededOnExit = true;
	}
	
	private void HandleEventEndScreenSkippedTo()
	{
		// Used by the debug HUD. It opens the screen and then skips straight away, so the
		// remaining steps run without their pauses.
		HandleEventEndScreenReached();
		
		Button_SkipPrintout();
	}

    private void HandleEventCoinEarnAdFinishedSuccessfully(int credits)
    {
		// Non-positive amounts are only logged and change nothing.
		if (credits <= 0)
		{
			Debug.LogWarning("Something wrong - trying to earn: " + credits + " from watching an ad");
		}
		else
		{
			// Added to the running total so the display includes the reward. It is awarded
			// directly here because the printout's own award covered only the credits earned up to
			// that point.
			m_NumCreditsEarnedThisLevel += credits;

			// Actually add the credits.
			P_EconomyManager.instance.AwardCreditsNoDisplayUpdate(credits);

			// Save.
			if (!m_EditorTestNoSaving)
			{
				P_GameManager.instance.SaveAllDataToFile();
			}

			Debug.Log("Num credits for watching ad: " + credits + ", num credits in game data: " + P_GameManager.instance.m_GameData.m_NumCredits);
			
			// Update the display.
			m_CreditsDisplayCreditsEarnedThisLevel.UpdateCreditsValue(m_NumCreditsEarnedThisLevel, true, true);
			
			// Update the credits display that shows how close the player is from unlocking
			// the cheapest next zone.
			RecalcAndShowCreditsTillNextUnlockIfNeeded();
		}
    }
	
	private void HandleEventEndScreenReached()
	{
		// The same instances are reused for every level, so each element is hidden and zeroed
		// before the printout. The total display starts at the balance from before this level's
		// award.
		SetActiveState(true);
		
		m_TextFinalLevelTime.enabled = false;
		m_TextBeatPreviousTime.enabled = false;
		
		m_LevelStarRating.SetActiveState(false);

		m_CreditsDisplayCreditsEarnedThisLevel.SetActiveState(false);
		m_CreditsDisplayCreditsEarnedThisLevel.Initialise(0);
		
		m_CreditsDisplayCreditsEarnedTotal.SetActiveState(false);
		m_CreditsDisplayCreditsEarnedTotal.Initialise(P_GameManager.instance.m_GameData.m_NumCredits);
		
		m_BonusLine_StarsCollected.SetActiveState(false);
		m_BonusLine_LevelComplete.SetActiveState(false);
		
		m_AdButtonCoins.SetActiveState(false);
		
		m_PauseButtonGroup.SetActiveState(false);
		m_EndScreenButtons.SetActiveState(false);
		
		m_SkipPrintoutButton.enabled = true;

		// Restores the default time scale so the scaled-time waits in CR_WaitForTime advance.
		LevelManager.instance.ReturnToDefaultTimeScale();

		StartCoroutine("CR_ShowLevelStats");
	}

	private void HandleEventAutoPressContinue()
	{
		Button_ContinueToMainMenu();
	}
	
	
	//===============================================
	// Events Senders
	//===============================================
	
	public void SendEventLevelComplete()
	{
		// The event is null when nothing is subscribed, and invoking it then would throw.
		if (OnLevelExitFromCompletion != null)
		{
			OnLevelExitFromCompletion();
		}
	}
}

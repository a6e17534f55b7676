/*
 * Drives the screen shown when the player dies. LevelManager's kill event opens it, and
 * SetActiveState picks which mode-specific groups to show and, through AllowRecoveryOption,
 * whether to offer an ad-funded resurrection. When recovery is offered, CR_RecoveryCountdown ticks
 * a visible counter and then falls through to Button_SkipCountdown, unless Resurrect stops it and
 * plays a rewarded ad whose result comes back to DelegateAdFinished. Endless runs end by raising
 * the static continue event, while other modes keep the menu open with their own buttons. Several
 * paths stop the countdown by its string name, so it must also be started by name.
 */
using I2.Loc;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FailMenu : UIGroup
{
	/// <summary>
	/// Static events let listeners hear these menu actions without a reference to this instance;
	/// the Send methods check for null, so firing with no subscribers does nothing.
	/// </summary>
	public delegate void FailMenuAction();
	public static event FailMenuAction OnContinueToEndOfLevelScreen;
	public static event FailMenuAction OnLevelExitFromFailMenu;
	public static event FailMenuAction OnShowExternalLeaderboard;
	public void SendEventContinueToEndOfLevelScreen()
	{
		if (OnContinueToEndOfLevelScreen != null)
		{
			OnContinueToEndOfLevelScreen();
		}
	}
	public void SendEventLevelExited()
	{
		if (OnLevelExitFromFailMenu != null)
		{
			OnLevelExitFromFailMenu();
		}
	}
	public void SendEventShowExternalLeaderboard()
	{
		if (OnShowExternalLeaderboard != null)
		{
			OnShowExternalLeaderboard();
		}
	}
	/// <summary>
	/// Built in Start from DelegateAdFinished and handed to P_AdManager by Resurrect, so the ad
	/// result is routed back to this menu.
	/// </summary>
	public P_AdManager.DelOnAdFinished Handler_AdFinished;
	[SerializeField]
	private UIGroup m_UIGroup_Resurrect;
	[SerializeField]
	private UIGroup m_UIGroupRecoveryCountdown;
	[SerializeField]
	private Text m_TextRecoveryCountdown;
	[SerializeField]
	private UIGroup m_UIGroupRecoveryButton;
	[SerializeField]
	private Text m_TextAlmostReachedTop;
	[SerializeField]
	private Text m_Text_HeightClimbed;
	[SerializeField]
	private Text m_Text_HeightClimbedBest;
	[SerializeField]
	private Text m_TextChallengeFailReason;
	[SerializeField]
	private UIGroup m_UIGroup_EndlessOnly;
	[SerializeField]
	private UIGroup m_UIGroup_ChallengeOnly;
	[SerializeField]
	private UIGroup m_UIGroup_NormalModeOnly;
	/// <summary>
	/// Found in the scene in Awake; its grapple supplies the distance values read by SetActiveState
	/// and AllowRecoveryOption.
	/// </summary>
	private PlayerController m_PlayerController;
	protected override void Awake()
	{
		base.Awake();
		Util.WarnIfObjectNull(() => this.m_UIGroup_Resurrect);
		Util.WarnIfObjectNull(() => this.m_UIGroupRecoveryCountdown);
		Util.WarnIfObjectNull(() => this.m_TextRecoveryCountdown);
		Util.WarnIfObjectNull(() => this.m_UIGroupRecoveryButton);
		Util.WarnIfObjectNull(() => this.m_Text_HeightClimbed);
		Util.WarnIfObjectNull(() => this.m_Text_HeightClimbedBest);
		Util.WarnIfObjectNull(() => this.m_UIGroup_EndlessOnly);
		Util.WarnIfObjectNull(() => this.m_UIGroup_ChallengeOnly);
		Util.WarnIfObjectNull(() => this.m_UIGroup_NormalModeOnly);
		Util.WarnIfObjectNull(() => this.m_TextChallengeFailReason);
		Util.WarnIfObjectNull(() => this.m_TextAlmostReachedTop);
		this.m_PlayerController = UnityEngine.Object.FindObjectOfType<PlayerController>();
		Util.WarnIfObjectNull(() => this.m_PlayerController);
	}
	protected override void Start()
	{
		base.Start();
		// OnDestroy removes these static subscriptions, so a destroyed menu is not called on the
		// next death or level start.
		LevelManager.OnPlayerKilled += this.HandleEventPlayerKilled;
		LevelManager.OnPlayerStartingLevel += this.HandleEventPlayerStartingLevel;
		this.Handler_AdFinished = new P_AdManager.DelOnAdFinished(this.DelegateAdFinished);
	}
	private void OnDestroy()
	{
		LevelManager.OnPlayerKilled -= this.HandleEventPlayerKilled;
		LevelManager.OnPlayerStartingLevel -= this.HandleEventPlayerStartingLevel;
	}
	public override void SetActiveState(bool switchOn)
	{
		base.SetActiveState(switchOn);
		// The encouragement text is cleared on every call, on or off, and is only re-enabled
		// further down when recovery is offered.
		this.m_TextAlmostReachedTop.enabled = false;
		if (!switchOn)
		{
			return;
		}
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			this.m_UIGroup_EndlessOnly.SetActiveState(true);
			this.m_UIGroup_NormalModeOnly.SetActiveState(false);
			this.m_UIGroup_ChallengeOnly.SetActiveState(false);
		}
		else
		{
			this.m_UIGroup_EndlessOnly.SetActiveState(false);
			this.m_UIGroup_NormalModeOnly.SetActiveState(false);
			// Outside Endless, the challenge group is shown only for a failed Timed or Injury
			// challenge, with the matching localized reason; a failed challenge of type None only
			// logs and leaves that group as it was.
			if (ChallengeManager.instance.m_FailedChallenge)
			{
				switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType)
				{
				case ChallengeType.None:
					Debug.LogWarning("We failed a challenge but challenge type is none - something weird is going on");
					break;
				case ChallengeType.Timed:
					this.m_UIGroup_ChallengeOnly.SetActiveState(true);
					this.m_TextChallengeFailReason.text = ScriptLocalization.FailMenu_OutOfTime;
					break;
				case ChallengeType.Injury:
					this.m_UIGroup_ChallengeOnly.SetActiveState(true);
					this.m_TextChallengeFailReason.text = ScriptLocalization.FailMenu_TooManyInjuries;
					break;
				}
			}
			else
			{
				this.m_UIGroup_ChallengeOnly.SetActiveState(false);
			}
		}
		// Either the resurrect panel with its countdown is shown, or, with no recovery, Endless
		// moves on through a coroutine and other modes show their normal buttons at once.
		if (this.AllowRecoveryOption())
		{
			this.m_UIGroup_Resurrect.SetActiveState(true);
			if (LevelManager.instance.m_GameMode != GameMode.Endless && this.m_PlayerController.m_Grapple.m_DistanceFromTop < LevelManager.instance.m_DistanceFromEndUnderWhichShowEncouragementMessage)
			{
				this.m_TextAlmostReachedTop.enabled = true;
			}
			base.StartCoroutine("CR_RecoveryCountdown");
		}
		else
		{
			this.m_UIGroup_Resurrect.SetActiveState(false);
			if (LevelManager.instance.m_GameMode == GameMode.Endless)
			{
				base.StartCoroutine("CR_ContinueToEndScreenAfterDelay");
			}
			else
			{
				this.m_UIGroup_NormalModeOnly.SetActiveState(true);
			}
		}
	}
	/// <summary>
	/// Checks run in order, and the first one that fails logs and returns false: rewarded ads must
	/// be available, Endless must be under its per-level ad cap, a non-Endless run must not have
	/// failed a challenge, and no resurrection ad may have been watched recently.
	/// </summary>
	private bool AllowRecoveryOption()
	{
		if (!P_AdManager.instance.AreRewardedAdsAvailable())
		{
			return false;
		}
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			if (P_AdManager.instance.m_NumResurrectAdsPlayedThisLevel >= P_AdManager.instance.m_NumTimesToAllowResurrectEndlessMode)
			{
				Debug.Log("Not allowing recovery: exceeded number of times we allow ads to be shown in endless mode. m_NumResurrectAdsPlayedThisLevel: " +
					P_AdManager.instance.m_NumResurrectAdsPlayedThisLevel +
					", m_NumTimesToAllowResurrectEndlessMode: " +
					P_AdManager.instance.m_NumTimesToAllowResurrectEndlessMode);
				return false;
			}
		}
		else if (ChallengeManager.instance.m_FailedChallenge)
		{
			Debug.Log("Not allowing recovery: failed challenge");
			return false;
		}
		if (P_AdManager.instance.WasLastAnotherResurrectionAdWatchedRecently())
		{
			Debug.Log("Not allowing recovery: another recovery ad was watched too recently");
			return false;
		}
		// Recovery is refused only when both thresholds are unmet. For example, a climb of 5 under
		// a limit of 10 with 20 seconds under a limit of 30 refuses, but 40 seconds or a climb of
		// 12 allows. After a recovery the clock is the time since that recovery; otherwise it is
		// the time spent playing the level.
		if (LevelManager.instance.m_RecoveryUsedLastTimePlayerReset)
		{
			if (this.m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar < P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover && LevelManager.instance.GetTimeSinceLastRecovery() < P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption)
			{
				Debug.Log("Not allowing recovery: Time playing level since last recovery: " +
					LevelManager.instance.GetTimeSinceLastRecovery() +
					" is less than gameplay time after which always give recover ad: " +
					P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption +
					", and last reset was a recover, and dist climbed so far: " +
					this.m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar +
					" < m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover: " +
					P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover);
				return false;
			}
		}
		else if (this.m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar < P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromStart && LevelManager.instance.GetTimeBeenPlayingLevel() < P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption)
		{
			Debug.Log("Not allowing recovery: Time playing level from start (or reset): " +
				LevelManager.instance.GetTimeBeenPlayingLevel() +
				" is less than gameplay time after which always give recover ad: " +
				P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption +
				", and dist climbed so far: " +
				this.m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar +
				" < m_DistBeyondWhichShouldShowRecoveryAdFromStart: " +
				P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromStart);
			return false;
		}
		return true;
	}
	private IEnumerator CR_ContinueToEndScreenAfterDelay()
	{
		// Hides the menu and waits for the end of the frame before Button_SkipCountdown raises the
		// continue event.
		this.SetActiveState(false);
		yield return new WaitForEndOfFrame();
		this.Button_SkipCountdown();
	}
	private IEnumerator CR_RecoveryCountdown()
	{
		Debug.Log("Starting recovery countdown");
		// Counted each time a countdown starts, whether or not the player takes the offer.
		LevelManager.instance.m_NumRecoveriesOfferedThisLevel++;
		int secondsLeft = LevelManager.instance.m_SecondsToAllowPressRecoveryButton;
		// Starting from 3, the loop shows 3, 2 and 1, one per wait; each wait is the button's fade
		// time multiplied by the game's time scale. A start value of zero or less skips straight
		// to the closing delays.
		while (secondsLeft > 0)
		{
			this.m_TextRecoveryCountdown.text = secondsLeft.ToString();
			this.m_UIGroupRecoveryCountdown.SetActiveStateWithScale(true);
			this.m_UIGroupRecoveryButton.SetActiveStateWithScale(true);
			secondsLeft--;
			yield return new WaitForSeconds(this.m_UIGroupRecoveryButton.m_FadeTimeScaleTransition * LevelManager.instance.GetTimeScale());
		}
		yield return new WaitForSeconds(0.2f);
		// When time runs out, the resurrect panel is hidden and the flow continues as if the skip
		// button had been pressed.
		this.m_UIGroup_Resurrect.SetActiveState(false);
		yield return new WaitForSeconds(0.1f);
		this.Button_SkipCountdown();
	}
	public void Resurrect()
	{
		// The countdown is stopped before the ad plays, so it cannot fall through to
		// Button_SkipCountdown meanwhile.
		base.StopCoroutine("CR_RecoveryCountdown");
		this.SetActiveState(false);
		P_AdManager.instance.AttemptToPlayAd(this.Handler_AdFinished, AdType.DoNotDieAndContinue);
	}
	public void DelegateAdFinished(AdResult result)
	{
		// A watched ad restarts the level from the resurrection. Each listed skip or failure
		// reopens the menu, which re-runs AllowRecoveryOption and may or may not offer recovery
		// again.
		switch (result)
		{
		case AdResult.Watched:
			LevelManager.instance.ReStartLevelFromResurrection();
			break;
		case AdResult.Skipped:
		case AdResult.FailedAdAlreadyPlaying:
		case AdResult.FailedNoAdsAvailable:
		case AdResult.FailedNoInternet:
		case AdResult.FailedServerResponseFailed:
		case AdResult.FailedPlacementLimitReached:
		case AdResult.FailedUnknownReason:
			this.SetActiveState(true);
			break;
		}
	}
	public void Button_SkipCountdown()
	{
		// Endless closes the menu and hands over to the end-of-level screen; other modes keep the
		// menu up and swap the resurrect panel for the normal-mode buttons.
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			base.StopCoroutine("CR_RecoveryCountdown");
			this.SetActiveState(false);
			this.SendEventContinueToEndOfLevelScreen();
		}
		else
		{
			base.StopCoroutine("CR_RecoveryCountdown");
			this.m_UIGroup_Resurrect.SetActiveState(false);
			this.m_UIGroup_NormalModeOnly.SetActiveState(true);
		}
	}
	public void Button_ReturnToMenu()
	{
		LevelManager.instance.SetPauseState(true);
		this.DeactivateAfterPressingButton();
		this.SendEventLevelExited();
	}
	public void Button_ShowExternalLeaderboard()
	{
		this.SendEventShowExternalLeaderboard();
	}
	public void Button_RestartLevel()
	{
		// Stops the countdown first, so it cannot trigger Button_SkipCountdown after the restart.
		base.StopCoroutine("CR_RecoveryCountdown");
		this.DeactivateAfterPressingButton();
		LevelManager.instance.ReStartLevel();
	}
	private void DeactivateAfterPressingButton()
	{
		base.SetActiveStateWithFade(false, 1f);
	}
	private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath)
	{
		this.SetActiveState(true);
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// F0 rounds heights to whole numbers, so 12.7 shows as 13m.
			this.m_Text_HeightClimbed.text = EndlessModeManager.instance.m_MaxHeightReachedThisAttempt.ToString("F0") + "m";
			this.m_Text_HeightClimbedBest.text = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString("F0") + "m";
		}
	}
	private void HandleEventPlayerStartingLevel()
	{
		this.SetActiveState(false);
	}
}
